using System;

namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    /// <summary>Name and address of a party (buyer or supplier) of a JPK document.</summary>
    public class DanePodmiotuDto
    {
        public string Nazwa { get; set; }
        public string NIP { get; set; }
        public string Ulica { get; set; }
        public string KodPocztowy { get; set; }
        public string Miejscowosc { get; set; }
        public string Panstwo { get; set; }
        public string KontrahentRodzaj { get; set; }
        public int KontrahentId { get; set; }
    }
}
