namespace LansaTra.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so that property access from several threads is
        /// serialised. This class is generated from the settings designer, and hand edits are lost
        /// when it is regenerated.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped settings have no setter and are read-only at run time. User-scoped
        /// ones below can be changed, and they persist per user only once Save is called.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example")]
        public string URLLansaTra {
            get {
                return ((string)(this["URLLansaTra"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example")]
        public string URLPurchase {
            get {
                return ((string)(this["URLPurchase"]));
            }
        }

        /// <summary>
        /// The empty default stands for no value remembered yet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LAST_SERVER_NAME {
            get {
                return ((string)(this["LAST_SERVER_NAME"]));
            }
            set {
                this["LAST_SERVER_NAME"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LAST_LOGIN_ID {
            get {
                return ((string)(this["LAST_LOGIN_ID"]));
            }
            set {
                this["LAST_LOGIN_ID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LAST_DATABASE_NAME {
            get {
                return ((string)(this["LAST_DATABASE_NAME"]));
            }
            set {
                this["LAST_DATABASE_NAME"] = value;
            }
        }
        
        /// <summary>
        /// A relative path, so whatever opens it decides the base directory.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Documentation\\Optional Field Manager User Guide.pdf")]
        public string PathUserGuide {
            get {
                return ((string)(this["PathUserGuide"]));
            }
        }
        
        /// <summary>
        /// Reads true for every user until code sets it to false and saves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/optional-field-manager-for-sage-300-erp-accpac.html")]
        public string URLLatestFeatures {
            get {
                return ((string)(this["URLLatestFeatures"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("License.xml")]
        public string LICENSE_FILE {
            get {
                return ((string)(this["LICENSE_FILE"]));
            }
        }
        
        /// <summary>
        /// The leading and trailing spaces are part of the value and must be kept when editing it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" - ")]
        public string FIELD_NAME_SEPARATOR {
            get {
                return ((string)(this["FIELD_NAME_SEPARATOR"]));
            }
        }
        
        /// <summary>
        /// Stored as one string. Its inner format is defined by whatever code writes it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RECENT_SERVERS {
            get {
                return ((string)(this["RECENT_SERVERS"]));
            }
            set {
                this["RECENT_SERVERS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool REMEMBER_PASSWORD {
            get {
                return ((bool)(this["REMEMBER_PASSWORD"]));
            }
            set {
                this["REMEMBER_PASSWORD"] = value;
            }
        }
        
        /// <summary>
        /// Holds exactly the string assigned to it. The settings system writes it to the user's
        /// config file unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LAST_PASSWORD {
            get {
                return ((string)(this["LAST_PASSWORD"]));
            }
            set {
                this["LAST_PASSWORD"] = value;
            }
        }
    }
}
