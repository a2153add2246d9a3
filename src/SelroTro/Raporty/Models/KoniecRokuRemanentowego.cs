/*
 * One row of a year-end inventory report; WartoscNetto is computed on each read as CenaNetto times
 * StanCalkowity, so 2.50 at 4 units gives 10.00.
 */
namespace SelroTro.Raporty.Models
{
    public class KoniecRokuRemanentowego
    {
        public string Prefix { get; set; }
        public string Index { get; set; }
        public decimal StanCalkowity { get; set; }
        public string Nazwa { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal WartoscNetto => CenaNetto * StanCalkowity;
        public string JednostkaMiary { get; set; }
        public string DostawcaKontrahent { get; set; }
        public string NumerPz { get; set; }
        public string StawkaVAT { get; set; }
    }
}
