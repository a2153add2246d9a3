namespace KsefXml
{
    using System.Xml.Serialization;

    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public enum FakturaZalacznikBlokDanychTabelaTNaglowekKolTyp
    {
        
        date,
        
        datetime,
        
        dec,
        
        [System.Xml.Serialization.XmlEnumAttribute("int")]
        Item_int,
        
        time,
        
        txt,
    }
}
