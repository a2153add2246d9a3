namespace SelroTro.MotoDB.Serwis
{
    /// <summary>
    /// Bazowy obiekt wymagający uwierzytelnienia
    /// </summary>
    public class UwierzytelnienieZadanie
    {
        /// <summary>
        /// Fiks wystawcy
        /// </summary>
        public string Fiks { get; set; }

        /// <summary>
        /// Numer Cyvedor
        /// </summary>
        public string NrCyvedor { get; set; }
    }
}
