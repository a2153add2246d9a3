#pragma warning disable 1591

namespace KsefXml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaAdnotacje", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaAdnotacje {
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_16Field;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_17Field;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_18Field;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_18AField;
        
        private FakturaFaAdnotacjeZwolnienie zwolnienieField;
        
        private FakturaFaAdnotacjeNoweSrodkiTransportu noweSrodkiTransportuField;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_23Field;
        
        private FakturaFaAdnotacjePMarzy pMarzyField;

        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_16 {
            get {
                return this.p_16Field;
            }
            set {
                this.p_16Field = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_17 {
            get {
                return this.p_17Field;
            }
            set {
                this.p_17Field = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_18 {
            get {
                return this.p_18Field;
            }
            set {
                this.p_18Field = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_18A {
            get {
                return this.p_18AField;
            }
            set {
                this.p_18AField = value;
            }
        }
        
        public FakturaFaAdnotacjeZwolnienie Zwolnienie {
            get {
                return this.zwolnienieField;
            }
            set {
                this.zwolnienieField = value;
            }
        }
        
        public FakturaFaAdnotacjeNoweSrodkiTransportu NoweSrodkiTransportu {
            get {
                return this.noweSrodkiTransportuField;
            }
            set {
                this.noweSrodkiTransportuField = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_23 {
            get {
                return this.p_23Field;
            }
            set {
                this.p_23Field = value;
            }
        }
        
        public FakturaFaAdnotacjePMarzy PMarzy {
            get {
                return this.pMarzyField;
            }
            set {
                this.pMarzyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaAdnotacjeZwolnienie", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaAdnotacjeZwolnienie {
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_19Field;
        
        private bool p_19FieldSpecified;
        
        private string p_19AField;
        
        private string p_19BField;
        
        private string p_19CField;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_19NField;
        
        private bool p_19NFieldSpecified;

        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_19 {
            get {
                return this.p_19Field;
            }
            set {
                this.p_19Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_19Specified {
            get {
                return this.p_19FieldSpecified;
            }
            set {
                this.p_19FieldSpecified = value;
            }
        }
        
        public string P_19A {
            get {
                return this.p_19AField;
            }
            set {
                this.p_19AField = value;
            }
        }
        
        public string P_19B {
            get {
                return this.p_19BField;
            }
            set {
                this.p_19BField = value;
            }
        }
        
        public string P_19C {
            get {
                return this.p_19CField;
            }
            set {
                this.p_19CField = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_19N {
            get {
                return this.p_19NField;
            }
            set {
                this.p_19NField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_19NSpecified {
            get {
                return this.p_19NFieldSpecified;
            }
            set {
                this.p_19NFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaAdnotacjeNoweSrodkiTransportu", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaAdnotacjeNoweSrodkiTransportu {
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_22Field;
        
        private bool p_22FieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 p_42_5Field;
        
        private bool p_42_5FieldSpecified;
        
        private System.Collections.ObjectModel.Collection<FakturaFaAdnotacjeNoweSrodkiTransportuNowySrodekTransportu> nowySrodekTransportuField;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_22NField;
        
        private bool p_22NFieldSpecified;

        public FakturaFaAdnotacjeNoweSrodkiTransportu() {
            this.nowySrodekTransportuField = new System.Collections.ObjectModel.Collection<FakturaFaAdnotacjeNoweSrodkiTransportuNowySrodekTransportu>();
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_22 {
            get {
                return this.p_22Field;
            }
            set {
                this.p_22Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_22Specified {
            get {
                return this.p_22FieldSpecified;
            }
            set {
                this.p_22FieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 P_42_5 {
            get {
                return this.p_42_5Field;
            }
            set {
                this.p_42_5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_42_5Specified {
            get {
                return this.p_42_5FieldSpecified;
            }
            set {
                this.p_42_5FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NowySrodekTransportu")]
        public System.Collections.ObjectModel.Collection<FakturaFaAdnotacjeNoweSrodkiTransportuNowySrodekTransportu> NowySrodekTransportu {
            get {
                return this.nowySrodekTransportuField;
            }
            private set {
                this.nowySrodekTransportuField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NowySrodekTransportuSpecified {
            get {
                return (this.NowySrodekTransportu.Count != 0);
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_22N {
            get {
                return this.p_22NField;
            }
            set {
                this.p_22NField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_22NSpecified {
            get {
                return this.p_22NFieldSpecified;
            }
            set {
                this.p_22NFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaAdnotacjeNoweSrodkiTransportuNowySrodekTransportu", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaAdnotacjeNoweSrodkiTransportuNowySrodekTransportu {
        
        private System.DateTime p_22AField;
        
        private ulong p_NrWierszaNSTField;
        
        private string p_22BMKField;
        
        private string p_22BMDField;
        
        private string p_22BKField;
        
        private string p_22BNRField;
        
        private string p_22BRPField;
        
        private string p_22BField;
        
        private string p_22B1Field;
        
        private string p_22B2Field;
        
        private string p_22B3Field;
        
        private string p_22B4Field;
        
        private string p_22BTField;
        
        private string p_22CField;
        
        private string p_22C1Field;
        
        private string p_22DField;
        
        private string p_22D1Field;

        [System.Xml.Serialization.XmlElementAttribute("P_22A", DataType="date")]
        public System.DateTime P_22A {
            get {
                return this.p_22AField;
            }
            set {
                this.p_22AField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_NrWierszaNST")]
        public ulong P_NrWierszaNST {
            get {
                return this.p_NrWierszaNSTField;
            }
            set {
                this.p_NrWierszaNSTField = value;
            }
        }
        
        public string P_22BMK {
            get {
                return this.p_22BMKField;
            }
            set {
                this.p_22BMKField = value;
            }
        }
        
        public string P_22BMD {
            get {
                return this.p_22BMDField;
            }
            set {
                this.p_22BMDField = value;
            }
        }
        
        public string P_22BK {
            get {
                return this.p_22BKField;
            }
            set {
                this.p_22BKField = value;
            }
        }
        
        public string P_22BNR {
            get {
                return this.p_22BNRField;
            }
            set {
                this.p_22BNRField = value;
            }
        }
        
        public string P_22BRP {
            get {
                return this.p_22BRPField;
            }
            set {
                this.p_22BRPField = value;
            }
        }
        
        public string P_22B {
            get {
                return this.p_22BField;
            }
            set {
                this.p_22BField = value;
            }
        }
        
        public string P_22B1 {
            get {
                return this.p_22B1Field;
            }
            set {
                this.p_22B1Field = value;
            }
        }
        
        public string P_22B2 {
            get {
                return this.p_22B2Field;
            }
            set {
                this.p_22B2Field = value;
            }
        }
        
        public string P_22B3 {
            get {
                return this.p_22B3Field;
            }
            set {
                this.p_22B3Field = value;
            }
        }
        
        public string P_22B4 {
            get {
                return this.p_22B4Field;
            }
            set {
                this.p_22B4Field = value;
            }
        }
        
        public string P_22BT {
            get {
                return this.p_22BTField;
            }
            set {
                this.p_22BTField = value;
            }
        }
        
        public string P_22C {
            get {
                return this.p_22CField;
            }
            set {
                this.p_22CField = value;
            }
        }
        
        public string P_22C1 {
            get {
                return this.p_22C1Field;
            }
            set {
                this.p_22C1Field = value;
            }
        }
        
        public string P_22D {
            get {
                return this.p_22DField;
            }
            set {
                this.p_22DField = value;
            }
        }
        
        public string P_22D1 {
            get {
                return this.p_22D1Field;
            }
            set {
                this.p_22D1Field = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaAdnotacjePMarzy", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFaAdnotacjePMarzy {
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzyField;
        
        private bool p_PMarzyFieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzy_2Field;
        
        private bool p_PMarzy_2FieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzy_3_1Field;
        
        private bool p_PMarzy_3_1FieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzy_3_2Field;
        
        private bool p_PMarzy_3_2FieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzy_3_3Field;
        
        private bool p_PMarzy_3_3FieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 p_PMarzyNField;
        
        private bool p_PMarzyNFieldSpecified;

        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzy {
            get {
                return this.p_PMarzyField;
            }
            set {
                this.p_PMarzyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzySpecified {
            get {
                return this.p_PMarzyFieldSpecified;
            }
            set {
                this.p_PMarzyFieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzy_2 {
            get {
                return this.p_PMarzy_2Field;
            }
            set {
                this.p_PMarzy_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzy_2Specified {
            get {
                return this.p_PMarzy_2FieldSpecified;
            }
            set {
                this.p_PMarzy_2FieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzy_3_1 {
            get {
                return this.p_PMarzy_3_1Field;
            }
            set {
                this.p_PMarzy_3_1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzy_3_1Specified {
            get {
                return this.p_PMarzy_3_1FieldSpecified;
            }
            set {
                this.p_PMarzy_3_1FieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzy_3_2 {
            get {
                return this.p_PMarzy_3_2Field;
            }
            set {
                this.p_PMarzy_3_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzy_3_2Specified {
            get {
                return this.p_PMarzy_3_2FieldSpecified;
            }
            set {
                this.p_PMarzy_3_2FieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzy_3_3 {
            get {
                return this.p_PMarzy_3_3Field;
            }
            set {
                this.p_PMarzy_3_3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzy_3_3Specified {
            get {
                return this.p_PMarzy_3_3FieldSpecified;
            }
            set {
                this.p_PMarzy_3_3FieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_PMarzyN {
            get {
                return this.p_PMarzyNField;
            }
            set {
                this.p_PMarzyNField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_PMarzyNSpecified {
            get {
                return this.p_PMarzyNFieldSpecified;
            }
            set {
                this.p_PMarzyNFieldSpecified = value;
            }
        }
    }
}

#pragma warning restore 1591
