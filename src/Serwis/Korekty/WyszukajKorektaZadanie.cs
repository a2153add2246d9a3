/*
 * Request derived from UwierzytelnienieZadanie that adds only a NumerKorekty string for lookup.
 */
namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class WyszukajKorektaZadanie : UwierzytelnienieZadanie
    {
        public string NumerKorekty { get; set; }
    }
}
