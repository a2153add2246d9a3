namespace KsefXml
{
    using System.Xml.Serialization;

    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public enum TOznaczenieProceduryZ
    {
        
        WSTO_EE,
        
        IED,
        
        TT_D,
        
        B_SPV,
        
        B_SPV_DOSTAWA,
        
        B_MPV_PROWIZJA,
    }
}
