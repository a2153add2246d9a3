/*
 * One line of an AddDocument message, serialized inside Elementy. Ilosc, Cena and Wartosc and the
 * Przed/Po pairs are separate values set by the caller. Nothing here derives one from another or
 * checks them against each other.
 */
namespace OptiSync.Dto.AddDocument
{
    /// <summary>A line of a document sent to OptiSync; corrections carry the values before and after.</summary>
    public class DocumentPosition
    {
        public int? ZrodlowyId { get; set; }
        public int ZrodlowyTyp { get; set; }
        public int? ZrodlowyKorId { get; set; }
        public int Rodzaj { get; set; }
        public int RodzajVat { get; set; }
        public int Rozliczac { get; set; }
        public string TowarKod { get; set; }
        public string TowarNazwa { get; set; }
        public string Jm { get; set; }
        public string Waluta { get; set; }
        public decimal Kurs { get; set; }
        public decimal Ilosc { get; set; }
        public decimal Cena { get; set; }
        public decimal Wartosc { get; set; }
        public decimal Koszt { get; set; }
        public string StawkaVAT { get; set; }
        public string Opis { get; set; }
        public int DeklRok { get; set; }
        public int DeklMiesiac { get; set; }
        /// <summary>
        /// Nullable, so a line without a correction kind serializes this as null; otherwise the
        /// enum goes as its number, 1 to 3.
        /// </summary>
        public CorrectionType? TypKorekty { get; set; }
        public decimal IloscPrzed { get; set; }
        public decimal IloscPo { get; set; }
        public decimal CenaPrzed { get; set; }
        public decimal CenaPo { get; set; }
        public decimal WartoscPrzed { get; set; }
        public decimal WartoscPo { get; set; }
    }
}
