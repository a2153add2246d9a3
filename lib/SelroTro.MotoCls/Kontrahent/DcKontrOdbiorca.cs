/*
 * Plain holder of a recipient's name, address, tax number and other identifiers as free text, with
 * no checks or defaults.
 */
namespace SelroTro.MotoCls.Kontrahent
{
    /// <summary>
    /// Recipient (odbiorca) of a contractor's invoices (kontr_odbiorca).
    /// </summary>
    public class DcKontrOdbiorca
    {
        public string Nazwa { get; set; }
        public string Miejscowosc { get; set; }
        public string Kod { get; set; }
        public string UlicaNr { get; set; }
        public string JST { get; set; }
        public string Nip { get; set; }
        public string IDKsef { get; set; }
        public string InnyNumer { get; set; }
    }
}
