#pragma warning disable 1591

namespace KsefXml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaOkresFa", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaOkresFa {
        
        private System.DateTime p_6_OdField;
        
        private System.DateTime p_6_DoField;

        [System.Xml.Serialization.XmlElementAttribute("P_6_Od", DataType="date")]
        public System.DateTime P_6_Od {
            get {
                return this.p_6_OdField;
            }
            set {
                this.p_6_OdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_6_Do", DataType="date")]
        public System.DateTime P_6_Do {
            get {
                return this.p_6_DoField;
            }
            set {
                this.p_6_DoField = value;
            }
        }
    }
}

#pragma warning restore 1591
