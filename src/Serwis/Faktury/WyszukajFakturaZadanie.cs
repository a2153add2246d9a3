/*
 * Request derived from UwierzytelnienieZadanie that adds only a NumerFaktury string for lookup.
 */
namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class WyszukajFakturaZadanie : UwierzytelnienieZadanie
    {
        public string NumerFaktury { get; set; }
    }
}
