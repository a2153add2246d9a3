namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TPodmiotDowolnyBezAdresu3", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TPodmiotDowolny2))]
    public class TPodmiotDowolnyBezAdresu3 {
        
        [System.Xml.Serialization.XmlElementAttribute("OsobaFizyczna")]
        public TIdentyfikatorOsobyFizycznej2 OsobaFizyczna { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("OsobaNiefizyczna")]
        public TIdentyfikatorOsobyNiefizycznej1 OsobaNiefizyczna { get; set; }
    }
}
