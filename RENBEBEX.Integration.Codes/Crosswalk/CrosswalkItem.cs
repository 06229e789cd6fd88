namespace RENBEBEX.Integration.Codes.Crosswalk {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://interfaces.zenleza.com/Codes/Crosswalk/v1")]
    public partial class CrosswalkItem {
        
        private string externalCodeField;
        
        private string internalCodeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string externalCode {
            get {
                return this.externalCodeField;
            }
            set {
                this.externalCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string internalCode {
            get {
                return this.internalCodeField;
            }
            set {
                this.internalCodeField = value;
            }
        }
    }
}
