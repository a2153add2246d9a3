/*
 * Holds optional report settings: a register symbol for the header, plus a settlement flag,
 * subject type and operation symbol for each position, all left unset when absent.
 */
using System.Web;

namespace SelroTro.MotoDB.OptiSync.Repository.MethodsConsts
{
    public class AddRaportConsts
    {
        //Naglowek
        public string SymbolRejestru { get; set; }

        //Pozycja
        public bool? Pozycja_NieRozliczaj { get; set; }
        public int? Pozycja_PodmiotTyp { get; set; }
        public string Pozycja_SymbolOperacji { get; set; }
    }
}
