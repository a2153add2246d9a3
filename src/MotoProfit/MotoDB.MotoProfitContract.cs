/*
 * Plain data holder with settable properties of string, bool and decimal types and no behaviour of
 * its own, so any rules on these values live in the code that fills or reads it.
 */
using System.Runtime.CompilerServices;

namespace SelroTro.MotoDB.MotoProfit
{
    public class MotoProfitContract
    {
        public string SerwisNIP { get; set; }
        public string SerwisNazwa { get; set; }
        public bool MotoInvest { get; set; }
        public string NrUmowy { get; set; }
        public decimal WartoscUmowy { get; set; }
        public decimal Splacono { get; set; }
        public decimal DoSplaty { get; set; }
        public decimal Rata { get; set; }
        public decimal NajblizszaRata { get; set; }
        public string Segment { get; set; }
        public decimal Przelicznik { get; set; }
    }
}
