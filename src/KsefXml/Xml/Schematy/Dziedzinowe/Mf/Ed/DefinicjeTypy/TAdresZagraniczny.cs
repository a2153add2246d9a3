namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TAdresZagraniczny", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TAdresZagraniczny {
        [System.Xml.Serialization.XmlElementAttribute("KodKraju")]
        public TAdresZagranicznyKodKraju KodKraju { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("KodPocztowy")]
        public string KodPocztowy { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Miejscowosc")]
        public string Miejscowosc { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Ulica")]
        public string Ulica { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("NrDomu")]
        public string NrDomu { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("NrLokalu")]
        public string NrLokalu { get; set; }
    }
}
