using System;

namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>An HTML print template of a document type (print_templates); Config is a JSON array of fields.</summary>
    public class PrintTemplateDTO
    {
        public long Id { get; set; }
        public char DocumentType { get; set; }
        public DateTime EntryDate { get; set; }
        public string TemplateName { get; set; }
        public string HtmlTemplateContent { get; set; }
        public string Config { get; set; }
    }
}
