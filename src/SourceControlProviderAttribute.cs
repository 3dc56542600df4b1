namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// Registers the package as a source control provider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class SourceControlProviderAttribute : RegistrationAttribute
    {
        public SourceControlProviderAttribute(string providerName, string providerDisplayName)
        {
            ProviderName = providerName;
            ProviderDisplayName = providerDisplayName;
        }

        public string ProviderName { get; private set; }

        public string ProviderDisplayName { get; private set; }

        public override void Register(RegistrationContext context)
        {
        }

        public override void Unregister(RegistrationContext context)
        {
        }
    }
}
