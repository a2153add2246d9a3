/*
 * Plain holder of the head-office name, tax identifiers, office code, email and a separate nested
 * address object.
 */
namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>Head-office data for JPK files.</summary>
    public class DaneCentraliDto
    {
        public string PelnaNazwa { get; set; }
        public string Nip { get; set; }
        public string Regon { get; set; }
        public string KodUrzedu { get; set; }
        public AdresCentraliDto Adres { get; set; }
        public string Email { get; set; }
    }
}
