namespace QuavaNex.VisualStudio.ADLProvider
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings of ADLProvider_nls.resx
    /// </summary>
    internal class ADLProvider_nls
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("QuavaNex.VisualStudio.ADLProvider.ADLProvider_nls", typeof(ADLProvider_nls).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string DoYouWantToRemove0
        {
            get { return ResourceManager.GetString("DoYouWantToRemove0", resourceCulture); }
        }

        internal static string DoYouWantToRemoveAcquisitionOf0
        {
            get { return ResourceManager.GetString("DoYouWantToRemoveAcquisitionOf0", resourceCulture); }
        }

        internal static string DoYouWantToRemoveThePrivateAcquisitionOf0
        {
            get { return ResourceManager.GetString("DoYouWantToRemoveThePrivateAcquisitionOf0", resourceCulture); }
        }

        internal static string QEQS_EditUncontrolledReadOnly
        {
            get { return ResourceManager.GetString("QEQS_EditUncontrolledReadOnly", resourceCulture); }
        }

        internal static string RemoveAcquisition
        {
            get { return ResourceManager.GetString("RemoveAcquisition", resourceCulture); }
        }

        internal static string Status_CheckedIn
        {
            get { return ResourceManager.GetString("Status_CheckedIn", resourceCulture); }
        }

        internal static string Status_CheckedOut
        {
            get { return ResourceManager.GetString("Status_CheckedOut", resourceCulture); }
        }

        internal static string Status_PrivCO
        {
            get { return ResourceManager.GetString("Status_PrivCO", resourceCulture); }
        }

        internal static string Warning
        {
            get { return ResourceManager.GetString("Warning", resourceCulture); }
        }
    }
}
