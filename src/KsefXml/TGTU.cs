namespace KsefXml
{
    using System.Xml.Serialization;

    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public enum TGTU
    {
        
        GTU_01,
        
        GTU_02,
        
        GTU_03,
        
        GTU_04,
        
        GTU_05,
        
        GTU_06,
        
        GTU_07,
        
        GTU_08,
        
        GTU_09,
        
        GTU_10,
        
        GTU_11,
        
        GTU_12,
        
        GTU_13,
    }
}
