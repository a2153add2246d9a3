namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaFizyczna3", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaFizyczna3 {
        
        [System.Xml.Serialization.XmlElementAttribute("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznej1 OsobaFizyczna { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("AdresZamieszkania")]
        public TOsobaFizyczna3AdresZamieszkania AdresZamieszkania { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaFizyczna3AdresZamieszkania", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaFizyczna3AdresZamieszkania : TAdres1 {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string _rodzajAdresu = "RAD";
        
        [System.Xml.Serialization.XmlAttributeAttribute("rodzajAdresu")]
        public string rodzajAdresu {
            get {
                return this._rodzajAdresu;
            }
            set {
                this._rodzajAdresu = value;
            }
        }
    }
}
