namespace SelroTro.MotoCls.Terminal
{
    /// <summary>A line of another document linked to a ZD line through its regeneration twin (reg_id).</summary>
    public class DocumentZDLinkedRegeneration
    {
        public int PositionID { get; set; }
        public int? DocumentID { get; set; }
        public string DocumentName { get; set; }
        public int? RegenerationPositionID { get; set; }
        public string DocumentStatus { get; set; }
    }
}
