namespace SHIELD.Properties
{
    /// <summary>
    /// The program's user settings (written by hand in the form the settings designer gives).
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Comma-separated paths of the decrypted temporary files.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("")]
        public string DecFilePaths
        {
            get { return ((string)(this["DecFilePaths"])); }
            set { this["DecFilePaths"] = value; }
        }
    }
}
