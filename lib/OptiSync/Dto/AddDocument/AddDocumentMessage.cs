/*
 * Carries one document to OptiSync. The request path always comes from GetMethodType, which is
 * AddDocument, while GetMPInterface picks the mapping interface from DocelowyTyp. A correction and
 * the three report kinds are therefore logged and mapped apart from ordinary invoices under the
 * same call. With default Newtonsoft serialization DocelowyTyp goes as its number, and null
 * collections go as null.
 */
using System;
using System.Collections.Generic;
using OptiSync.Enums;

namespace OptiSync.Dto.AddDocument
{
    /// <summary>
    /// A document sent to OptiSync (method AddDocument): sales invoices, their corrections and the daily
    /// sales reports, told apart by DocelowyTyp.
    /// </summary>
    public class AddDocumentMessage : IOptiSyncEnity
    {
        public int? ZrodlowyId { get; set; }
        public int? DocelowyId { get; set; }
        public int ZrodlowyTyp { get; set; }
        public int? ZrodlowyKorId { get; set; }
        public int? ZrodlowyKorTyp { get; set; }
        /// <summary>
        /// Drives GetMPInterface. Undefined, SellInvoice and every type the switch does not list
        /// fall to AddDocument.
        /// </summary>
        public DocumentType DocelowyTyp { get; set; }
        public string Numer { get; set; }
        public string DokumentObcy { get; set; }
        public string DokumentKorygowany { get; set; }
        public string PrzyczynaKorekty { get; set; }
        public string Seria { get; set; }
        public string Rejestr { get; set; }
        public string NB { get; set; }
        public string MagazynZrodlowy { get; set; }
        public string MagazynDocelowy { get; set; }
        public string NumerRejestruBankowego { get; set; }
        public string DokTypJpk { get; set; }
        public int DeklaracjaVat7 { get; set; }
        public int TrybZamkniecia { get; set; }
        public int Avista { get; set; }
        public string FormaPlatnosciSymbol { get; set; }
        public int TerminPlatnosciDni { get; set; }
        public string Waluta { get; set; }
        public decimal Kurs { get; set; }
        public DateTime DataDokumentu { get; set; }
        public DateTime DataOperacji { get; set; }
        public DateTime DataOperacjiMagazynowej { get; set; }
        public DateTime? DataWystawieniaOryginalu { get; set; }
        public DateTime? DataOperacjiOryginalu { get; set; }
        public int RokVat { get; set; }
        public int MiesiacVat { get; set; }
        public string Opis { get; set; }
        public string KontrahentKod { get; set; }
        public string KontrahentPlatnikKod { get; set; }
        /// <summary>
        /// Declared as IEnumerable, so the serializer enumerates it when the message is sent; a
        /// lazy query would run only at that moment.
        /// </summary>
        public IEnumerable<DocumentPosition> Elementy { get; set; }
        public IEnumerable<JpkCode> KodyJpk { get; set; }

        public Method GetMethodType() => Method.AddDocument;

        /// <summary>
        /// Example: DocelowyTyp DF gives RegularRaportDocument, value 7, while WDT or Proforma
        /// reach the default and give AddDocument, value 2.
        /// </summary>
        public MPInterface GetMPInterface()
        {
            switch (DocelowyTyp)
            {
                case DocumentType.KOREKTA_SPRZEDAZY_WARTOSCIOWA_VAT: return MPInterface.AddDocumentCorrection;
                case DocumentType.AnalitycznyDowodKsiegowyPrzychodow: return MPInterface.RegularRaport;
                case DocumentType.DOKUMENT_ZEWNETRZNY_SPRZEDAZ: return MPInterface.CashRaport;
                case DocumentType.DF: return MPInterface.RegularRaportDocument;
                default: return MPInterface.AddDocument;
            }
        }

        /// <summary>
        /// Prefers DokumentObcy, then ZrodlowyId as text. An empty DokumentObcy is kept, because
        /// only null falls through.
        /// </summary>
        public string GetIdentificator() => DokumentObcy ?? ZrodlowyId?.ToString();
    }
}
