namespace SelroTro.Ogolne.Dto.Slowniki
{
    /// <summary>A branch and its main warehouse.</summary>
    public class FiliaDto
    {
        public int FiliaId { get; set; }
        public int MagazynGlownyNr { get; set; }
        public bool IsCentrala { get; set; }
    }
}
