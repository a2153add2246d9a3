namespace SelroTro.MotoCls.Printer.Models
{
    /// <summary>One queued shelf label as listed for printing.</summary>
    public class PrintLabelView
    {
        public int ArticleId { get; set; }
        public string PrefixIndex { get; set; }
        public int Quantity { get; set; }
        public string User { get; set; }
    }
}
