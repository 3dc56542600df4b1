namespace QuavaNex.VisualStudio.ADELEWSViewUI.Properties
{
    using System.Configuration;

    /// <summary>
    /// The user's settings: the checkout policy and the responsible.
    /// </summary>
    public sealed class Settings1 : ApplicationSettingsBase
    {
        private static readonly Settings1 _defaultInstance = (Settings1)Synchronized(new Settings1());

        public static Settings1 Default
        {
            get { return _defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CheckoutPolicy
        {
            get { return (int)this["CheckoutPolicy"]; }
            set { this["CheckoutPolicy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Responsible
        {
            get { return (string)this["Responsible"]; }
            set { this["Responsible"] = value; }
        }
    }
}
