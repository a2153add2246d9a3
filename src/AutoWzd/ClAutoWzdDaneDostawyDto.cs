/*
 * Carries one delivery record for an article as public fields: identifiers, quantity, document
 * type and numbers, delivery date, purchase price and warehouse number, with no behaviour.
 */
namespace SelroTro.MotoDB.AutoWzd
{
    public class ClAutoWzdDaneDostawyDto
    {
        public int PzId;
        public int KontrId;
        public decimal Ilosc;
        public string RodzajDok;
        public int ArtId;
        public int DokMagId;
        public string NumerPz;
        public System.DateTime DataDostawy;
        public string NumerFaDost;
        public decimal CenaZakupu;
        public int NrMagazynu;
    }
}
