namespace KsefXml {
    using System.Xml.Serialization;
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaZaliczkaCzesciowa", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaZaliczkaCzesciowa {
        
        /// <summary>
        /// Data złożenia zaliczki - dla płatności w walucie obcej
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_6Z", DataType="date")]
        public System.DateTime P_6Z {
            get;
            set;
        }
        
        /// <summary>
        /// Kwota zaliczki w walucie obcej
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_15Z")]
        public decimal P_15Z {
            get;
            set;
        }
        
        /// <summary>
        /// kurs waluty zaliczki przeliczony na PLN
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("KursWalutyZW")]
        public decimal KursWalutyZW {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KursWalutyZWSpecified {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaFakturaZaliczkowa", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaFakturaZaliczkowa {
        
        [System.Xml.Serialization.XmlElementAttribute("NrKSeFZN")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 NrKSeFZN{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NrKSeFZNSpecified
        {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NrFaZaliczkowej")]
        public string NrFaZaliczkowej{
            get;
            set;
        }
        
        /// <summary>
        /// NrKSeFFaZaliczkowej
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NrKSeFFaZaliczkowej")]
        public string NrKSeFFaZaliczkowej{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaFaWiersz", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaFaWiersz {
        
        /// <summary>
        /// Numer kolejny wiersza faktury (dodatnia liczba całkowita) uszeregowany zgodnie z kolejnością podawania wierszy
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NrWierszaFa")]
        public ulong NrWierszaFa{
            get;
            set;
        }
        
        /// <summary>
        /// Globalny Unikalny identyfikator wiersza faktury ustanowiony przez wystawcę
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("UU_ID")]
        public string UU_ID{
            get;
            set;
        }
        
        /// <summary>
        /// Data dokonania lub zakończenia dostawy/wykonania usługi, o ile taka data jest określona i różni się od daty wystawienia faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_6A", DataType="date")]
        public System.DateTime P_6A {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_6ASpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_7")]
        public string P_7{
            get;
            set;
        }
        
        /// <summary>
        /// Do przystosowania do potrzeb wystawcy i odbiorcy faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Indeks")]
        public string Indeks{
            get;
            set;
        }
        
        /// <summary>
        /// Global Trade Item Number (międzynarodowy, jednoznaczny natybut do identyfikacji towarów/usług wypełniany, o ile GTIN nie znalazł się w innych kolumnach faktury)
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("GTIN")]
        public string GTIN{
            get;
            set;
        }
        
        /// <summary>
        /// Polska Klasyfikacja Wyrobów i Usług
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PKWiU")]
        public string PKWiU{
            get;
            set;
        }
        
        /// <summary>
        /// Kombinowana Nomenklatura
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("CN")]
        public string CN{
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PKOB")]
        public string PKOB{
            get;
            set;
        }
        
        /// <summary>
        /// miara ilości dostarczonych towarów lub zakresu wykonanych usług
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_8A")]
        public string P_8A{
            get;
            set;
        }
        
        /// <summary>
        /// Ilość (liczba) dostarczonych towarów lub zakres wykonanych usług
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_8B")]
        public decimal P_8B {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_8BSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Cena jednostkowa towaru lub usługi bez kwoty podatku (cena jednostkowa netto);
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_9A")]
        public decimal P_9A {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_9ASpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Cena jednostkowa towaru lub usługi powiększona o kwotę należnego podatku, o ile w fakturze wykazywana jest cena jednostkowa brutto, kwota podatku lub wartość sprzedaży brutto
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_9B")]
        public decimal P_9B {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_9BSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Rabat lub inna zbiorowa korekta wartości wiersza
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_10")]
        public decimal P_10 {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_10Specified {
            get;
            set;
        }
        
        /// <summary>
        /// Wartość sprzedaży netto (po uwzględnieniu rabatów i innych obniżek) dla towaru lub usługi na danej pozycji faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_11")]
        public decimal P_11 {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_11Specified {
            get;
            set;
        }
        
        /// <summary>
        /// Wartość sprzedaży brutto
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_11A")]
        public decimal P_11A {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_11ASpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_11Vat")]
        public decimal P_11Vat {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_11VatSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Stawka podatku
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("P_12")]
        public TStawkaPodatku P_12 {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_12Specified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_12_XII")]
        public decimal P_12_XII {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_12_XIISpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_12_Zal_15")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_12_Zal_15{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool P_12_Zal_15Specified{
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KwotaAkcyzy")]
        public decimal KwotaAkcyzy {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KwotaAkcyzySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// GTU_01 - GTU_13
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("GTU")]
        public TGTU GTU {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GTUSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Procedura")]
        public TOznaczenieProcedury Procedura {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProceduraSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KursWaluty")]
        public decimal KursWaluty {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KursWalutySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StanPrzed")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 StanPrzed{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StanPrzedSpecified{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaRozliczenie", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaRozliczenie {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaRozliczenieObciazenia> _obciazenia;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaRozliczenieOdliczenia> _odliczenia;
        
        /// <summary>
        /// Zawiera informacje o obciążeniach faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Obciazenia")]
        public System.Collections.ObjectModel.Collection<FakturaFaRozliczenieObciazenia> Obciazenia {
            get {
                return this._obciazenia;
            }
            private set {
                this._obciazenia = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ObciazeniaSpecified
        {
            get
            {
                return (this.Obciazenia.Count != 0);
            }
        }
        
        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="FakturaFaRozliczenie" />.
        /// </summary>
        public FakturaFaRozliczenie()
        {
            this._obciazenia = new System.Collections.ObjectModel.Collection<FakturaFaRozliczenieObciazenia>();
            this._odliczenia = new System.Collections.ObjectModel.Collection<FakturaFaRozliczenieOdliczenia>();
        }
        
        /// <summary>
        /// Suma kwot z elementu Obciazenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SumaObciazen")]
        public decimal SumaObciazen{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SumaObciazenSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// Zawiera informacje o odliczeniach od faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Odliczenia")]
        public System.Collections.ObjectModel.Collection<FakturaFaRozliczenieOdliczenia> Odliczenia {
            get {
                return this._odliczenia;
            }
            private set {
                this._odliczenia = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OdliczeniaSpecified
        {
            get
            {
                return (this.Odliczenia.Count != 0);
            }
        }
        
        /// <summary>
        /// Suma kwot z elementu Odliczenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SumaOdliczen")]
        public decimal SumaOdliczen{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SumaOdliczenSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// DoZaplaty
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DoZaplaty")]
        public decimal DoZaplaty {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DoZaplatySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// DoRozliczenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DoRozliczenia")]
        public decimal DoRozliczenia {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DoRozliczeniaSpecified {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaRozliczenieObciazenia", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaRozliczenieObciazenia {
        
        /// <summary>
        /// Kwota obciążenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Kwota")]
        public decimal Kwota {
            get;
            set;
        }
        
        /// <summary>
        /// Opis obciążenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Powod")]
        public string Powod{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaRozliczenieOdliczenia", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaRozliczenieOdliczenia {
        
        /// <summary>
        /// Kwota odliczenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Kwota")]
        public decimal Kwota {
            get;
            set;
        }
        
        /// <summary>
        /// Opis odliczenia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Powod")]
        public string Powod{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPlatnosc", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaPlatnosc {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaPlatnoscZaplataCzesciowa> _zaplataCzesciowa;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaPlatnoscTerminPlatnosci> _terminPlatnosci;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<TRachunekBankowy> _rachunekBankowy;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<TRachunekBankowy> _rachunekBankowyFaktora;
        
        [System.Xml.Serialization.XmlElementAttribute("Zaplacono")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 Zaplacono{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZaplaconoSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// Data - dzień, w którym dokonano płatności, jeżeli element Zaplacona jest równy 1
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataZaplaty", DataType="date")]
        public System.DateTime DataZaplaty {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataZaplatySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Znacznik, informujący czy z tytułu wykonania usług lub dostawy towarów, została regulowana tylko część należności. Wartość 1 jeżeli należność jest uiszczona w części
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZnacznikZaplatyCzesciowej")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1_2 ZnacznikZaplatyCzesciowej{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZnacznikZaplatyCzesciowejSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// Zaplata częściowa
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZaplataCzesciowa")]
        public System.Collections.ObjectModel.Collection<FakturaFaPlatnoscZaplataCzesciowa> ZaplataCzesciowa {
            get {
                return this._zaplataCzesciowa;
            }
            private set {
                this._zaplataCzesciowa = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZaplataCzesciowaSpecified
        {
            get
            {
                return (this.ZaplataCzesciowa.Count != 0);
            }
        }
        
        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="FakturaFaPlatnosc" />.
        /// </summary>
        public FakturaFaPlatnosc()
        {
            this._zaplataCzesciowa = new System.Collections.ObjectModel.Collection<FakturaFaPlatnoscZaplataCzesciowa>();
            this._terminPlatnosci = new System.Collections.ObjectModel.Collection<FakturaFaPlatnoscTerminPlatnosci>();
            this._rachunekBankowy = new System.Collections.ObjectModel.Collection<TRachunekBankowy>();
            this._rachunekBankowyFaktora = new System.Collections.ObjectModel.Collection<TRachunekBankowy>();
        }
        
        /// <summary>
        /// Termin platnosci
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TerminPlatnosci")]
        public System.Collections.ObjectModel.Collection<FakturaFaPlatnoscTerminPlatnosci> TerminPlatnosci {
            get {
                return this._terminPlatnosci;
            }
            private set {
                this._terminPlatnosci = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TerminPlatnosciSpecified
        {
            get
            {
                return (this.TerminPlatnosci.Count != 0);
            }
        }
        
        /// <summary>
        /// Oznaczenie formy płatności: gotówka, karta, bon, czek, kredyt, przelew, mobilna, lub inna
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("FormaPlatnosci")]
        public TFormaPlatnosci FormaPlatnosci {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormaPlatnosciSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Znacznik, informujący, że "płatność w inny sposób" (forma analogiczna do gotówki, karty, bonu, czeku, kredytu i przelewu). Wymagane, jeżeli Forma płatności ma wartość inna
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PlatnoscInna")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 PlatnoscInna{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlatnoscInnaSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// Opis innej formy płatności (forma analogiczna do gotówki, karty, bonu, czeku, kredytu i przelewu). Wymagane, jeżeli Znacznik ma wartość 1
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OpisPlatnosci")]
        public string OpisPlatnosci{
            get;
            set;
        }
        
        /// <summary>
        /// Rachunki bankowe, na które należy kierować zapłatę
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("RachunekBankowy")]
        public System.Collections.ObjectModel.Collection<TRachunekBankowy> RachunekBankowy {
            get {
                return this._rachunekBankowy;
            }
            private set {
                this._rachunekBankowy = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RachunekBankowySpecified
        {
            get
            {
                return (this.RachunekBankowy.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RachunekBankowyFaktora")]
        public System.Collections.ObjectModel.Collection<TRachunekBankowy> RachunekBankowyFaktora {
            get {
                return this._rachunekBankowyFaktora;
            }
            private set {
                this._rachunekBankowyFaktora = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RachunekBankowyFaktoraSpecified
        {
            get
            {
                return (this.RachunekBankowyFaktora.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Skonto")]
        public FakturaFaPlatnoscSkonto Skonto {
            get;
            set;
        }
        
        /// <summary>
        /// Zawiera link wygenerowany zgodnie ze schemą dla usługi płatności elektronicznych lub informację tekstową
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("LinkDoPlatnosci")]
        public string LinkDoPlatnosci{
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IPKSeF")]
        public string IPKSeF{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPlatnoscZaplataCzesciowa", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaPlatnoscZaplataCzesciowa {
        
        [System.Xml.Serialization.XmlElementAttribute("KwotaZaplatyCzesciowej")]
        public decimal KwotaZaplatyCzesciowej {
            get;
            set;
        }
        
        /// <summary>
        /// Data - dzień, w którym dokonano płatności
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataZaplatyCzesciowej", DataType="date")]
        public System.DateTime DataZaplatyCzesciowej {
            get;
            set;
        }
        
        /// <summary>
        /// Oznaczenie formy płatności: gotówka, karta, bon, czek, kredyt, przelew, mobilna, lub inna
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("FormaPlatnosci")]
        public TFormaPlatnosci FormaPlatnosci {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormaPlatnosciSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Znacznik, informujący, że "płatność w inny sposób" (forma analogiczna do gotówki, karty, bonu, czeku, kredytu i przelewu). Wymagane, jeżeli Forma płatności ma wartość inna
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PlatnoscInna")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 PlatnoscInna{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlatnoscInnaSpecified{
            get;
            set;
        }
        
        /// <summary>
        /// Opis innej formy płatności (forma analogiczna do gotówki, karty, bonu, czeku, kredytu i przelewu). Wymagane, jeżeli Znacznik płatności inny ma wartość 1
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("OpisPlatnosci")]
        public string OpisPlatnosci{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPlatnoscTerminPlatnosci", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaPlatnoscTerminPlatnosci {
        
        /// <summary>
        /// Termin
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Termin", DataType="date")]
        public System.DateTime Termin {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TerminSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Sekwencyjny numer oraz jednostka określające liczbę jednostek czasu liczonych od zdarzenia określonego w elemencie ZdarzeniePoczatkowe
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TerminOpis")]
        public FakturaFaPlatnoscTerminPlatnosciTerminOpis TerminOpis {
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPlatnoscTerminPlatnosciTerminOpis", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaPlatnoscTerminPlatnosciTerminOpis {
        
        /// <summary>
        /// Ilosc
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Ilosc")]
        public string Ilosc{
            get;
            set;
        }
        
        /// <summary>
        /// Jednostka
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Jednostka")]
        public string Jednostka{
            get;
            set;
        }
        
        /// <summary>
        /// Zdarzenie poczatkowe
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ZdarzeniePoczatkowe")]
        public string ZdarzeniePoczatkowe{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaPlatnoscSkonto", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaPlatnoscSkonto {
        
        /// <summary>
        /// WarunkiSkonta
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("WarunkiSkonta")]
        public string WarunkiSkonta{
            get;
            set;
        }
        
        /// <summary>
        /// WysokoscSkonta
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("WysokoscSkonta")]
        public string WysokoscSkonta{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaWarunkiTransakcji", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaWarunkiTransakcji {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiUmowy> _umowy;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiZamowienia> _zamowienia;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<string> _nrPartiiTowaru;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiTransport> _transport;
        
        /// <summary>
        /// Umowy, o ile ich istnienie wpływa na treść faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Umowy")]
        public System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiUmowy> Umowy {
            get {
                return this._umowy;
            }
            private set {
                this._umowy = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UmowySpecified
        {
            get
            {
                return (this.Umowy.Count != 0);
            }
        }
        
        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="FakturaFaWarunkiTransakcji" />.
        /// </summary>
        public FakturaFaWarunkiTransakcji()
        {
            this._umowy = new System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiUmowy>();
            this._zamowienia = new System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiZamowienia>();
            this._nrPartiiTowaru = new System.Collections.ObjectModel.Collection<string>();
            this._transport = new System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiTransport>();
        }
        
        /// <summary>
        /// Zamowienia, o ile ich istnienie wpływa na treść faktury
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Zamowienia")]
        public System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiZamowienia> Zamowienia {
            get {
                return this._zamowienia;
            }
            private set {
                this._zamowienia = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ZamowieniaSpecified
        {
            get
            {
                return (this.Zamowienia.Count != 0);
            }
        }
        
        /// <summary>
        /// Partie, jeżeli dostarczona partia towarów obejmuje więcej niż 1 fakturę
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NrPartiiTowaru")]
        public System.Collections.ObjectModel.Collection<string> NrPartiiTowaru {
            get {
                return this._nrPartiiTowaru;
            }
            private set {
                this._nrPartiiTowaru = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NrPartiiTowaruSpecified
        {
            get
            {
                return (this.NrPartiiTowaru.Count != 0);
            }
        }
        
        /// <summary>
        /// WarunkiDostawy - warunki dostawy zgodnie z odpowiednimi przepisami, w szczególności ze standardami Incoterms
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("WarunkiDostawy")]
        public string WarunkiDostawy{
            get;
            set;
        }
        
        /// <summary>
        /// KursUmowny
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("KursUmowny")]
        public decimal KursUmowny {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KursUmownySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// WalutaUmowna
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("WalutaUmowna")]
        public TKodWaluty WalutaUmowna {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WalutaUmownaSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Parametry związane z transportem
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Transport")]
        public System.Collections.ObjectModel.Collection<FakturaFaWarunkiTransakcjiTransport> Transport {
            get {
                return this._transport;
            }
            private set {
                this._transport = value;
            }
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TransportSpecified
        {
            get
            {
                return (this.Transport.Count != 0);
            }
        }
        
        /// <summary>
        /// PodmiotPosredniczacy
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("PodmiotPosredniczacy")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 PodmiotPosredniczacy{
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PodmiotPosredniczacySpecified{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaWarunkiTransakcjiUmowy", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaWarunkiTransakcjiUmowy {
        
        /// <summary>
        /// Data umowy
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataUmowy", DataType="date")]
        public System.DateTime DataUmowy {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataUmowySpecified {
            get;
            set;
        }
        
        /// <summary>
        /// Numer umowy
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NrUmowy")]
        public string NrUmowy{
            get;
            set;
        }
    }
    
    /// <summary>
    /// Definicja typów dla schematu logicznego e-dokumentu Faktura
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaWarunkiTransakcjiZamowienia", AnonymousType=true, Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FakturaFaWarunkiTransakcjiZamowienia {
        
        /// <summary>
        /// Data zamówienia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DataZamowienia", DataType="date")]
        public System.DateTime DataZamowienia {
            get;
            set;
        }
        
        /// <summary>
        /// Odkłada określenie, czy element powinien być serializowany przy zserializowanym obiekcie. To pole wspiera model serializacji kodu XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DataZamowieniaSpecified {
            get;
            set;
        }
        
        /// <summary>
        /// NrZamowienia
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("NrZamowienia")]
        public string NrZamowienia{
            get;
            set;
        }
    }
}
