/*
 * Request derived from UwierzytelnienieZadanie that adds only a KorektaId to select one record.
 */
namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class DajKorektaSzczegolyRequest : UwierzytelnienieZadanie
    {
        public int KorektaId { get; set; }
    }
}
