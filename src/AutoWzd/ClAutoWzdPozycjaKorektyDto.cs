/*
 * Carries one correction entry as plain public fields: an entry id, a quantity and a currency
 * number.
 */
namespace SelroTro.MotoDB.AutoWzd
{
    public class ClAutoWzdPozycjaKorektyDto
    {
        public int PozId;
        public decimal Ilosc;
        public int NrWaluty;
    }
}
