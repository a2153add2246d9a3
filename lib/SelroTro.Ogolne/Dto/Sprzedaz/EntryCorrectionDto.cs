namespace SelroTro.Ogolne.Dto.Sprzedaz
{
    /// <summary>The correction line made for a corrected line, and the one made for its regeneration twin, if any.</summary>
    public class EntryCorrectionDto
    {
        public int EntryId { get; set; }
        public int? RegenerationEntryId { get; set; }
    }
}
