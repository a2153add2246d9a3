namespace SelroTro.MotoCls.Terminal
{
    /// <summary>Header of a goods-issue document waiting to be picked.</summary>
    public class ClDokumentyWzNaglowek
    {
        public int DokmagId { get; set; }
        public string Numer { get; set; }
        public string Skrot { get; set; }
        public string Trasa { get; set; }
    }
}
