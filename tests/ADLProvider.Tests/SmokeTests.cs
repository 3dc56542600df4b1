namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using QuavaNex.VisualStudio.CATSCMBase;
    using Xunit;

    public class SmokeTests
    {
        [Fact]
        public void StatusNamesShareTheEngineValues()
        {
            Assert.Equal(SourceControlStatus.SCS_CHECKEDIN, SourceControlStatus.SCC_ReadOnly);
        }
    }
}
