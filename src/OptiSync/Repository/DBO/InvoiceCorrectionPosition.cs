/*
 * Holds one line of a correcting invoice: the fields of an invoice line, plus the id of the
 * corrected line and, when present, its quantity and price before the correction.
 */
namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class InvoiceCorrectionPosition
    {
        public int Poz_Id { get; set; }
        public string Zmieniona_Nazwa { get; set; }
        public char Rodzaj { get; set; }
        public string Stawka_Vat { get; set; }
        public string Waluta { get; set; }
        public decimal Srednia_Cena_Zakupu { get; set; }
        public string Jednostka_Miary { get; set; }
        public decimal Kurs { get; set; }
        public int Ilosc { get; set; }
        public decimal Cena { get; set; }
        public string Prefiks_Indeks { get; set; }
        public int Id_Pozycji_Korygowanej { get; set; }
        /// <summary>
        /// Nullable, so a line can lack before values; Ilosc is an int, so fractional quantities
        /// cannot be held.
        /// </summary>
        public int? Ilosc_Przed { get; set; }
        public decimal? Cena_Przed { get; set; }
    }
}
