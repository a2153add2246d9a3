/*
 * Adds database lookups to the shared purchase-history and complaint-number classes. One finds the
 * date of a customer's latest qualifying purchase. The other checks whether a complaint card
 * number is already used. Failures are written to the error log and replaced by a fixed result:
 * null or true.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Profil_WM;
using System;
using System.Linq;

namespace SelroTro.MotoDB
{
    public class SVMotoHistoriaZakupuIlosciCen : SV_IlosciCen.SVHistoriaZakupuIlosciCen
    {
        public DateTime? ZwrocDateZakupu(int kmId)
        {
            try
            {
                // Takes the newest doc_datawyst, cut to a date, among group 3 documents for this
                // kh_id that contain a position whose tw_zklast row has za_pm = 2. The filter on t
                // also drops positions with no tw_zklast row, despite the left join.
                string sql = @"select doc_datawyst::date dataTowZak from dok inner join doc_pozycje dp on dok.doc_id = dp.doc_id
                     left join tw_zklast t on dp.tw_id = t.tw_id where dok.doc_grupa = 3 and t.za_pm = 2
                    and dok.kh_id = :kmId order by dok.doc_datawyst desc limit 1";
                DynamicParameters dp = new DynamicParameters();
                dp.Add("kmId", kmId);
                // QueryFirstOrDefault gives null when no document matches.
                return pg.QueryFirstOrDefault<DateTime?>(sql, dp);
            }
            catch (Exception e)
            {
                SVLog _log = new SVLog();
                _log.ZapiszBlad("ZwrocDateZakupu " + kmId.ToString(), "", e);
                return null;
            }
        }
    }

    public class SVMotoHistoriaZakupuIlosciCenDataGrid : SV_IlosciCen.SVHistoriaZakupuIlosciCenDataGrid
    {
        public string NumerTowaru { get; set; }
    }

    public class SVMotoKonfigNumerowReklamacji : SV_IlosciCen.SVKonfigNumerowReklamacji
    {
        public bool SprawdzCzyJuzIstnieje(string numerKarty)
        {
            try
            {
                PgSqlCommand comm = new PgSqlCommand("select 1 from sv_kr_karty where numer_reklamacji_karty=:paramNumer", pg);
                comm.Parameters.AddWithValue("paramNumer", numerKarty);
                // ExecuteScalar returns null when no card has this number, so any returned row
                // means the number is taken.
                return comm.ExecuteScalar() != null;
            }
            catch (Exception e)
            {
                SVLog _log = new SVLog();
                _log.ZapiszBlad("SprawdzCzyJuzIstnieje", "", e);
                // On error the number is reported as existing, so a caller checking uniqueness
                // will not accept it.
                return true;

            }
        }
    }

    public class SVMotoKonfigNumerowReklamacjiDataGrid : SV_IlosciCen.SVKonfigNumerowReklamacjiDataGrid
    {
        /// <summary>
        /// Hides the base method with new and delegates to a fresh SVMotoKonfigNumerowReklamacji. A
        /// call through a variable of the base type still runs the base version.
        /// </summary>
        public new bool SprawdzCzyJuzIstnieje(string numerKarty)
        {
            SVMotoKonfigNumerowReklamacji svmnr = new SVMotoKonfigNumerowReklamacji();
            return svmnr.SprawdzCzyJuzIstnieje(numerKarty);
        }
    }


}
