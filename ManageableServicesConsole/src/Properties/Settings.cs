namespace ManageableServicesConsole.Properties {
    
    
    // The console's settings. The default repository is the folder LocalRepository beside the console program
    // (|DataDirectory|); an applicationSettings entry of this name in Microsoft.ManagementConsole.exe.config overrides it
    // (Mono's settings provider ignores connectionStrings for these settings).
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.ConnectionString)]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=|DataDirectory|LocalRepository;Initial Catalog=LocalRepository")]
        public string LocalRepositoryConnectionString {
            get {
                return ((string)(this["LocalRepositoryConnectionString"]));
            }
        }
    }
}
