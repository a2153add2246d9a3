namespace SelroTro.Ogolne.Consts
{
    /// <summary>One-letter status codes of document lines (pozycja.status).</summary>
    public enum EntryStatus
    {
        /// <summary>Line of a correction document.</summary>
        ZATWIERDZENIE_ILOSCI = 'K',
        /// <summary>Deleted (cancelled) line.</summary>
        ANULOWANA = 'S',
        STORNO = 'S',
        /// <summary>Line of a correction (its status after correcting).</summary>
        Corrected = 'K',
        /// <summary>Ordinary (original) line.</summary>
        Original = 'O',
    }
}
