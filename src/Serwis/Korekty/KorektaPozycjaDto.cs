/*
 * Line holder that keeps paired figures, IloscPrzed with Ilosc and CenaNettoPrzed with CenaNetto,
 * so both values travel together. Unlike FakturaPozycjaDto, it has no VAT rate or amount fields.
 */
namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class KorektaPozycjaDto
    {
        public int PozId             { get; set; }
        public string Prefiks        { get; set; }
        public string Indeks         { get; set; }
        public string Nazwa          { get; set; }
        public decimal IloscPrzed    { get; set; }
        public decimal Ilosc         { get; set; }
        public string JednostkaMiary { get; set; }
        public decimal CenaNettoPrzed{ get; set; }
        public decimal CenaNetto     { get; set; }
        public string TytulKorekty   { get; set; }
    }
}
