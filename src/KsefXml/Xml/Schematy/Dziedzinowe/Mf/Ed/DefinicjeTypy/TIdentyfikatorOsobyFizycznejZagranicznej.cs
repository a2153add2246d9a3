namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TIdentyfikatorOsobyFizycznejZagranicznej", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TIdentyfikatorOsobyFizycznejZagranicznej {
        [System.Xml.Serialization.XmlElementAttribute("ImiePierwsze")]
        public string ImiePierwsze { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("Nazwisko")]
        public string Nazwisko { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("DataUrodzenia", DataType="date")]
        public System.DateTime DataUrodzenia { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("MiejsceUrodzenia")]
        public string MiejsceUrodzenia { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("ImieOjca")]
        public string ImieOjca { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("ImieMatki")]
        public string ImieMatki { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("NIP")]
        public string NIP { get; set; }
    }
}
