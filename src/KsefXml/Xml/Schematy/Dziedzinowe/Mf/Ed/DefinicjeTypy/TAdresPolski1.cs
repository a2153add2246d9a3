namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TAdresPolski1", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TAdresPolski1 {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private TKodKraju _kodKraju = TKodKraju.PL;
        
        [System.Xml.Serialization.XmlElementAttribute("KodKraju")]
        public TKodKraju KodKraju {
            get {
                return this._kodKraju;
            }
            set {
                this._kodKraju = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("Wojewodztwo")]
        public string Wojewodztwo { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Powiat")]
        public string Powiat { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Gmina")]
        public string Gmina { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Ulica")]
        public string Ulica { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("NrDomu")]
        public string NrDomu { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("NrLokalu")]
        public string NrLokalu { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Miejscowosc")]
        public string Miejscowosc { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("KodPocztowy")]
        public string KodPocztowy { get; set; }
    }
}
