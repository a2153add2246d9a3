using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Collections.ObjectModel;


namespace KsefXml {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaWarunkiTransakcjiTransport", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaFaWarunkiTransakcjiTransport {

        [XmlIgnore()]
        private Collection<TAdres> _wysylkaPrzez;
        
        [System.Xml.Serialization.XmlElementAttribute("RodzajTransportu")]
        public TRodzajTransportu RodzajTransportu {
            get;
            set;
        }

        [XmlIgnore()]
        public bool RodzajTransportuSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TransportInny")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 TransportInny {
            get;
            set;
        }

        [XmlIgnore()]
        public bool TransportInnySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OpisInnegoTransportu")]
        public string OpisInnegoTransportu {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Przewoznik")]
        public FakturaFaWarunkiTransakcjiTransportPrzewoznik Przewoznik {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("NrZleceniaTransportu")]
        public string NrZleceniaTransportu {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OpisLadunku")]
        public TLadunek OpisLadunku {
            get;
            set;
        }

        [XmlIgnore()]
        public bool OpisLadunkuSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("LadunekInny")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 LadunekInny {
            get;
            set;
        }

        [XmlIgnore()]
        public bool LadunekInnySpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OpisInnegoLadunku")]
        public string OpisInnegoLadunku {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("JednostkaOpakowania")]
        public string JednostkaOpakowania {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("DataGodzRozpTransportu", DataType="dateTime")]
        public System.DateTime DataGodzRozpTransportu {
            get;
            set;
        }

        [XmlIgnore()]
        public bool DataGodzRozpTransportuSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DataGodzZakTransportu", DataType="dateTime")]
        public System.DateTime DataGodzZakTransportu {
            get;
            set;
        }

        [XmlIgnore()]
        public bool DataGodzZakTransportuSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WysylkaZ")]
        public TAdres WysylkaZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WysylkaPrzez")]
        public Collection<TAdres> WysylkaPrzez {
            get {
                return this._wysylkaPrzez;
            }
            private set {
                this._wysylkaPrzez = value;
            }
        }

        [XmlIgnore()]
        public bool WysylkaPrzezSpecified {
            get {
                return (this.WysylkaPrzez.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WysylkaDo")]
        public TAdres WysylkaDo {
            get;
            set;
        }

        public FakturaFaWarunkiTransakcjiTransport()
        {
            this._wysylkaPrzez = new Collection<TAdres>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaWarunkiTransakcjiTransportPrzewoznik", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaFaWarunkiTransakcjiTransportPrzewoznik {
        
        [System.Xml.Serialization.XmlElementAttribute("DaneIdentyfikacyjne")]
        public TPodmiot2 DaneIdentyfikacyjne {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AdresPrzewoznika")]
        public TAdres AdresPrzewoznika {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaZamowienie", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaFaZamowienie {

        [XmlIgnore()]
        private Collection<FakturaFaZamowienieZamowienieWiersz> _zamowienieWiersz;
        
        [System.Xml.Serialization.XmlElementAttribute("WartoscZamowienia")]
        public decimal WartoscZamowienia {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ZamowienieWiersz")]
        public Collection<FakturaFaZamowienieZamowienieWiersz> ZamowienieWiersz {
            get {
                return this._zamowienieWiersz;
            }
            private set {
                this._zamowienieWiersz = value;
            }
        }

        public FakturaFaZamowienie()
        {
            this._zamowienieWiersz = new Collection<FakturaFaZamowienieZamowienieWiersz>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaFaZamowienieZamowienieWiersz", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaFaZamowienieZamowienieWiersz {
        
        [System.Xml.Serialization.XmlElementAttribute("NrWierszaZam")]
        public ulong NrWierszaZam {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UU_IDZ")]
        public string UU_IDZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_7Z")]
        public string P_7Z {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IndeksZ")]
        public string IndeksZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GTINZ")]
        public string GTINZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PKWiUZ")]
        public string PKWiUZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CNZ")]
        public string CNZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PKOBZ")]
        public string PKOBZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_8AZ")]
        public string P_8AZ {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_8BZ")]
        public decimal P_8BZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_8BZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_9AZ")]
        public decimal P_9AZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_9AZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_11NettoZ")]
        public decimal P_11NettoZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_11NettoZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_11VatZ")]
        public decimal P_11VatZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_11VatZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_12Z")]
        public TStawkaPodatku P_12Z {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_12ZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_12Z_XII")]
        public decimal P_12Z_XII {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_12Z_XIISpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("P_12Z_Zal_15")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 P_12Z_Zal_15 {
            get;
            set;
        }

        [XmlIgnore()]
        public bool P_12Z_Zal_15Specified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GTUZ")]
        public TGTU GTUZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool GTUZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ProceduraZ")]
        public TOznaczenieProceduryZ ProceduraZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool ProceduraZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KwotaAkcyzyZ")]
        public decimal KwotaAkcyzyZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool KwotaAkcyzyZSpecified {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StanPrzedZ")]
        public KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy.TWybor1 StanPrzedZ {
            get;
            set;
        }

        [XmlIgnore()]
        public bool StanPrzedZSpecified {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaStopka", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaStopka {

        [XmlIgnore()]
        private Collection<FakturaStopkaInformacje> _informacje;

        [XmlIgnore()]
        private Collection<FakturaStopkaRejestry> _rejestry;
        
        [System.Xml.Serialization.XmlElementAttribute("Informacje")]
        public Collection<FakturaStopkaInformacje> Informacje {
            get {
                return this._informacje;
            }
            private set {
                this._informacje = value;
            }
        }

        [XmlIgnore()]
        public bool InformacjeSpecified {
            get {
                return (this.Informacje.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Rejestry")]
        public Collection<FakturaStopkaRejestry> Rejestry {
            get {
                return this._rejestry;
            }
            private set {
                this._rejestry = value;
            }
        }

        [XmlIgnore()]
        public bool RejestrySpecified {
            get {
                return (this.Rejestry.Count != 0);
            }
        }

        public FakturaStopka()
        {
            this._informacje = new Collection<FakturaStopkaInformacje>();
            this._rejestry = new Collection<FakturaStopkaRejestry>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaStopkaInformacje", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaStopkaInformacje {
        
        [System.Xml.Serialization.XmlElementAttribute("StopkaFaktury")]
        public string StopkaFaktury {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaStopkaRejestry", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaStopkaRejestry {
        
        [System.Xml.Serialization.XmlElementAttribute("PelnaNazwa")]
        public string PelnaNazwa {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KRS")]
        public string KRS {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("REGON")]
        public string REGON {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BDO")]
        public string BDO {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznik", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznik {

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanych> _blokDanych;
        
        [System.Xml.Serialization.XmlElementAttribute("BlokDanych")]
        public Collection<FakturaZalacznikBlokDanych> BlokDanych {
            get {
                return this._blokDanych;
            }
            private set {
                this._blokDanych = value;
            }
        }

        public FakturaZalacznik()
        {
            this._blokDanych = new Collection<FakturaZalacznikBlokDanych>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanych", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanych {

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychMetaDane> _metaDane;

        [XmlIgnore()]
        private Collection<string> _tekst;

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychTabela> _tabela;
        
        [System.Xml.Serialization.XmlElementAttribute("ZNaglowek")]
        public string ZNaglowek {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MetaDane")]
        public Collection<FakturaZalacznikBlokDanychMetaDane> MetaDane {
            get {
                return this._metaDane;
            }
            private set {
                this._metaDane = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("Tekst")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Akapit", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
        public Collection<string> Tekst {
            get {
                return this._tekst;
            }
            private set {
                this._tekst = value;
            }
        }

        [XmlIgnore()]
        public bool TekstSpecified {
            get {
                return (this.Tekst.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Tabela")]
        public Collection<FakturaZalacznikBlokDanychTabela> Tabela {
            get {
                return this._tabela;
            }
            private set {
                this._tabela = value;
            }
        }

        [XmlIgnore()]
        public bool TabelaSpecified {
            get {
                return (this.Tabela.Count != 0);
            }
        }

        public FakturaZalacznikBlokDanych()
        {
            this._metaDane = new Collection<FakturaZalacznikBlokDanychMetaDane>();
            this._tekst = new Collection<string>();
            this._tabela = new Collection<FakturaZalacznikBlokDanychTabela>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychMetaDane", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychMetaDane {
        
        [System.Xml.Serialization.XmlElementAttribute("ZKlucz")]
        public string ZKlucz {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ZWartosc")]
        public string ZWartosc {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTekst", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTekst {

        [XmlIgnore()]
        private Collection<string> _akapit;
        
        [System.Xml.Serialization.XmlElementAttribute("Akapit")]
        public Collection<string> Akapit {
            get {
                return this._akapit;
            }
            private set {
                this._akapit = value;
            }
        }

        public FakturaZalacznikBlokDanychTekst()
        {
            this._akapit = new Collection<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabela", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabela {

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychTabelaTMetaDane> _tMetaDane;

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol> _tNaglowek;

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychTabelaWiersz> _wiersz;

        [XmlIgnore()]
        private Collection<string> _suma;
        
        [System.Xml.Serialization.XmlElementAttribute("Opis")]
        public string Opis {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TMetaDane")]
        public Collection<FakturaZalacznikBlokDanychTabelaTMetaDane> TMetaDane {
            get {
                return this._tMetaDane;
            }
            private set {
                this._tMetaDane = value;
            }
        }

        [XmlIgnore()]
        public bool TMetaDaneSpecified {
            get {
                return (this.TMetaDane.Count != 0);
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("TNaglowek")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Kol", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
        public Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol> TNaglowek {
            get {
                return this._tNaglowek;
            }
            private set {
                this._tNaglowek = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Wiersz")]
        public Collection<FakturaZalacznikBlokDanychTabelaWiersz> Wiersz {
            get {
                return this._wiersz;
            }
            private set {
                this._wiersz = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute("Suma")]
        [System.Xml.Serialization.XmlArrayItemAttribute("SKom", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
        public Collection<string> Suma {
            get {
                return this._suma;
            }
            private set {
                this._suma = value;
            }
        }

        [XmlIgnore()]
        public bool SumaSpecified {
            get {
                return (this.Suma.Count != 0);
            }
        }

        public FakturaZalacznikBlokDanychTabela()
        {
            this._tMetaDane = new Collection<FakturaZalacznikBlokDanychTabelaTMetaDane>();
            this._tNaglowek = new Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol>();
            this._wiersz = new Collection<FakturaZalacznikBlokDanychTabelaWiersz>();
            this._suma = new Collection<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaTMetaDane", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabelaTMetaDane {
        
        [System.Xml.Serialization.XmlElementAttribute("TKlucz")]
        public string TKlucz {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("TWartosc")]
        public string TWartosc {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaTNaglowek", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabelaTNaglowek {

        [XmlIgnore()]
        private Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol> _kol;
        
        [System.Xml.Serialization.XmlElementAttribute("Kol")]
        public Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol> Kol {
            get {
                return this._kol;
            }
            private set {
                this._kol = value;
            }
        }

        public FakturaZalacznikBlokDanychTabelaTNaglowek()
        {
            this._kol = new Collection<FakturaZalacznikBlokDanychTabelaTNaglowekKol>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaTNaglowekKol", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabelaTNaglowekKol {
        
        [System.Xml.Serialization.XmlElementAttribute("NKom")]
        public FakturaZalacznikBlokDanychTabelaTNaglowekKolNKom NKom {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public FakturaZalacznikBlokDanychTabelaTNaglowekKolTyp Typ {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaTNaglowekKolNKom", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/")]
    public class FakturaZalacznikBlokDanychTabelaTNaglowekKolNKom {

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaWiersz", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabelaWiersz {

        [XmlIgnore()]
        private Collection<string> _wKom;
        
        [System.Xml.Serialization.XmlElementAttribute("WKom")]
        public Collection<string> WKom {
            get {
                return this._wKom;
            }
            private set {
                this._wKom = value;
            }
        }

        public FakturaZalacznikBlokDanychTabelaWiersz()
        {
            this._wKom = new Collection<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("FakturaZalacznikBlokDanychTabelaSuma", Namespace="http://crd.gov.pl/wzor/2025/06/25/13775/", AnonymousType=true)]
    public class FakturaZalacznikBlokDanychTabelaSuma {

        [XmlIgnore()]
        private Collection<string> _sKom;
        
        [System.Xml.Serialization.XmlElementAttribute("SKom")]
        public Collection<string> SKom {
            get {
                return this._sKom;
            }
            private set {
                this._sKom = value;
            }
        }

        public FakturaZalacznikBlokDanychTabelaSuma()
        {
            this._sKom = new Collection<string>();
        }
    }
}

namespace KsefXml.Xml.Schematy.Dziedzinowe.Mf.Ed.DefinicjeTypy {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TAdresPolski", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TAdresPolski {
        
        [System.Xml.Serialization.XmlElementAttribute("KodKraju")]
        public TKodKraju KodKraju {
            get {
                return this._kodKraju;
            }
            set {
                this._kodKraju = value;
            }
        }

        [XmlIgnore()]
        private TKodKraju _kodKraju = TKodKraju.PL;

        [System.Xml.Serialization.XmlElementAttribute("Wojewodztwo")]
        public string Wojewodztwo {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Powiat")]
        public string Powiat {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Gmina")]
        public string Gmina {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Ulica")]
        public string Ulica {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NrDomu")]
        public string NrDomu {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("NrLokalu")]
        public string NrLokalu {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Miejscowosc")]
        public string Miejscowosc {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("KodPocztowy")]
        public string KodPocztowy {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Poczta")]
        public string Poczta {
            get;
            set;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "3.0.1188.0")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("TAdres", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaFizyczna1AdresZamieszkania))]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaFizyczna2AdresZamieszkania))]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaFizycznaAdresZamieszkania))]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaFizycznaPelnaAdresZamieszkania))]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaNiefizycznaAdresSiedziby))]
    [System.Xml.Serialization.XmlInclude(typeof(TOsobaNiefizycznaPelnaAdresSiedziby))]
    [System.Xml.Serialization.XmlInclude(typeof(TPodmiotDowolnyAdresZamieszkaniaSiedziby))]
    [System.Xml.Serialization.XmlInclude(typeof(TPodmiotDowolnyPelnyAdresZamieszkaniaSiedziby))]
    [System.Xml.Serialization.XmlRootAttribute("TAdres", Namespace="http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/01/05/eD/DefinicjeTypy/")]
    public class TAdres {
        
        [System.Xml.Serialization.XmlElementAttribute("AdresPol")]
        public TAdresPolski AdresPol {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("AdresZagr")]
        public TAdresZagraniczny AdresZagr {
            get;
            set;
        }
    }
}
