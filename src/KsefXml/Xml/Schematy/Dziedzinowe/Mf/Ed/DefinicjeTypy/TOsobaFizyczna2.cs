namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaFizyczna2", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaFizyczna2 {
        
        [System.Xml.Serialization.XmlElementAttribute("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznej2 OsobaFizyczna { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("AdresZamieszkania")]
        public TOsobaFizyczna2AdresZamieszkania AdresZamieszkania { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaFizyczna2AdresZamieszkania", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaFizyczna2AdresZamieszkania : TAdres {
        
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
