namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>The contractor of a document for Enova; KontrahentRodzaj: 1 domestic, 2 for rodzaj_kraj 'N', 3 for 'U'.</summary>
    public class EnovaDocumentContractorDTO
    {
        public int KontrId { get; set; }
        public string KontrahentFiks { get; set; }
        public string KontrahentSkrot { get; set; }
        public int KontrahentRodzaj { get; set; }
    }
}
