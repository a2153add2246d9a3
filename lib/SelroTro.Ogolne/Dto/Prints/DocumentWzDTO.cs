/*
 * Gathers a WZ printout as ready text: header strings, the buyer in Receiver and the lines in
 * Positions. Nothing here parses or formats values.
 */
using System.Collections.Generic;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>What an HTML printout of a WZ (warehouse release) shows; values are already formatted.</summary>
    public class DocumentWzDTO
    {
        public string Annotation { get; set; }
        public string AuthorizedPersonSignature { get; set; }
        public string Comment { get; set; }
        public string CreatedDate { get; set; }
        public string IssueDate { get; set; }
        public string MagazineNr { get; set; }
        public string Numer { get; set; }
        public string Route { get; set; }
        public string PrintStatus { get; set; }
        public string Symbol { get; set; }
        public string TotalAmount { get; set; }
        public string TotalAmountInWords { get; set; }
        public string BarCode { get; set; }
        public string NrFiks { get; set; }
        public string PrintWzType { get; set; }
        public string DateGenerated { get; set; }
        /// <summary>
        /// Has no default, so it stays null until set.
        /// </summary>
        public ContrahentDTO Receiver { get; set; }
        /// <summary>
        /// Starts as an empty list, so a printout with no lines iterates nothing instead of hitting
        /// null.
        /// </summary>
        public ICollection<DocumentWzPositionDTO> Positions { get; set; } = new List<DocumentWzPositionDTO>();
    }
}
