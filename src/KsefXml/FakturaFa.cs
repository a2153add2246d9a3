#pragma warning disable 1591

namespace KsefXml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFa", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaFa {
        
        private System.Collections.ObjectModel.Collection<string> wZField;
        
        private System.Collections.ObjectModel.Collection<FakturaFaDaneFaKorygowanej> daneFaKorygowanejField;
        
        private System.Collections.ObjectModel.Collection<FakturaFaPodmiot2K> podmiot2KField;
        
        private System.Collections.ObjectModel.Collection<FakturaFaZaliczkaCzesciowa> zaliczkaCzesciowaField;
        
        private System.Collections.ObjectModel.Collection<TKluczWartosc> dodatkowyOpisField;
        
        private System.Collections.ObjectModel.Collection<FakturaFaFakturaZaliczkowa> fakturaZaliczkowaField;
        
        private System.Collections.ObjectModel.Collection<FakturaFaFaWiersz> faWierszField;
        
        private TKodWaluty kodWalutyField;
        
        private System.DateTime p_1Field;
        
        private string p_1MField;
        
        private string p_2Field;
        
        private System.DateTime p_6Field;
        
        private bool p_6FieldSpecified;
        
        private FakturaFaOkresFa okresFaField;
        
        private decimal p_13_1Field;
        
        private bool p_13_1FieldSpecified;
        
        private decimal p_14_1Field;
        
        private bool p_14_1FieldSpecified;
        
        private decimal p_14_1WField;
        
        private bool p_14_1WFieldSpecified;
        
        private decimal p_13_2Field;
        
        private bool p_13_2FieldSpecified;
        
        private decimal p_14_2Field;
        
        private bool p_14_2FieldSpecified;
        
        private decimal p_14_2WField;
        
        private bool p_14_2WFieldSpecified;
        
        private decimal p_13_3Field;
        
        private bool p_13_3FieldSpecified;
        
        private decimal p_14_3Field;
        
        private bool p_14_3FieldSpecified;
        
        private decimal p_14_3WField;
        
        private bool p_14_3WFieldSpecified;
        
        private decimal p_13_4Field;
        
        private bool p_13_4FieldSpecified;
        
        private decimal p_14_4Field;
        
        private bool p_14_4FieldSpecified;
        
        private decimal p_14_4WField;
        
        private bool p_14_4WFieldSpecified;
        
        private decimal p_13_5Field;
        
        private bool p_13_5FieldSpecified;
        
        private decimal p_14_5Field;
        
        private bool p_14_5FieldSpecified;
        
        private decimal p_13_6_1Field;
        
        private bool p_13_6_1FieldSpecified;
        
        private decimal p_13_6_2Field;
        
        private bool p_13_6_2FieldSpecified;
        
        private decimal p_13_6_3Field;
        
        private bool p_13_6_3FieldSpecified;
        
        private decimal p_13_7Field;
        
        private bool p_13_7FieldSpecified;
        
        private decimal p_13_8Field;
        
        private bool p_13_8FieldSpecified;
        
        private decimal p_13_9Field;
        
        private bool p_13_9FieldSpecified;
        
        private decimal p_13_10Field;
        
        private bool p_13_10FieldSpecified;
        
        private decimal p_13_11Field;
        
        private bool p_13_11FieldSpecified;
        
        private decimal p_15Field;
        
        private decimal kursWalutyZField;
        
        private bool kursWalutyZFieldSpecified;
        
        private FakturaFaAdnotacje adnotacjeField;
        
        private TRodzajFaktury rodzajFakturyField;
        
        private string przyczynaKorektyField;
        
        private TTypKorekty typKorektyField;
        
        private bool typKorektyFieldSpecified;
        
        private string okresFaKorygowanejField;
        
        private string nrFaKorygowanyField;
        
        private FakturaFaPodmiot1K podmiot1KField;
        
        private decimal p_15ZKField;
        
        private bool p_15ZKFieldSpecified;
        
        private decimal kursWalutyZKField;
        
        private bool kursWalutyZKFieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 fPField;
        
        private bool fPFieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 tPField;
        
        private bool tPFieldSpecified;
        
        private KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 zwrotAkcyzyField;
        
        private bool zwrotAkcyzyFieldSpecified;
        
        private FakturaFaRozliczenie rozliczenieField;
        
        private FakturaFaPlatnosc platnoscField;
        
        private FakturaFaWarunkiTransakcji warunkiTransakcjiField;
        
        private FakturaFaZamowienie zamowienieField;
        
        public FakturaFa() {
            this.wZField = new System.Collections.ObjectModel.Collection<string>();
            this.daneFaKorygowanejField = new System.Collections.ObjectModel.Collection<FakturaFaDaneFaKorygowanej>();
            this.podmiot2KField = new System.Collections.ObjectModel.Collection<FakturaFaPodmiot2K>();
            this.zaliczkaCzesciowaField = new System.Collections.ObjectModel.Collection<FakturaFaZaliczkaCzesciowa>();
            this.dodatkowyOpisField = new System.Collections.ObjectModel.Collection<TKluczWartosc>();
            this.fakturaZaliczkowaField = new System.Collections.ObjectModel.Collection<FakturaFaFakturaZaliczkowa>();
            this.faWierszField = new System.Collections.ObjectModel.Collection<FakturaFaFaWiersz>();
        }
        
        public TKodWaluty KodWaluty {
            get {
                return this.kodWalutyField;
            }
            set {
                this.kodWalutyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_1", DataType="date")]
        public System.DateTime P_1 {
            get {
                return this.p_1Field;
            }
            set {
                this.p_1Field = value;
            }
        }
        
        public string P_1M {
            get {
                return this.p_1MField;
            }
            set {
                this.p_1MField = value;
            }
        }
        
        public string P_2 {
            get {
                return this.p_2Field;
            }
            set {
                this.p_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WZ")]
        public System.Collections.ObjectModel.Collection<string> WZ {
            get {
                return this.wZField;
            }
            private set {
                this.wZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WZSpecified {
            get {
                return (this.WZ.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_6", DataType="date")]
        public System.DateTime P_6 {
            get {
                return this.p_6Field;
            }
            set {
                this.p_6Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_6Specified {
            get {
                return this.p_6FieldSpecified;
            }
            set {
                this.p_6FieldSpecified = value;
            }
        }
        
        public FakturaFaOkresFa OkresFa {
            get {
                return this.okresFaField;
            }
            set {
                this.okresFaField = value;
            }
        }
        
        public decimal P_13_1 {
            get {
                return this.p_13_1Field;
            }
            set {
                this.p_13_1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_1Specified {
            get {
                return this.p_13_1FieldSpecified;
            }
            set {
                this.p_13_1FieldSpecified = value;
            }
        }
        
        public decimal P_14_1 {
            get {
                return this.p_14_1Field;
            }
            set {
                this.p_14_1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_1Specified {
            get {
                return this.p_14_1FieldSpecified;
            }
            set {
                this.p_14_1FieldSpecified = value;
            }
        }
        
        public decimal P_14_1W {
            get {
                return this.p_14_1WField;
            }
            set {
                this.p_14_1WField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_1WSpecified {
            get {
                return this.p_14_1WFieldSpecified;
            }
            set {
                this.p_14_1WFieldSpecified = value;
            }
        }
        
        public decimal P_13_2 {
            get {
                return this.p_13_2Field;
            }
            set {
                this.p_13_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_2Specified {
            get {
                return this.p_13_2FieldSpecified;
            }
            set {
                this.p_13_2FieldSpecified = value;
            }
        }
        
        public decimal P_14_2 {
            get {
                return this.p_14_2Field;
            }
            set {
                this.p_14_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_2Specified {
            get {
                return this.p_14_2FieldSpecified;
            }
            set {
                this.p_14_2FieldSpecified = value;
            }
        }
        
        public decimal P_14_2W {
            get {
                return this.p_14_2WField;
            }
            set {
                this.p_14_2WField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_2WSpecified {
            get {
                return this.p_14_2WFieldSpecified;
            }
            set {
                this.p_14_2WFieldSpecified = value;
            }
        }
        
        public decimal P_13_3 {
            get {
                return this.p_13_3Field;
            }
            set {
                this.p_13_3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_3Specified {
            get {
                return this.p_13_3FieldSpecified;
            }
            set {
                this.p_13_3FieldSpecified = value;
            }
        }
        
        public decimal P_14_3 {
            get {
                return this.p_14_3Field;
            }
            set {
                this.p_14_3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_3Specified {
            get {
                return this.p_14_3FieldSpecified;
            }
            set {
                this.p_14_3FieldSpecified = value;
            }
        }
        
        public decimal P_14_3W {
            get {
                return this.p_14_3WField;
            }
            set {
                this.p_14_3WField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_3WSpecified {
            get {
                return this.p_14_3WFieldSpecified;
            }
            set {
                this.p_14_3WFieldSpecified = value;
            }
        }
        
        public decimal P_13_4 {
            get {
                return this.p_13_4Field;
            }
            set {
                this.p_13_4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_4Specified {
            get {
                return this.p_13_4FieldSpecified;
            }
            set {
                this.p_13_4FieldSpecified = value;
            }
        }
        
        public decimal P_14_4 {
            get {
                return this.p_14_4Field;
            }
            set {
                this.p_14_4Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_4Specified {
            get {
                return this.p_14_4FieldSpecified;
            }
            set {
                this.p_14_4FieldSpecified = value;
            }
        }
        
        public decimal P_14_4W {
            get {
                return this.p_14_4WField;
            }
            set {
                this.p_14_4WField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_4WSpecified {
            get {
                return this.p_14_4WFieldSpecified;
            }
            set {
                this.p_14_4WFieldSpecified = value;
            }
        }
        
        public decimal P_13_5 {
            get {
                return this.p_13_5Field;
            }
            set {
                this.p_13_5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_5Specified {
            get {
                return this.p_13_5FieldSpecified;
            }
            set {
                this.p_13_5FieldSpecified = value;
            }
        }
        
        public decimal P_14_5 {
            get {
                return this.p_14_5Field;
            }
            set {
                this.p_14_5Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_14_5Specified {
            get {
                return this.p_14_5FieldSpecified;
            }
            set {
                this.p_14_5FieldSpecified = value;
            }
        }
        
        public decimal P_13_6_1 {
            get {
                return this.p_13_6_1Field;
            }
            set {
                this.p_13_6_1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_6_1Specified {
            get {
                return this.p_13_6_1FieldSpecified;
            }
            set {
                this.p_13_6_1FieldSpecified = value;
            }
        }
        
        public decimal P_13_6_2 {
            get {
                return this.p_13_6_2Field;
            }
            set {
                this.p_13_6_2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_6_2Specified {
            get {
                return this.p_13_6_2FieldSpecified;
            }
            set {
                this.p_13_6_2FieldSpecified = value;
            }
        }
        
        public decimal P_13_6_3 {
            get {
                return this.p_13_6_3Field;
            }
            set {
                this.p_13_6_3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_6_3Specified {
            get {
                return this.p_13_6_3FieldSpecified;
            }
            set {
                this.p_13_6_3FieldSpecified = value;
            }
        }
        
        public decimal P_13_7 {
            get {
                return this.p_13_7Field;
            }
            set {
                this.p_13_7Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_7Specified {
            get {
                return this.p_13_7FieldSpecified;
            }
            set {
                this.p_13_7FieldSpecified = value;
            }
        }
        
        public decimal P_13_8 {
            get {
                return this.p_13_8Field;
            }
            set {
                this.p_13_8Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_8Specified {
            get {
                return this.p_13_8FieldSpecified;
            }
            set {
                this.p_13_8FieldSpecified = value;
            }
        }
        
        public decimal P_13_9 {
            get {
                return this.p_13_9Field;
            }
            set {
                this.p_13_9Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_9Specified {
            get {
                return this.p_13_9FieldSpecified;
            }
            set {
                this.p_13_9FieldSpecified = value;
            }
        }
        
        public decimal P_13_10 {
            get {
                return this.p_13_10Field;
            }
            set {
                this.p_13_10Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_10Specified {
            get {
                return this.p_13_10FieldSpecified;
            }
            set {
                this.p_13_10FieldSpecified = value;
            }
        }
        
        public decimal P_13_11 {
            get {
                return this.p_13_11Field;
            }
            set {
                this.p_13_11Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_13_11Specified {
            get {
                return this.p_13_11FieldSpecified;
            }
            set {
                this.p_13_11FieldSpecified = value;
            }
        }
        
        public decimal P_15 {
            get {
                return this.p_15Field;
            }
            set {
                this.p_15Field = value;
            }
        }
        
        public decimal KursWalutyZ {
            get {
                return this.kursWalutyZField;
            }
            set {
                this.kursWalutyZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KursWalutyZSpecified {
            get {
                return this.kursWalutyZFieldSpecified;
            }
            set {
                this.kursWalutyZFieldSpecified = value;
            }
        }
        
        public FakturaFaAdnotacje Adnotacje {
            get {
                return this.adnotacjeField;
            }
            set {
                this.adnotacjeField = value;
            }
        }
        
        public TRodzajFaktury RodzajFaktury {
            get {
                return this.rodzajFakturyField;
            }
            set {
                this.rodzajFakturyField = value;
            }
        }
        
        public string PrzyczynaKorekty {
            get {
                return this.przyczynaKorektyField;
            }
            set {
                this.przyczynaKorektyField = value;
            }
        }
        
        public TTypKorekty TypKorekty {
            get {
                return this.typKorektyField;
            }
            set {
                this.typKorektyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypKorektySpecified {
            get {
                return this.typKorektyFieldSpecified;
            }
            set {
                this.typKorektyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DaneFaKorygowanej")]
        public System.Collections.ObjectModel.Collection<FakturaFaDaneFaKorygowanej> DaneFaKorygowanej {
            get {
                return this.daneFaKorygowanejField;
            }
            private set {
                this.daneFaKorygowanejField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DaneFaKorygowanejSpecified {
            get {
                return (this.DaneFaKorygowanej.Count != 0);
            }
        }
        
        public string OkresFaKorygowanej {
            get {
                return this.okresFaKorygowanejField;
            }
            set {
                this.okresFaKorygowanejField = value;
            }
        }
        
        public string NrFaKorygowany {
            get {
                return this.nrFaKorygowanyField;
            }
            set {
                this.nrFaKorygowanyField = value;
            }
        }
        
        public FakturaFaPodmiot1K Podmiot1K {
            get {
                return this.podmiot1KField;
            }
            set {
                this.podmiot1KField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Podmiot2K")]
        public System.Collections.ObjectModel.Collection<FakturaFaPodmiot2K> Podmiot2K {
            get {
                return this.podmiot2KField;
            }
            private set {
                this.podmiot2KField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Podmiot2KSpecified {
            get {
                return (this.Podmiot2K.Count != 0);
            }
        }
        
        public decimal P_15ZK {
            get {
                return this.p_15ZKField;
            }
            set {
                this.p_15ZKField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_15ZKSpecified {
            get {
                return this.p_15ZKFieldSpecified;
            }
            set {
                this.p_15ZKFieldSpecified = value;
            }
        }
        
        public decimal KursWalutyZK {
            get {
                return this.kursWalutyZKField;
            }
            set {
                this.kursWalutyZKField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KursWalutyZKSpecified {
            get {
                return this.kursWalutyZKFieldSpecified;
            }
            set {
                this.kursWalutyZKFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ZaliczkaCzesciowa")]
        public System.Collections.ObjectModel.Collection<FakturaFaZaliczkaCzesciowa> ZaliczkaCzesciowa {
            get {
                return this.zaliczkaCzesciowaField;
            }
            private set {
                this.zaliczkaCzesciowaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZaliczkaCzesciowaSpecified {
            get {
                return (this.ZaliczkaCzesciowa.Count != 0);
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 FP {
            get {
                return this.fPField;
            }
            set {
                this.fPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FPSpecified {
            get {
                return this.fPFieldSpecified;
            }
            set {
                this.fPFieldSpecified = value;
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 TP {
            get {
                return this.tPField;
            }
            set {
                this.tPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TPSpecified {
            get {
                return this.tPFieldSpecified;
            }
            set {
                this.tPFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DodatkowyOpis")]
        public System.Collections.ObjectModel.Collection<TKluczWartosc> DodatkowyOpis {
            get {
                return this.dodatkowyOpisField;
            }
            private set {
                this.dodatkowyOpisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DodatkowyOpisSpecified {
            get {
                return (this.DodatkowyOpis.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FakturaZaliczkowa")]
        public System.Collections.ObjectModel.Collection<FakturaFaFakturaZaliczkowa> FakturaZaliczkowa {
            get {
                return this.fakturaZaliczkowaField;
            }
            private set {
                this.fakturaZaliczkowaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FakturaZaliczkowaSpecified {
            get {
                return (this.FakturaZaliczkowa.Count != 0);
            }
        }
        
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 ZwrotAkcyzy {
            get {
                return this.zwrotAkcyzyField;
            }
            set {
                this.zwrotAkcyzyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZwrotAkcyzySpecified {
            get {
                return this.zwrotAkcyzyFieldSpecified;
            }
            set {
                this.zwrotAkcyzyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("FaWiersz")]
        public System.Collections.ObjectModel.Collection<FakturaFaFaWiersz> FaWiersz {
            get {
                return this.faWierszField;
            }
            private set {
                this.faWierszField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FaWierszSpecified {
            get {
                return (this.FaWiersz.Count != 0);
            }
        }
        
        public FakturaFaRozliczenie Rozliczenie {
            get {
                return this.rozliczenieField;
            }
            set {
                this.rozliczenieField = value;
            }
        }
        
        public FakturaFaPlatnosc Platnosc {
            get {
                return this.platnoscField;
            }
            set {
                this.platnoscField = value;
            }
        }
        
        public FakturaFaWarunkiTransakcji WarunkiTransakcji {
            get {
                return this.warunkiTransakcjiField;
            }
            set {
                this.warunkiTransakcjiField = value;
            }
        }
        
        public FakturaFaZamowienie Zamowienie {
            get {
                return this.zamowienieField;
            }
            set {
                this.zamowienieField = value;
            }
        }
    }
}

#pragma warning restore 1591
