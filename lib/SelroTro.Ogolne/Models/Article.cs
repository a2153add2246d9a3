/*
 * Plain data holder for one article's stock record. Stan_Calkowity holds the total stock as a
 * string, not as a number.
 */
namespace SelroTro.Ogolne.Models
{
    /// <summary>An article's stock record in one warehouse location.</summary>
    public class Article
    {
        public int ArtID { get; set; }
        public int MagID { get; set; }
        public string Prefiks { get; set; }
        public string Indeks { get; set; }
        public string Stan_Calkowity { get; set; }
        public bool Domyslna { get; set; }
        public bool Komisowa { get; set; }
    }
}
