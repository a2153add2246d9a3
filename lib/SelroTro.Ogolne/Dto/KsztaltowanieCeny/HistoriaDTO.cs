/*
 * Property names copy the table's lower-case column names; change_id is a string, and the user
 * appears both as an id and as a name.
 */
namespace SelroTro.Ogolne.Dto.KsztaltowanieCeny
{
    /// <summary>Row of ksztaltowanie_ceny_historia.</summary>
    public class HistoriaDTO
    {
        public int id { get; set; }
        public string change_id { get; set; }
        public System.DateTime date_time { get; set; }
        public string index { get; set; }
        public string prefix { get; set; }
        public string name { get; set; }
        /// <summary>
        /// old_value and new_value hold the value before and after the recorded change.
        /// </summary>
        public decimal old_value { get; set; }
        public decimal new_value { get; set; }
        public int user_id { get; set; }
        public string user_name { get; set; }
        public int article_id { get; set; }
    }
}
