namespace SelroTro.Ogolne.Dto.Slowniki
{
    /// <summary>Currency of a document: its number, rate and rate table (0 = none).</summary>
    public class WalutaDto
    {
        public int NumerWaluty { get; set; }
        public decimal Kurs { get; set; }
        public int TabelaKursowId { get; set; }
    }
}
