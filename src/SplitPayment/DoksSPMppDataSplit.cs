/*
 * Maps the split_payment and mpp text columns to booleans; only the exact value "T" gives true,
 * and anything else gives false.
 */
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.SplitPayment
{
    internal class DoksSPMppDataSplit
    {
        public DoksSPMppDataSplit(PgSqlDataReader dr)
        {
            SplitPayment = dr.GetString("split_payment") == "T" ? true : false;
            Mpp = dr.GetString("mpp") == "T" ? true : false;
        }

        public bool SplitPayment { get; set; }

        public bool Mpp { get; set; }
    }
}
