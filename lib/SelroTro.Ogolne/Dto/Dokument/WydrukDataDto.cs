namespace SelroTro.Ogolne.Dto.Dokument
{
    /// <summary>Data printed on a WZ label: the contractor's name and address and the route.</summary>
    public class WydrukDataDto
    {
        public string NazwaKontrahenta { get; set; }
        public string SkrotKontrahenta { get; set; }
        public string Ulica_nr { get; set; }
        public string Kod { get; set; }
        public string Miejscowosc { get; set; }
        public string Trasa { get; set; }
    }
}
