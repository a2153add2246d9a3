/*
 * Response carrying IloscFaktur and an array of FakturaNaglowekDto. The count is set separately
 * and not derived from the array length.
 */
namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class DajFakturyOdpowiedz : BazowaOdpowiedz
    {
        public int IloscFaktur { get; set; }
        public FakturaNaglowekDto[] Faktury { get; set; }
    }
}
