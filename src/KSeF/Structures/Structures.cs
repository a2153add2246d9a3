/*
 * Plain data carriers for building KSeF invoices: a contractor with a nested recipient, invoice
 * header data that reuses the KsefXml enum and row types, invoice lines whose quantity and net
 * price have Przed counterparts, a payment method and a VAT summary row. Almost everything is
 * settable state with no checks. InvoiceData has two computed members: MPP is derived from the
 * AdnotacjeGALBEVIA list, and SposobPrzelicz is mapped from SposobPrzeliczProxy. A static helper
 * picks the invoice kind from a correction flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KSEF= KsefXml;

namespace SelroTro.MotoDB.KSeF.Structures
{
    public class Contrahent
    {
        public string NIP { get; set; }        
        public string Nipx { get; set; }
        public string Nazwa { get; set; }
        public string Ulica_bez_numeru { get; set; }
        public string Ulica_Nr { get; set; }
        public string NrDomu { get; set; }
        public string Miejscowosc { get; set; }
        public string KodPocztowy { get; set; }
        public string EMail { get; set; }
        public string Telefon { get; set; }
        public string RodzajKraj { get; set; }
        public string NrKontaBankowego { get; set; }
        public string Bank { get; set; }
        public int Typ { get; set; }
        public int KontrId { get; set; }
        /// <summary>
        /// Created eagerly, so a new Contrahent never has a null recipient unless one is assigned
        /// explicitly.
        /// </summary>
        public KontrOdbiorca Odbiorca { get; set; } = new KontrOdbiorca();
        public string Panstwo { get; set; }
        public string InfoPunkt { get; set; }

    }

    public class KontrOdbiorca
    {
        public string Nip{ get; set; }
        public string IDKsef { get; set; }
        public string InnyNumer { get; set; }
        /// <summary>
        /// Defaults to "N" when no value is assigned.
        /// </summary>
        public string JST { get; set; } = "N";
        public string Nazwa { get; set; }
        public string Ulica_Nr { get; set; }
        public string Kod { get; set; }
        public string Miejscowosc { get; set; }
    }
   
    public class InvoiceData
    {
        public string SymbolWaluty { get; set; }
        public DateTime DataWystawienia { get; set; }
        public DateTime DataTransakcji { get; set; }
        public string MiejsceWystawienia { get; set; }
        public string NumerFa { get; set; }
        public string IDPowiazanego { get; set; }
        public string Uwagi { get; set; }
        /// <summary>
        /// Derived on every read from AdnotacjeGALBEVIA, so it cannot be set directly and changes
        /// whenever the annotation list changes.
        /// </summary>
        public string MPP
        {
            get
            {
                // The null check is needed because the list has a public setter and can be
                // replaced with null. Both null and an empty list fall through to "N".
                if (AdnotacjeGALBEVIA != null && AdnotacjeGALBEVIA.Count > 0)
                {
                    // Matching is exact and case-sensitive: only "T" in either flag counts, so
                    // "t", null or "N" do not. For example, two annotations where only the second
                    // has splitpayment_waluta == "T" give "T".
                    if (AdnotacjeGALBEVIA.Where(a => a.splitpayment_pln == "T" || a.splitpayment_waluta == "T").Any())
                        return "T";
                }            

                return "N";
            }

        }
        /// <summary>
        /// Stored independently and not derived from the annotations the way MPP is.
        /// </summary>
        public string MPPKorekta { get; set; } = "N";
        public string TytulKorekty { get; set; }
        public decimal Kurs { get; set; }
        public KSEF.TRodzajFaktury RodzajFaktury { get; set; }
        public KSEF.FakturaFaAdnotacje Adnotacje { get; set; }
        public List<KSEF.FakturaFaFaWiersz> WierszeFa { get; set; }
        /// <summary>
        /// Initialised empty, so MPP reads "N" on a fresh instance.
        /// </summary>
        public List<AdnotacjaGALBEVIAModel> AdnotacjeGALBEVIA { get; set; }=new List<AdnotacjaGALBEVIAModel>();
        public string NrKSeF { get; set; }
        public char Rodzaj { get; set; }
        public DateTime TerminPlatnosci { get; set; }
        public int NrSposobuPlatnosci { get; set; }
        public decimal Skonto { get; set; }
        public string SposobPrzeliczProxy { get; set; }
        /// <summary>
        /// Only exactly "F" maps to 1. Null, an empty string or any other value maps to 2.
        /// </summary>
        public int SposobPrzelicz { get
            {
                if (SposobPrzeliczProxy == "F")
                    return 1;
                

                return 2;
            } }


        /// <summary>
        /// Calling with no argument gives VAT, and passing true gives KOR.
        /// </summary>
        public static KSEF.TRodzajFaktury WybierzRodzajFaktury(bool correction = false)
        {
            if (correction)
                return KSEF.TRodzajFaktury.KOR;
            return KSEF.TRodzajFaktury.VAT;
        }

    }

    /// <summary>
    /// Public fields rather than properties; MPP reads the two splitpayment flags.
    /// </summary>
    public class AdnotacjaGALBEVIAModel
	{
        public string splitpayment_pln;
		public string splitpayment_waluta;
		public string nazwa;
		public string tekst;

	}

    public class InvoiceLine
    {
        public string UU_ID { get; set; }
        public string UU_ID_Przed { get; set; }
        public string NrWiersza { get; set; }
        public string Nazwa { get; set; }
        public string Indeks { get; set; }
        public string JednostkaMiary { get; set; }
        public decimal Ilosc { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal ProcentVat { get; set; }
        public string GTU { get; set; }
        public int PozId { get; set; }
        public decimal IloscPrzed { get; set; }
        public decimal CenaNettoPrzed { get; set; }


    }

    /// <summary>
    /// Has no access modifier, so it is internal to this assembly. Rozliczenia starts as an empty
    /// string, not null.
    /// </summary>
    class SposobPlatnosci
    {
        public int NrSposobuPlatnosci { get; set; }
        public string Gotowka { get; set; }
        public string Rozliczenia { get; set; } = "";
        public string Polcard { get; set; }
        public string Nazwa { get; set; }
    }

    /// <summary>
    /// Each amount is held twice, once in a _wal field and once in a _pln field, next to
    /// procent_vat.
    /// </summary>
    public class TabelaVat
	{
		public decimal netto_wal;
		public decimal brutto_wal;
		public decimal vat_wal;
		public decimal netto_pln;
		public decimal brutto_pln;
		public decimal vat_pln;
		public decimal procent_vat;
	}
}
