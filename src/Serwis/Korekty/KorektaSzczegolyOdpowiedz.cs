/*
 * Response pairing one KorektaNaglowekDto with its KorektaPozycjaDto array, exposed as public
 * fields rather than properties.
 */
namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class KorektaSzczegolyOdpowiedz : BazowaOdpowiedz
    {
        public KorektaNaglowekDto  Naglowek;
        public KorektaPozycjaDto[] Pozycje;
    }
}
