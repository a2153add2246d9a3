namespace SelroTro.MotoDB.MaterialMovment.Models
{
    /// <summary>Header of a transfer (MM) with its goods-issue document, as read for the receipt.</summary>
    public class Header
    {
        public int dokMM_id { get; set; }
        public string numerMM { get; set; }
        public string uwagi { get; set; }
        public char drukowanie_uwag { get; set; }
        public int nr_waluty { get; set; }
        public int kontr_id { get; set; }
        public int dokWz_id { get; set; }
        public decimal kurs { get; set; }
        public decimal netto { get; set; }
        public decimal vat { get; set; }
    }
}
