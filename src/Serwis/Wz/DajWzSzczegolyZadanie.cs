namespace SelroTro.MotoDB.Serwis.Wz
{
    /// <summary>
    /// Asks for the details of one document.
    /// </summary>
    public class DajWzSzczegolyZadanie : UwierzytelnienieZadanie
    {
        /// <summary>
        /// Id dokumentu "Wydanie Zewnętrzne"
        /// </summary>
        public int WzId { get; set; }
    }
}
