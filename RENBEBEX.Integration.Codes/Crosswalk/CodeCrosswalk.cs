namespace RENBEBEX.Integration.Codes.Crosswalk {
    using System.Xml.Serialization;
    using System.Collections.Generic;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://interfaces.zenleza.com/Codes/Crosswalk/v1")]
    [System.Xml.Serialization.XmlRootAttribute("Crosswalk", Namespace="http://interfaces.zenleza.com/Codes/Crosswalk/v1", IsNullable=false)]
    public partial class CodeCrosswalk : IValidatable {
        
        private CrosswalkEntry[] codeField;
        
        private long accountIDField;
        
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        public CrosswalkEntry[] Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long accountID {
            get {
                return this.accountIDField;
            }
            set {
                this.accountIDField = value;
            }
        }

        public CrosswalkEntry this[CodeType code, long facilityID]
        {
            get
            {
                if (Code == null)
                    return null;

                List<CrosswalkEntry> codes = new List<CrosswalkEntry>(Code);
                CrosswalkEntry found = codes.Find(
                    delegate(CrosswalkEntry entry) {
                        return entry.codeType == code.ToString() && entry.facilitySpecified && entry.facility == facilityID; 
                });
                return found;
            }
        }

        public CrosswalkEntry this[CodeType code]
        {
            get
            {
                if (Code == null)
                    return null;

                List<CrosswalkEntry> codes = new List<CrosswalkEntry>(Code);
                CrosswalkEntry found = codes.Find(
                    delegate(CrosswalkEntry entry) {
                        return entry.codeType == code.ToString() && !entry.facilitySpecified; 
                });
                return found;
            }
        }

        public void Validate()
        {
            if (accountID == 0)
                throw new InvalidCrosswalkException("Account ID has not been specified.");

            if (Code != null)
                foreach (CrosswalkEntry entry in Code)
                    entry.Validate();
        }
    }
}
