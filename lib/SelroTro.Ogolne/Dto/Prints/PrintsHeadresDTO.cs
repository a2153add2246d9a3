/*
 * Base of PrintsDTO, which only adds DocumentText. It records the user, contractor, template and
 * document of a stored printout.
 */
using System;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>Header of a stored printout (prints), without its text.</summary>
    public class PrintsHeadresDTO
    {
        public int Id { get; set; }
        public int UserID { get; set; }
        public int ContractorID { get; set; }
        public int TemplateID { get; set; }
        public DateTime CreatedDate { get; set; }
        public int DocumentID { get; set; }
        /// <summary>
        /// A single char, matching PrintTemplateDTO.DocumentType.
        /// </summary>
        public char DocumentType { get; set; }
        public string DocumentName { get; set; }
    }
}
