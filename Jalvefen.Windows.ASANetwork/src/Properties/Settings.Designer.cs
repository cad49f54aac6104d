namespace Jalvefen.Windows.ASANetwork.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("de-DE")]
        public global::System.Globalization.CultureInfo UserLanguage {
            get {
                return ((global::System.Globalization.CultureInfo)(this["UserLanguage"]));
            }
            set {
                this["UserLanguage"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int KonfortCheckInterval {
            get {
                return ((int)(this["KonfortCheckInterval"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SettingsUpgradeRequired {
            get {
                return ((bool)(this["SettingsUpgradeRequired"]));
            }
            set {
                this["SettingsUpgradeRequired"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ASAReportCountryCode {
            get {
                return ((string)(this["ASAReportCountryCode"]));
            }
            set {
                this["ASAReportCountryCode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ASAReportLanguageCode {
            get {
                return ((string)(this["ASAReportLanguageCode"]));
            }
            set {
                this["ASAReportLanguageCode"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("^AK(?<device_type>[CDEFGHLOPQKVWXYZ234689])[A-Z][TM]\\d{6}")]
        public string KonfortSerialNumberRegex {
            get {
                return ((string)(this["KonfortSerialNumberRegex"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsd=\"http://www.w3.org/2001" +
            "/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n  <string xsi" +
            ":nil=\"true\" />\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection OrdersMap {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["OrdersMap"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsd=\"http://www.w3.org/2001" +
            "/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n  <string>C, K7" +
            "20</string>\r\n  <string>D, K760</string>\r\n  <string>E, K760B</string>\r\n  <string>F" +
            ", K780</string>\r\n  <string>G, K770</string>\r\n  <string>H, K710</string>\r\n  <string" +
            ">L, K705</string>\r\n  <string>O, K71025IC</string>\r\n  <string>P, K707</string>\r\n  <" +
            "string>Q, K715</string>\r\n  <string>K, K744</string>\r\n  <string>V, K720 TOUCH</strin" +
            "g>\r\n  <string>W, K760 TOUCH</string>\r\n  <string>X, K780 TOUCH</string>\r\n  <string>Y" +
            ", K760B TOUCH</string>\r\n  <string>Z, K770S TOUCH</string>\r\n  <string>2, VAS 581 003-" +
            "A</string>\r\n  <string>3, K705 TOUCH</string>\r\n  <string>4, K707 TOUCH</string>\r\n  <" +
            "string>6, K710 TOUCH</string>\r\n  <string>8, K712 TOUCH</string>\r\n  <string>9, K715 T" +
            "OUCH</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection KonfortModelNames {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["KonfortModelNames"]));
            }
        }
    }
}
