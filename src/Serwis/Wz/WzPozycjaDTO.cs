/*
 * Line holder with the same member names and types as FakturaPozycjaDto: decimal amounts and a
 * text StawkaVat. Nothing here derives KwotaBrutto from KwotaNetto and KwotaVat; each amount is
 * set by whoever fills the object.
 */
namespace SelroTro.MotoDB.Serwis.Wz
{
    public class WzPozycjaDTO
    {
        public int    PozId          { get; set; }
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
