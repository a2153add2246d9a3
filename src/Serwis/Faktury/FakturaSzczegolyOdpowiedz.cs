/*
 * Response pairing one FakturaNaglowekDto with its FakturaPozycjaDto array, exposed as public
 * fields rather than properties.
 */
namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class FakturaSzczegolyOdpowiedz : BazowaOdpowiedz
    {
        public FakturaNaglowekDto Naglowek;
        public FakturaPozycjaDto[] Pozycje;
    }
}
