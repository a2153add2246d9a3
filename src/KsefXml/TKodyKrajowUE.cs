namespace KsefXml
{
    using System.Xml.Serialization;

    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public enum TKodyKrajowUE
    {
        
        AT,
        
        BE,
        
        BG,
        
        CY,
        
        CZ,
        
        DK,
        
        EE,
        
        FI,
        
        FR,
        
        DE,
        
        EL,
        
        HR,
        
        HU,
        
        IE,
        
        IT,
        
        LV,
        
        LT,
        
        LU,
        
        MT,
        
        NL,
        
        PL,
        
        PT,
        
        RO,
        
        SK,
        
        SI,
        
        ES,
        
        SE,
        
        XI,
    }
}
