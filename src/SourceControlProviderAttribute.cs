namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using System.Globalization;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// Registers the package as a source control provider: the provider's key under
    /// SourceControlProviders names the service and the package, and its Name subkey holds the
    /// resource reference of the name shown in Tools > Options > Source Control.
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

        /// <summary>
        /// The provider's key, named after the provider GUID that the service registers with
        /// IVsRegisterScciProvider.
        /// </summary>
        private static string ProviderRegKey
        {
            get { return string.Format(CultureInfo.InvariantCulture, @"SourceControlProviders\{0}", GuidList.GuidAdlProvider.ToString("B")); }
        }

        public override void Register(RegistrationContext context)
        {
            string packageGuid = context.ComponentType.GUID.ToString("B");
            Key providerKey = context.CreateKey(ProviderRegKey);
            providerKey.SetValue(string.Empty, ProviderName);
            providerKey.SetValue("Service", typeof(AdlProviderService).GUID.ToString("B"));
            providerKey.SetValue("Package", packageGuid);

            Key nameKey = providerKey.CreateSubkey("Name");
            nameKey.SetValue(string.Empty, ProviderDisplayName);
            nameKey.SetValue("Package", packageGuid);

            nameKey.Close();
            providerKey.Close();
        }

        /// <summary>
        /// Removes the provider's key with its Name subkey.
        /// </summary>
        public override void Unregister(RegistrationContext context)
        {
            context.RemoveKey(ProviderRegKey);
        }
    }
}
