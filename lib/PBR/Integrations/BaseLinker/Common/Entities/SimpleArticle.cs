namespace PBR.Integrations.BaseLinker.Common.Entities
{
    /// <summary>Article as handed to the BaseLinker integration.</summary>
    public class SimpleArticle
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string PrefixIndex { get; set; }
        public decimal PercentVatRate { get; set; }
    }
}
