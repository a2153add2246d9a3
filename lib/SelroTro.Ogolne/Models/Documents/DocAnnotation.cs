/*
 * Data holder for a document note. Every char flag defaults to 'N' except Aktywna, which defaults
 * to 'T', so a new note starts active with every other flag off.
 */
namespace SelroTro.Ogolne.Models.Documents
{
    /// <summary>A document note of the s_adnotacja dictionary; the flags hold 'T' or 'N'.</summary>
    public class DocAnnotation
    {
        public int Adn_id { get; set; }
        public string Nazwa { get; set; }
        public string Tekst { get; set; }
        public char Aktywna { get; set; } = 'T';
        public int NrWaluty { get; set; }
        public char NaFV { get; set; } = 'N';
        public char NaWZ { get; set; } = 'N';
        public char NaFAEx { get; set; } = 'N';
        public char NaFP { get; set; } = 'N';
        public char Skonterm { get; set; } = 'N';
        public char Przedprocesowe { get; set; } = 'N';
        public char Przypomnienie { get; set; } = 'N';
        public char Taxfreestopka { get; set; } = 'N';
        public int Kontr_id { get; set; }
        /// <summary>
        /// Unlike the char flags, this is a plain bool and defaults to false.
        /// </summary>
        public bool Sprawdz_nazwe { get; set; }
        public decimal SplitPaymentValue { get; set; }
    }
}
