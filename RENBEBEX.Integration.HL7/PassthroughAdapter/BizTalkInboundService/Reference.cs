namespace RENBEBEX.Integration.HL7.PassthroughAdapter.BizTalkInboundService {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="InboundADTBizTalkWebServiceSoap", Namespace="http://www.RENBEBEX.com/ADTHL7")]
    public class InboundADTBizTalkWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback InvokeEHSHL7ADTInboundOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public InboundADTBizTalkWebService() {
            this.Url = global::RENBEBEX.Integration.HL7.PassthroughAdapter.Properties.Settings.Default.RENBEBEX_Integration_HL7_PassthroughAdapter_BizTalkInboundService_InboundADTBizTalkWebService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if (((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false))) {
                    if ((this.IsLocalFileSystemWebService(value) == false)) {
                        base.UseDefaultCredentials = false;
                    }
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event InvokeEHSHL7ADTInboundCompletedEventHandler InvokeEHSHL7ADTInboundCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.RENBEBEX.com/ADTHL7/InvokeEHSHL7ADTInbound", RequestNamespace="http://www.RENBEBEX.com/ADTHL7", ResponseNamespace="http://www.RENBEBEX.com/ADTHL7", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string InvokeEHSHL7ADTInbound([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] hl7Message, string vendorId, string accountId, string interfaceType) {
            object[] results = this.Invoke("InvokeEHSHL7ADTInbound", new object[] {
                        hl7Message,
                        vendorId,
                        accountId,
                        interfaceType});
            return ((string)(results[0]));
        }
        
        public void InvokeEHSHL7ADTInboundAsync(byte[] hl7Message, string vendorId, string accountId, string interfaceType) {
            this.InvokeEHSHL7ADTInboundAsync(hl7Message, vendorId, accountId, interfaceType, null);
        }
        
        public void InvokeEHSHL7ADTInboundAsync(byte[] hl7Message, string vendorId, string accountId, string interfaceType, object userState) {
            if ((this.InvokeEHSHL7ADTInboundOperationCompleted == null)) {
                this.InvokeEHSHL7ADTInboundOperationCompleted = new System.Threading.SendOrPostCallback(this.OnInvokeEHSHL7ADTInboundOperationCompleted);
            }
            this.InvokeAsync("InvokeEHSHL7ADTInbound", new object[] {
                        hl7Message,
                        vendorId,
                        accountId,
                        interfaceType}, this.InvokeEHSHL7ADTInboundOperationCompleted, userState);
        }
        
        private void OnInvokeEHSHL7ADTInboundOperationCompleted(object arg) {
            if ((this.InvokeEHSHL7ADTInboundCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.InvokeEHSHL7ADTInboundCompleted(this, new InvokeEHSHL7ADTInboundCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    public delegate void InvokeEHSHL7ADTInboundCompletedEventHandler(object sender, InvokeEHSHL7ADTInboundCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.4927")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class InvokeEHSHL7ADTInboundCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal InvokeEHSHL7ADTInboundCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
