namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>Row of przedzial_cenowy; data is the interval as JSON.</summary>
    public class PrzedzialCenowyDTO
    {
        public int przedzial_cenowy_id { get; set; }
        public string data { get; set; }
        public System.DateTime last_modified { get; set; }
    }
}
