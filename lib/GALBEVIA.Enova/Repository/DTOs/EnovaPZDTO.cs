/*
 * A plain data holder with no logic; the contractor and the lines are nested DTOs that stay null
 * until assigned.
 */
using System;

namespace GALBEVIA.Enova.Repository.DTOs
{
    /// <summary>A goods receipt (PZ) handed to the Enova accounting system.</summary>
    public class EnovaPZDTO
    {
        public int DokId { get; set; }
        public string NumerPz { get; set; }
        public string NumerDostawcy { get; set; }
        public string NumerPzD { get; set; }
        /// <summary>
        /// This is nullable, unlike DokId, so the link can stay unset.
        /// </summary>
        public int? PzDDokId { get; set; }
        public int Filia { get; set; }
        /// <summary>
        /// This is not nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        public DateTime DataWystawienia { get; set; }
        public DateTime DataTransakcji { get; set; }
        public EnovaDocumentContractorDTO Kontrahent { get; set; }
        /// <summary>
        /// This is an array that stays null, not empty, until assigned.
        /// </summary>
        public EnovaPositionDTO[] Pozycje { get; set; }
    }
}
