namespace RENBEBEX.Integration.HL7.PassthroughAdapter.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://inbound-host.example/ZenleZaWebServices/InboundADTWebService.asmx")]
        public string RENBEBEX_Integration_HL7_PassthroughAdapter_BizTalkInboundService_InboundADTBizTalkWebService {
            get {
                return ((string)(this["RENBEBEX_Integration_HL7_PassthroughAdapter_BizTalkInboundService_InboundADTBizT" +
                        "alkWebService"]));
            }
        }
    }
}
