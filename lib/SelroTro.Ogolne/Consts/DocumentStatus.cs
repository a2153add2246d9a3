namespace SelroTro.Ogolne.Consts
{
    /// <summary>One-letter status codes of documents and lines (dokument_sp/dokument_mag.status, pozycja.status).</summary>
    public enum DocumentStatus
    {
        ZATWIERDZONY = 'O',
        ODRZUCONY = 'S',
        WYKONANE = 'W',
        ZAFAKTUROWANE = 'Z',
        /// <summary>Draft sales document (prepared, not issued yet).</summary>
        ROBOCZY = 'Z',
        POTWIERDZONY = 'W',
        STORNO = 'S',
        Confirmed = 'W',
        Priced = 'Z',
        Cancelled = 'S',
    }
}
