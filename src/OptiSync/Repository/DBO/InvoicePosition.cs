/*
 * Holds one invoice line: name, kind, VAT rate as text, currency and rate, average purchase price,
 * unit, quantity, price and Prefiks_Indeks. Quantity is an int, so only whole units fit.
 */
namespace SelroTro.MotoDB.OptiSync.Repository.DBO
{
    public class InvoicePosition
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
    }
}
