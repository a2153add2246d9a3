/*
 * Request derived from UwierzytelnienieZadanie that adds only a FakturaId to select one record.
 */
namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class DajFakturaSzczegolyRequest : UwierzytelnienieZadanie
    {
        public int FakturaId { get; set; }
    }
}
