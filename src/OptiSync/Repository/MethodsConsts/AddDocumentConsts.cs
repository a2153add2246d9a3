/*
 * Holds optional document settings that are read from the JSON Data of a MethodConstValue; the
 * report repository copies some header, position and JPK fields into outgoing messages, where an
 * empty string becomes null and a null number becomes zero.
 */
using System.Web;

namespace SelroTro.MotoDB.OptiSync.Repository.MethodsConsts
{
    public class AddDocumentConsts
    {
        //Nagłowek
        public string MagazynZrodlowy { get; set; }
        public string NumerRejestruBankowego { get; set; }
        public string Seria { get; set; }
        public string Rejestr { get; set; }
        public string NB { get; set; }
        public int? TrybZamkniecia { get; set; }
        public int? DeklaracjaVat7 { get; set; }

        //Pozycja
        public int? RodzajPozycji { get; set; }
        public int? RodzajVatPozycji { get; set; }
        public int? RozliczacPozycji { get; set; }

        //Jpk
        public string DokTypJpk { get; set; }
        public int? Avista { get; set; }
    }
}
