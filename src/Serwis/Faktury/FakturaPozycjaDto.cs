/*
 * Line-level holder whose amounts are decimals while StawkaVat is text. KwotaBrutto is not
 * computed from KwotaNetto and KwotaVat here; all three are set independently by whoever fills the
 * object.
 */
namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class FakturaPozycjaDto
    {
        public int PozId             { get; set; }
        public string Prefiks        { get; set; }
        public string Indeks         { get; set; }
        public string Nazwa          { get; set; }
        public decimal Ilosc         { get; set; }
        public string JednostkaMiary { get; set; }
        public string StawkaVat      { get; set; }
        public decimal CenaNetto     { get; set; }
        public decimal KwotaNetto    { get; set; }
        public decimal KwotaVat      { get; set; }
        public decimal KwotaBrutto   { get; set; }
    }
}
