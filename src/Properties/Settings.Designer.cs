#pragma warning disable 1591

namespace SelroTro.MotoDB.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/MotoBiznesWSTest/WSMotoKlient.asmx")]
        public string MotoDB_WSMotoKlientRef_WSMotoKlient {
            get {
                return ((string)(this["MotoDB_WSMotoKlientRef_WSMotoKlient"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/MotoBiznesWSTest/WSMotoOferta.asmx")]
        public string MotoDB_WSMotoOfertaRef_WSMotoOferta {
            get {
                return ((string)(this["MotoDB_WSMotoOfertaRef_WSMotoOferta"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/ProfiBiznesRynkowyWS/WSEnova.asmx")]
        public string MotoDB_WSEnovaRef_WSEnova {
            get {
                return ((string)(this["MotoDB_WSEnovaRef_WSEnova"]));
            }
        }
    }
}

#pragma warning restore 1591
