/*
 * Plain holder of the head-office address, used as the Adres of the head-office data; it has no
 * logic, defaults or checks.
 */
namespace ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto
{
    public class AdresCentraliDto
    {
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string NrLokalu { get; set; }
        public string Miejscowosc { get; set; }
        public string Gmina { get; set; }
        public string Powiat { get; set; }
        public string Wojewodztwo { get; set; }
        public string Kraj { get; set; }
        public string KodPocztowy { get; set; }
        public string Poczta { get; set; }
    }
}
