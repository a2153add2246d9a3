using System;

namespace SelroTro.MotoCls.Terminal
{
    /// <summary>Header of a delivery document to be put away with a scanner.</summary>
    public class ClDokumentyPzdNaglowek
    {
        public int DokspId { get; set; }
        public string Numer { get; set; }
        public string Skrot { get; set; }
        public bool Komis { get; set; }
        public int KontrId { get; set; }
        public int FiliaId { get; set; }
        public string NrFakturyDostawcy { get; set; }
        public DateTime DataWystawienia { get; set; }
    }
}
