namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>An attribute of a document's articles for Enova.</summary>
    public class EnovaAttributeDTO
    {
        public string Klucz { get; set; }
        public string Wartosc { get; set; }
    }
}
