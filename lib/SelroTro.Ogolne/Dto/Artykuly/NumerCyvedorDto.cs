namespace SelroTro.Ogolne.Dto.Artykuly
{
    /// <summary>Article number: prefix (producer) and index.</summary>
    public class NumerCyvedorDto
    {
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
    }
}
