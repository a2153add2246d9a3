#pragma warning disable 1591

namespace KsefXml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaDaneFaKorygowanej", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaDaneFaKorygowanej {
        
        private System.DateTime dataWystFaKorygowanejField;
        
        private string nrFaKorygowanejField;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 nrKSeFField;
        
        private bool nrKSeFFieldSpecified;
        
        private string nrKSeFFaKorygowanejField;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 nrKSeFNField;
        
        private bool nrKSeFNFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("DataWystFaKorygowanej", DataType="date")]
        public System.DateTime DataWystFaKorygowanej {
            get {
                return this.dataWystFaKorygowanejField;
            }
            set {
                this.dataWystFaKorygowanejField = value;
            }
        }
        
        public string NrFaKorygowanej {
            get {
                return this.nrFaKorygowanejField;
            }
            set {
                this.nrFaKorygowanejField = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 NrKSeF {
            get {
                return this.nrKSeFField;
            }
            set {
                this.nrKSeFField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NrKSeFSpecified {
            get {
                return this.nrKSeFFieldSpecified;
            }
            set {
                this.nrKSeFFieldSpecified = value;
            }
        }
        
        public string NrKSeFFaKorygowanej {
            get {
                return this.nrKSeFFaKorygowanejField;
            }
            set {
                this.nrKSeFFaKorygowanejField = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 NrKSeFN {
            get {
                return this.nrKSeFNField;
            }
            set {
                this.nrKSeFNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NrKSeFNSpecified {
            get {
                return this.nrKSeFNFieldSpecified;
            }
            set {
                this.nrKSeFNFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591
