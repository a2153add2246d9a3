/*
 * A response that adds a Wz header and the PozycjeNierozliczone array to the base result.
 */
namespace SelroTro.MotoDB.Serwis.Wz
{
    public class DajWzSzczegolyOdpowiedz : BazowaOdpowiedz
    {
        public WzNaglowekDto Wz { get; set; }
        public WzPozycjaDTO[] PozycjeNierozliczone { get; set; }
    }
}
