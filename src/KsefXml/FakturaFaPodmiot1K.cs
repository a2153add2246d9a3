#pragma warning disable 1591

namespace KsefXml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPodmiot1K", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaPodmiot1K {
        
        private TKodyKrajowUE prefiksPodatnikaField;
        
        private bool prefiksPodatnikaFieldSpecified;
        
        private TPodmiot1 daneIdentyfikacyjneField;
        
        private TAdres adresField;

        public TKodyKrajowUE PrefiksPodatnika {
            get {
                return this.prefiksPodatnikaField;
            }
            set {
                this.prefiksPodatnikaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrefiksPodatnikaSpecified {
            get {
                return this.prefiksPodatnikaFieldSpecified;
            }
            set {
                this.prefiksPodatnikaFieldSpecified = value;
            }
        }
        
        public TPodmiot1 DaneIdentyfikacyjne {
            get {
                return this.daneIdentyfikacyjneField;
            }
            set {
                this.daneIdentyfikacyjneField = value;
            }
        }
        
        public TAdres Adres {
            get {
                return this.adresField;
            }
            set {
                this.adresField = value;
            }
        }
    }
}

#pragma warning restore 1591
