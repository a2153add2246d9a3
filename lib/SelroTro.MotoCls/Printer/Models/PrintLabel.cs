using System.Collections.Generic;

namespace SelroTro.MotoCls.Printer.Models
{
    /// <summary>A user's request to print shelf labels for some articles.</summary>
    public class PrintLabel
    {
        public int Userid { get; set; }
        public List<PrintedArticle> Articles { get; set; } = new List<PrintedArticle>();

        public class PrintedArticle
        {
            public int ArticleId { get; set; }
            public int Quantity { get; set; }
        }
    }
}
