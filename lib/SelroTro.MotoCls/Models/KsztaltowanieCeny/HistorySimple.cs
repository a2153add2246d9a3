namespace SelroTro.MotoCls.Models.KsztaltowanieCeny
{
    /// <summary>One price-shaping batch: change id, time, number of rows and author.</summary>
    public class HistorySimple
    {
        public string change_id { get; set; }
        public System.DateTime date_time { get; set; }
        public long count { get; set; }
        public string nazwisko_imie { get; set; }
        public int user_id { get; set; }
    }
}
