namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    /// <summary>New retail price of one article, by prefix and index.</summary>
    public class GenerowanieCenyDTO
    {
        public string prefiks { get; set; }
        public string indeks { get; set; }
        public decimal podstawowa_cena_zbytu { get; set; }
    }
}
