namespace SimStore.Properties {


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("658, 764")]
        public global::System.Drawing.Size SupportMaterialWindowSize {
            get {
                return ((global::System.Drawing.Size)(this["SupportMaterialWindowSize"]));
            }
            set {
                this["SupportMaterialWindowSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point SupportMaterialWindowLocation {
            get {
                return ((global::System.Drawing.Point)(this["SupportMaterialWindowLocation"]));
            }
            set {
                this["SupportMaterialWindowLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int nagOfflineTooLongCounter {
            get {
                return ((int)(this["nagOfflineTooLongCounter"]));
            }
            set {
                this["nagOfflineTooLongCounter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int nagSubscriptionEndedCounter {
            get {
                return ((int)(this["nagSubscriptionEndedCounter"]));
            }
            set {
                this["nagSubscriptionEndedCounter"] = value;
            }
        }
    }
}
