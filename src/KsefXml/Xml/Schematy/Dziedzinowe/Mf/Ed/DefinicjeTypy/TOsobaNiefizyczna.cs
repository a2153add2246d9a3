namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaNiefizyczna", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaNiefizyczna {
        
        [System.Xml.Serialization.XmlElementAttribute("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznej OsobaNiefizyczna { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("AdresSiedziby")]
        public TOsobaNiefizycznaAdresSiedziby AdresSiedziby { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TOsobaNiefizycznaAdresSiedziby", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TOsobaNiefizycznaAdresSiedziby : TAdres {
        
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
