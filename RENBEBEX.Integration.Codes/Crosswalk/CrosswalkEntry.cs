namespace RENBEBEX.Integration.Codes.Crosswalk {
    using System.Xml.Serialization;
    using System.Collections.Generic;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://interfaces.zenleza.com/Codes/Crosswalk/v1")]
    public partial class CrosswalkEntry : IValidatable {
        
        private CrosswalkItem[] crosswalkItemField;
        
        private string codeTypeField;
        
        private long facilityField;
        
        private bool facilityFieldSpecified;
        
        private string defaultField;
        
        [System.Xml.Serialization.XmlElementAttribute("CrosswalkItem")]
        public CrosswalkItem[] CrosswalkItem {
            get {
                return this.crosswalkItemField;
            }
            set {
                this.crosswalkItemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string codeType {
            get {
                return this.codeTypeField;
            }
            set {
                this.codeTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long facility {
            get {
                return this.facilityField;
            }
            set {
                this.facilityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool facilitySpecified {
            get {
                return this.facilityFieldSpecified;
            }
            set {
                this.facilityFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }

        public string this[string externalCode, bool ignoreCase]
        {
            get
            {
                if (this.CrosswalkItem == null)
                    return this.@default;

                List<CrosswalkItem> values = new List<CrosswalkItem>(CrosswalkItem);
                CrosswalkItem found = values.Find(
                    delegate(CrosswalkItem item) { 
                        return string.Compare(item.externalCode, externalCode, ignoreCase) == 0; 
                });

                if (found != null)
                    return found.internalCode;

                return this.@default;
            }
        }

        public void Add(CrosswalkItem item)
        {
            List<CrosswalkItem> list = this.CrosswalkItem != null ? 
                new List<CrosswalkItem>(this.CrosswalkItem) : new List<CrosswalkItem>();

            if (!list.Contains(item))
            {
                list.Add(item);
                this.CrosswalkItem = list.ToArray();
            }
        }

        public void Remove(CrosswalkItem item)
        {
            if (this.CrosswalkItem == null)
                return;

            List<CrosswalkItem> list = new List<CrosswalkItem>(this.CrosswalkItem);
            list.Remove(item);
            this.CrosswalkItem = list.ToArray();
        }

        public bool IsEmpty
        {
            get { return this.CrosswalkItem == null && string.IsNullOrEmpty(this.@default); }
        }

        public void Validate()
        {
            if (this.IsEmpty)
                throw new InvalidCrosswalkException("No crosswalk items or default are present for code type " + this.codeType);

            if (this.CrosswalkItem == null)
                return;

            List<string> externalCodes = new List<string>();
            foreach (CrosswalkItem item in this.CrosswalkItem)
            {
                if (!externalCodes.Contains (item.externalCode.ToUpper ()))
                    externalCodes.Add(item.externalCode.ToUpper());
                else
                    throw new InvalidCrosswalkException(
                        string.Format ("Code Type: {0}, External Code: {1} is duplicated in this crosswalk.", 
                                       this.codeType, item.externalCode));
            }
        }
    }
}
