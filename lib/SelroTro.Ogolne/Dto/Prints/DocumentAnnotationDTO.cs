namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>An annotation printed on a document, with the currency symbol of its dictionary entry.</summary>
    public class DocumentAnnotationDTO
    {
        public string Tekst { get; set; }
        public string Symbol { get; set; }
    }
}
