namespace QuavaNex.VisualStudio.ADLProvider
{
    using System.Runtime.InteropServices;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// The tool window that shows the SCM log.
    /// </summary>
    [Guid("b0bac05d-6000-41d1-a6c3-704e6c1a3de2")]
    public class ScmInfoPane : ToolWindowPane
    {
        public ScmInfoPane()
            : base(null)
        {
            Caption = "SCM";
        }
    }
}
