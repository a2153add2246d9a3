/*
 * Keeps meal sales in the obiady table, where each row holds a timestamp, a price and a receipt
 * counter. DopiszParagon records a receipt. It reuses an existing row, or creates one through
 * ZapiszFiskalizacje on the same connection. It then adds one to that row's counter and returns
 * the row's id, or -1 on failure.
 */
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB
{
    public class SVObiady : SVDBManager
    {
        /// <summary>
        /// Loads every column and row of obiady into a new DataTable. The connection is disposed
        /// once the adapter has filled it.
        /// </summary>
        public DataTable ZaladujListeObiadow()
        {
            DataTable dt = new DataTable();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = new PgSqlCommand("select * from obiady", conn);
                PgSqlDataAdapter da = new PgSqlDataAdapter(comm);
                DataSet ds = new DataSet();
                da.Fill(ds);
                dt = ds.Tables[0];
            }
            return dt;
        }

        private int ZapiszFiskalizacje(decimal cena, PgSqlConnection conn)
        {
            try
            {
                PgSqlCommand comm = new PgSqlCommand("insert into obiady(data, ilosc, cena) " +
    " values (current_timestamp, :ilosc, :cena) returning ob_id", conn);
                // A new row starts with ilosc at zero because DopiszParagon increments it right
                // after insertion.
                comm.Parameters.Add("ilosc", PgSqlType.Int).Value = 0;
                comm.Parameters.AddWithValue("cena", cena);
                // The id comes from the returning clause. The -1 in the catch tells DopiszParagon
                // the insert failed.
                return comm.ExecuteScalar().ToInt();
            }
            catch(Exception el)
            {
                var _log = new SVLog();
                _log.ZapiszBlad("ZapiszFiskalizacje", "", el);
                return -1;
            }
        }

        public int DopiszParagon(int ob_id, decimal cena)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    // ExecuteScalar yields null when no row has this ob_id.
                    PgSqlCommand commSprawdz = new PgSqlCommand("select 1 from obiady where ob_id=:obId", conn);
                    commSprawdz.Parameters.AddWithValue("obId", ob_id);
                    object o = commSprawdz.ExecuteScalar();
                    if (o == null)
                    {
                        // The passed ob_id is replaced by the new row's id. cena is only used
                        // here, so an existing row keeps its stored price.
                        ob_id = ZapiszFiskalizacje(cena, conn);
                    }

                    if (ob_id == -1) return -1;

                    // Example: if ob_id 5 is absent and the insert returns 12 with ilosc 0, this
                    // update makes ilosc 1 and 12 is returned.
                    PgSqlCommand commDopisz = new PgSqlCommand("update obiady set ilosc=ilosc+1 where ob_id=:obId", conn);
                    commDopisz.Parameters.AddWithValue("obId", ob_id);
                    commDopisz.ExecuteNonQuery();
                    return ob_id;
                }
                catch (Exception el)
                {
                    var _log = new SVLog();
                    _log.ZapiszBlad("Dopisz paragon", "", el);
                    return -1;
                }
            }
        }
    }
}
