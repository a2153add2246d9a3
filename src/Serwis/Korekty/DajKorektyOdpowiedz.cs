/*
 * Response carrying IloscKorekt and a KorektaNaglowekDto array. The count is not derived from the
 * array length.
 */
namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class DajKorektyOdpowiedz : BazowaOdpowiedz
    {
        public int IloscKorekt { get; set; }
        public KorektaNaglowekDto[] Korekty { get; set; }
    }
}
