/*
 * One cash document inside an AddRaportMessage. It has no ids and no IOptiSyncEnity methods, so it
 * is sent only as part of its report.
 */
using System;

namespace OptiSync.Dto.AddRaport
{
    /// <summary>One cash document of a cash-register report.</summary>
    public class RaportRecord
    {
        public string SymbolRejestru { get; set; }
        public string SymbolOperacji { get; set; }
        public bool NieRozliczaj { get; set; }
        public int PodmiotTyp { get; set; }
        public string PodmiotKod { get; set; }
        public DateTime DataDokumentu { get; set; }
        public DateTime DataZapisu { get; set; }
        public decimal Kwota { get; set; }
        public string Opis { get; set; }
        public string Tresc { get; set; }
    }
}
