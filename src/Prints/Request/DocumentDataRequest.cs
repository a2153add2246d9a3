namespace SelroTro.MotoDB.Prints.Request
{
    /// <summary>
    /// Docupent dat arequest model.
    /// </summary>
    public class DocumentDataRequest
    {
        /// <summary>
        /// DokMagId.
        /// </summary>
        public int dokspId;
        /// <summary>
        /// Character.
        /// </summary>
        public char rodzaj;
    }
}
