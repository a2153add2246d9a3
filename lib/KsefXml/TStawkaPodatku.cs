// Generated FA(3) schema type missing from src/KsefXml (values of the public schema), written as XmlSchemaClassGenerator writes it.
namespace KsefXml
{
    using System.Xml.Serialization;

    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public enum TStawkaPodatku
    {

        [System.Xml.Serialization.XmlEnumAttribute("23")]
        Item23,

        [System.Xml.Serialization.XmlEnumAttribute("22")]
        Item22,

        [System.Xml.Serialization.XmlEnumAttribute("8")]
        Item8,

        [System.Xml.Serialization.XmlEnumAttribute("7")]
        Item7,

        [System.Xml.Serialization.XmlEnumAttribute("5")]
        Item5,

        [System.Xml.Serialization.XmlEnumAttribute("4")]
        Item4,

        [System.Xml.Serialization.XmlEnumAttribute("3")]
        Item3,

        [System.Xml.Serialization.XmlEnumAttribute("0 KR")]
        Item0_KR,

        [System.Xml.Serialization.XmlEnumAttribute("0 WDT")]
        Item0_WDT,

        [System.Xml.Serialization.XmlEnumAttribute("0 EX")]
        Item0_EX,

        [System.Xml.Serialization.XmlEnumAttribute("zw")]
        Zw,

        [System.Xml.Serialization.XmlEnumAttribute("oo")]
        Oo,

        [System.Xml.Serialization.XmlEnumAttribute("np I")]
        NpI,

        [System.Xml.Serialization.XmlEnumAttribute("np II")]
        NpII,
    }
}
