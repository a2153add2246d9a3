/*
 * Sums sales turnover (net, gross, margin, quantity) from PostgreSQL tables and views for reports,
 * grouped by product prefix, contractor, account manager, type or time bucket, and also reads
 * stock value for one day. Each method gets its own connection from GetConnectionPostG and builds
 * SQL by joining optional branch and warehouse filters, which are skipped when the id is 0. Dates
 * and string values are bound as named parameters, and every result row is flattened into a
 * pipe-separated string. A shared char switch picks the summed columns: 'P' sums the _pg columns,
 * 'F' sums total minus _pg, and any other value sums the plain totals, so netto 100 with netto_pg
 * 30 gives 30, 70 and 100. The methods share no state beyond the connection factory, so they can
 * be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{

    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// Returns one "prefiks|netto|brutto|marza|ilosc" string per requested prefix that has
        /// turnover in the range; a prefix with no rows is absent rather than zero. rodzaj_kontr
        /// 'W' applies no rodzaj_kraj filter, and any other char is compared, as a one-letter
        /// string, with kontrahent.rodzaj_kraj. With an opiekun_id the rows come from Obroty
        /// limited to contractors whose nr_obslugi matches. Without one, and with 'W', the
        /// Obroty_Prefiks source is read instead.
        /// </summary>
        public string[] ZwrocObrotySumaPrefiksy(string[] prefiks, DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int? opiekun_id, char rodzaj_obr, char rodzaj_kontr)
        {

            PgSqlConnection cnSuma = GetConnectionPostG();
            List<string> listaSumPrefiks = new List<string>();
            string sqlSuma = "";
            string sqlFilia = "";
            // Ids are ints, so they go in as literals; 0 means no branch restriction, and the same
            // rule holds for the warehouse number below.
            if (filia_id != 0) sqlFilia = " and filia_id = "+filia_id;
            String sqlNr = "";
            if (nr_magazynu != 0) sqlNr = " and nr_magazynu = " + nr_magazynu;
            String sqlsuma = "";
            // Only the select list changes with this choice; the where clause and grouping stay
            // the same for all three kinds.
            if (rodzaj_obr == 'P') sqlsuma = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            else if (rodzaj_obr == 'F') sqlsuma = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            else sqlsuma = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";

            sqlSuma = "select prefiks,";
            // Builds one placeholder per prefix, e.g. three prefixes give ":pref0,:pref1,:pref2";
            // the binding loop below must add exactly these names in the same index order.
            String prefiksy = String.Join(",", prefiks.Select((x, idx) => ":pref" + idx));

            if (rodzaj_kontr == 'W')
            {
                // Both date bounds go through date(), so time of day is ignored and both ends are
                // inclusive.
                if (!opiekun_id.HasValue)
                    sqlSuma += " " + sqlsuma + "  \r\n                            from Obroty_Prefiks \r\n                            where date(data) between date(:data_pocz) and date(:data_kon) \r\n\t\t\t\t\t\t\t\t" + sqlFilia + sqlNr + " and prefiks in (" + prefiksy + ") ";
                else sqlSuma += " " + sqlsuma + "  \r\n\t\t\t\t\t\t  from Obroty \r\n\t\t\t\t\t\t where date(data) between date(:data_pocz) and date(:data_kon) \r\n  \t\t\t\t\t\t" + sqlFilia + sqlNr + "  and prefiks in (" + prefiksy + ") \r\n\t\t\t\t\t\tand kontr_id in (select kontr_id from kontrahent where nr_obslugi = :opid) ";
            }
            else
            {
                if (!opiekun_id.HasValue)
                    sqlSuma += " " + sqlsuma + "  \r\n\t\t\t\t\t\t  from Obroty \r\n\t\t\t\t\t\t where date(data) between date(:data_pocz) and date(:data_kon) \r\n  \t\t\t\t\t\t  " + sqlFilia + sqlNr + "  and prefiks in (" + prefiksy + ") \r\n\t\t\t\t\t\tand kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj_kraj) ";
                else sqlSuma += " " + sqlsuma + "  \r\n\t\t\t\t\t\t  from Obroty \r\n\t\t\t\t\t\t where date(data) between date(:data_pocz) and date(:data_kon) \r\n  \t\t\t\t\t\t" + sqlFilia + sqlNr + "  and prefiks in (" + prefiksy + ") \r\n\t\t\t\t\t\tand kontr_id in (select kontr_id from kontrahent where nr_obslugi = :opid and rodzaj_kraj = :rodzaj_kraj) ";
            }
            // Every branch selects prefiks first, so grouping by it makes column 0 the key that is
            // read back below.
            sqlSuma += " group by prefiks ";
            PgSqlCommand cmd = new PgSqlCommand(sqlSuma, cnSuma);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz);
            cmd.Parameters.AddWithValue("data_kon", dataKon);
            // The opid placeholder appears only in the SQL built for the opiekun branches, so it
            // is bound only in that case.
            if (opiekun_id.HasValue) cmd.Parameters.AddWithValue("opid", opiekun_id);
            for (int idx = 0; idx < prefiks.Length; idx++) cmd.Parameters.AddWithValue("pref" + idx, prefiks[idx]);
            // The rodzaj_kraj placeholder exists only in the non-'W' branches, which is why this
            // condition mirrors the one used to build the SQL.
            if (rodzaj_kontr != 'W') cmd.Parameters.AddWithValue("rodzaj_kraj", rodzaj_kontr.ToString());
            PgSqlDataReader r = cmd.ExecuteReader();

            while (r.Read())
            {
                // Values are joined with current-culture ToString, so the decimal separator
                // depends on the thread culture, and a null sum becomes an empty field.
                listaSumPrefiks.Add(r[0].ToString() + "|" + r[1] + "|" + r[2] + "|" + r[3] + "|" + r[4]);
            }
            r.Close();
            cnSuma.Close();
            return listaSumPrefiks.ToArray();
        }

        /// <summary>
        /// Returns "kontr_id|netto|brutto|marza|ilosc|0|0" per contractor, and the last two fields
        /// are always zero. kontrahent must have at least one element, because its first item is
        /// read even when obsluga_id is given. With obsluga_id the list is not used as a filter;
        /// contractors are picked by nr_obslugi instead.
        /// </summary>
        public string[] ZwrocObrotySumaKontrahent(int[] kontrahent, int? obsluga_id, DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, char typ, bool uwzglednijMarzeZaUslugi)
        {
            PgSqlConnection cnSuma = GetConnectionPostG();
            List<string> listaSumKontrahent = new List<string>();
            String sqlFilia = "";
            if (filia_id != 0) sqlFilia = " and k.filia_id = " + filia_id;
            String sqlNr = "";
            if (nr_magazynu != 0) sqlNr = " and k.nr_magazynu = " + nr_magazynu;

            String sqlsuma = "";
            if (typ == 'P') sqlsuma = "sum(k.netto_pg),sum(k.brutto_pg),sum(k.marza_pg) , sum(k.ilosc_pg)";
            else if (typ == 'F') sqlsuma = "sum(k.netto-k.netto_pg),sum(k.brutto-k.brutto_pg),sum(k.marza-k.marza_pg) , sum(k.ilosc-k.ilosc_pg)";
            else sqlsuma = "sum(k.netto),sum(k.brutto),sum(k.marza) , sum(k.ilosc)";

            String sqlsuma2 = "";
            // A leading 0 puts an extra query for rows with a null kontr_id in front with union;
            // it selects the constant 0 as the id, so that turnover comes back as one row keyed 0.
            if (kontrahent[0] == 0)
            {
                sqlsuma2 = "select 0," + sqlsuma + ", 0 as potencjalTotal, 0 as potencjalMP\r\n                            from Obroty_Kontrahent k \r\n                            where date(data) between date(:data_pocz) and date(:data_kon) \r\n\t\t\t\t\t\t    " + sqlFilia + sqlNr + " \r\n                            and k.kontr_id is null \r\n                            group by k.kontr_id \r\n                        union ";
            }
            // The join with kontrahent keeps only rows whose contractor exists in that table.
            sqlsuma2 += "select k.Kontr_id," + sqlsuma + @", 0 as POTENCJALTOTAL, 0 as potencjalMP
                            from Obroty_Kontrahent k 
                            join kontrahent kon on k.kontr_id = kon.kontr_id 
                            where date(k.data) between date(:data_pocz) and date(:data_kon) 
						    " + sqlFilia + sqlNr;

            if (obsluga_id.HasValue)
            {
                // This opens the exists subquery without closing it; the " )" added after the
                // if/else closes it, the same parenthesis that ends the in list in the other
                // branch.
                sqlsuma2 += " and exists (select 1 from kontrahent where k.kontr_id=kontr_id and nr_obslugi =  " + obsluga_id;
            }
            else
            {
                sqlsuma2 += " and k.kontr_id in ( ";
                // Each id is written with a trailing comma and the last comma is then removed, so
                // {5, 7} gives " 5, 7" before the closing parenthesis.
                foreach (decimal x in kontrahent) sqlsuma2 += " " + x + ",";
                sqlsuma2 = sqlsuma2.Remove(sqlsuma2.Length - 1);
            }
            sqlsuma2 += " ) group by k.Kontr_id";
            PgSqlCommand cmd = new PgSqlCommand(sqlsuma2, cnSuma);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz);
            cmd.Parameters.AddWithValue("data_kon", dataKon);

            PgSqlDataReader r = cmd.ExecuteReader();
            int id = 0;
            decimal netto = 0, brutto = 0, marza = 0, ilosc = 0;
            // Keeps the first-pass sums per contractor so that the service correction below can
            // subtract from them; a second row for the same id replaces the first.
            var wierszeKontr = new Dictionary<int, decimal[]>();

            while (r.Read())
            {

                id = r[0].ToInt();
                netto = r[1].ToDecimal();
                brutto = r[2].ToDecimal();
                marza = r[3].ToDecimal();
                ilosc = r[4].ToDecimal();
                // The two trailing zeros fill the potential fields, which this query sets to the
                // constant 0.
                listaSumKontrahent.Add(String.Format("{0}|{1}|{2}|{3}|{4}|0|0", id, netto, brutto, marza, ilosc));
                wierszeKontr[id] = new[] { netto, brutto, marza, ilosc };
            }
            r.Close();
            // When services must not count, a second query sums obroty_uslugi for the same
            // contractors and period. For each contractor it finds, a further string with reduced
            // values is added. The unreduced string added above stays in the list, so such a
            // contractor appears twice, the adjusted row after the first.
            if (!uwzglednijMarzeZaUslugi)
            {
                // Columns are read by position: the second netto sum fills the margin slot and the
                // count of prefiks rows fills the quantity slot, and those are the values
                // subtracted below.
                String sqlOdsejm = "select k.kontr_id, sum(k.netto), sum(k.brutto), sum(k.netto), count(k.prefiks) from obroty_uslugi k join kontrahent kon on k.kontr_id = kon.kontr_id where date(k.data) between date(:data_pocz) and date(:data_kon) ";

                if (obsluga_id.HasValue)
                {
                    sqlOdsejm += " and exists (select 1 from kontrahent where k.kontr_id=kontr_id and nr_obslugi =  " + obsluga_id;
                }
                else
                {
                    sqlOdsejm += " and k.kontr_id in ( ";
                    foreach (decimal x in kontrahent) sqlOdsejm += " " + x + ",";
                    sqlOdsejm = sqlOdsejm.Remove(sqlOdsejm.Length - 1);
                }
                sqlOdsejm += " ) group by k.Kontr_id";
                PgSqlCommand cmdOdsejm = new PgSqlCommand(sqlOdsejm, cnSuma);
                cmdOdsejm.Parameters.AddWithValue("data_pocz", dataPocz);
                cmdOdsejm.Parameters.AddWithValue("data_kon", dataKon);

                using (PgSqlDataReader rOdsejm = cmdOdsejm.ExecuteReader())
                {
                    while (rOdsejm.Read())
                    {
                        id = rOdsejm[0].ToInt();
                        // The service values are taken off that contractor's own totals.
                        var w = wierszeKontr.TryGetValue(id, out var wk) ? wk : new decimal[4];
                        // Example: a first-pass netto of 500 and a service netto of 120 give 380
                        // in the adjusted row.
                        netto = w[0] - rOdsejm[1].ToDecimal();
                        brutto = w[1] - rOdsejm[2].ToDecimal();
                        marza = w[2] - rOdsejm[3].ToDecimal();
                        ilosc = w[3] - rOdsejm[4].ToDecimal();
                        listaSumKontrahent.Add(String.Format("{0}|{1}|{2}|{3}|{4}|0|0", id, netto, brutto, marza, ilosc));
                    }
                    rOdsejm.Close();
                }
            }

            cnSuma.Close();
            return listaSumKontrahent.ToArray();


        }
        /// <summary>
        /// Uses the same layout as the contractor sums but reads Obroty, and adds neither the two
        /// trailing zero fields nor the service correction. A manager_id other than 0 keeps only
        /// prefixes of articles whose manager_uzyt_id matches. As above, a leading 0 in kontrahent
        /// adds the no-contractor row under id 0, and the using block closes the connection on
        /// return or on an exception.
        /// </summary>
        public string[] ZwrocObrotySumaKontrahentPrefiks(int[] kontrahent, DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, char typ)
        {
            using (PgSqlConnection cnSuma = GetConnectionPostG())
            {
                List<string> listaSumKontrahent = new List<string>();
                string sqlFilia = "";
                if (filia_id != 0) sqlFilia = " and filia_id = "+filia_id;
                String sqlNr = "";
                if (nr_magazynu != 0) sqlNr = " and nr_magazynu = " + nr_magazynu;
                String sqlsuma = "";
                if (typ == 'P') sqlsuma = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
                else if (typ == 'F') sqlsuma = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
                else sqlsuma = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
                String managerSQL = "";
                if (manager_id != 0) managerSQL = " and prefiks in (select distinct prefiks from artykul where manager_uzyt_id = " + manager_id + ") ";
                String sqlSuma2 = "";
                if (kontrahent[0] == 0)
                {
                    // The union joins this single null-contractor row in front of the
                    // per-contractor rows built next.
                    sqlSuma2 = "select 0," + sqlsuma + "\r\n                            from Obroty where date(data) between date(:data_pocz) and date(:data_kon)  " + managerSQL + sqlFilia + sqlNr + " and kontr_id is null\r\n\t\t\t\t\t\tgroup by kontr_id union ";
                }
                sqlSuma2 += " select Kontr_id," + sqlsuma + "\r\n                            from Obroty where \r\n                        date(data) between date(:data_pocz) and date(:data_kon)  " + managerSQL + sqlFilia + sqlNr + " \t\t\t\t\t\t\r\n\t\t\t\t\tand kontr_id in ( ";


                foreach (decimal x in kontrahent) sqlSuma2 += " " + x + ",";
                // Drops the comma after the last id so the in list is well formed.
                sqlSuma2 = sqlSuma2.Remove(sqlSuma2.Length - 1);
                sqlSuma2 += " )";
                sqlSuma2 += " group by Kontr_id";

                PgSqlCommand cmd = new PgSqlCommand(sqlSuma2, cnSuma);
                cmd.Parameters.AddWithValue("data_pocz", dataPocz);
                cmd.Parameters.AddWithValue("data_kon", dataKon);
                PgSqlDataReader r = cmd.ExecuteReader();


                while (r.Read())
                {
                    listaSumKontrahent.Add(r[0].ToString() + "|" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString() + "|" + r[4].ToString());
                }
                r.Close();
                return listaSumKontrahent.ToArray();
            }
        }
        /// <summary>
        /// Returns "nazwa|netto|brutto|marza" per name from web.Obroty_opiekun over a half-open
        /// range: the start day counts but the end day does not. dataKon is cast to DateTime, so
        /// any other type throws InvalidCastException. Both bounds are cut to midnight, which makes
        /// time of day irrelevant.
        /// </summary>
        public string[] ZwrocObrotySumaOpiekun(DateTime dataPocz, object dataKon)
        {
            PgSqlConnection cnSuma = GetConnectionPostG();
            List<string> listaSumOpiekun = new List<string>();

            PgSqlCommand cmd = new PgSqlCommand("select tk.Nazwa,sum(tk.netto),sum (tk.brutto),sum(tk.marza) \r\n                            from web.Obroty_opiekun tk\r\n                            where data >= :data_pocz and data < :data_kon  \r\n                            group by tk.NAZWA", cnSuma);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", ((DateTime)dataKon).Date);
            PgSqlDataReader r = cmd.ExecuteReader();

            while (r.Read())
            {
                listaSumOpiekun.Add(r[0].ToString() + "|" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3]);
            }
            r.Close();
            cnSuma.Close();
            return listaSumOpiekun.ToArray();
        }
        /// <summary>
        /// Returns "typ|netto|brutto|marza|ilosc" per type, with the start day included and the end
        /// day excluded, because date(data) must be below the end date.
        /// </summary>
        public string[] ZwrocObrotySumaTyp(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu)
        {
            PgSqlConnection cnTyp = GetConnectionPostG();
            List<string> listaSumTyp = new List<string>();
            string sqlFilia = "";
            if (filia_id != 0) sqlFilia = " and filia_id = "+filia_id;
            String sqlNr = "";
            if (nr_magazynu != 0) sqlNr = " and nr_magazynu = " + nr_magazynu;
            PgSqlCommand cmd = new PgSqlCommand("select tk.typ,  sum(tk.netto),sum (tk.brutto),sum(tk.marza) ,sum(tk.ilosc)\r\n                            from Obroty_typ tk\r\n                            where date(data) >= :data_pocz and date(data) < :data_kon  \r\n\t\t\t\t\t\t\t" + sqlFilia + sqlNr + "\r\n                             group by tk.typ", cnTyp);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader r = cmd.ExecuteReader();

            while (r.Read())
            {
                listaSumTyp.Add(r[0].ToString() + "|" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString() + "|" + r[4].ToString());
            }
            r.Close();
            cnTyp.Close();
            return listaSumTyp.ToArray();
        }

        /// <summary>
        /// Returns a time series for one typ as "bucket start|netto|brutto|marza". poziom 1, 2 and
        /// 3 bucket by year, month and day, and only those values set a truncation unit.
        /// </summary>
        public string[] ZwrocObrotySumaTyp(string typ, DateTime dataPocz, DateTime dataKon, int poziom, int filia_id, int nr_magazynu)
        {
            PgSqlConnection cnn = GetConnectionPostG();
            List<string> listaObrotyTyp = new List<string>();
            string wstawkaWhere = "";
            string sql = "";
            switch (poziom)
            {
                case 1: wstawkaWhere = "'year',data"; break;
                case 2: wstawkaWhere = "'month',data"; break;
                case 3: wstawkaWhere = "'day',data"; break;
            }
            PgSqlCommand cmd = new PgSqlCommand();
            string sqlFilia = "";
            if (filia_id != 0) sqlFilia = " and filia_id = " + filia_id;
            String sqlNr = "";
            if (nr_magazynu != 0) sqlNr = " and nr_magazynu = " + nr_magazynu;
            // Both bounds are compared with the bucket start, so a bucket counts only if it begins
            // on or after the start. A month-level query starting on the 15th leaves out that
            // month, because its bucket begins on the 1st. The bucket that begins on the end date
            // is excluded.
            sql = "select date_trunc(" + wstawkaWhere + "), sum(netto),sum(brutto),sum(marza) \r\n                            from OBROTY_TYP\r\n                        where TYP = :typ\r\n                    and date_trunc(" + wstawkaWhere + ") >= :data_pocz and date_trunc(" + wstawkaWhere + ") < :data_kon \r\n\t\t\t\t\t" + sqlFilia + " " + sqlNr + "                         \r\n\t\t\t\t\tgroup by date_trunc(" + wstawkaWhere + ")";
            cmd.Parameters.AddWithValue("typ", typ);
            cmd.Connection = cnn;
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader r = cmd.ExecuteReader();

            while (r.Read())
            {
                // GetDateTime followed by ToString formats the bucket start with the current
                // culture's date and time pattern.
                listaObrotyTyp.Add(r.GetDateTime(0).ToString() + "|" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString());
            }
            r.Close();
            cnn.Close();
            return listaObrotyTyp.ToArray();
        }
        /// <summary>
        /// Sums per pair of type and prefix. The key is "typ_prefiks" joined with an underscore,
        /// followed by netto, brutto, marza and ilosc, and only the listed prefixes are read. Dates
        /// run from the start day included to the end day excluded.
        /// </summary>
        public string[] ZwrocObrotySumaTypPrefiks(string[] prefiks, DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu)
        {
            List<string> listaObrotyTypPrefiks = new List<string>();
            PgSqlConnection cn = GetConnectionPostG();
            string sqlFilia = "";
            if (filia_id != 0) sqlFilia = " and filia_id = " + filia_id;
            String sqlNr = "";
            if (nr_magazynu != 0) sqlNr = " and nr_magazynu = " + nr_magazynu;
            string sql = "select tk.typ,tk.prefiks, sum(tk.netto),sum (tk.brutto),sum(tk.marza),sum(tk.ilosc) \r\n                             from obroty_typ tk\r\n                            where date(data) >= :data_pocz and date(data) < :data_kon  \r\n                            " + sqlFilia + sqlNr + "\r\n\t\t\t\t\t\t\tand prefiks  in ( ";
            for (int idx = 0; idx < prefiks.Length; idx++)
            {
                // Placeholders are named as in ZwrocObrotySumaPrefiks and are bound by the loop
                // after the command is built.
                sql = sql + " :pref" + idx + ",";
            }
            // Drops the comma after the last placeholder before the list is closed.
            sql = sql.Remove(sql.Length - 1);
            sql += ") group by tk.typ,tk.prefiks";
            PgSqlCommand cmd = new PgSqlCommand(sql, cn);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            for (int idx = 0; idx < prefiks.Length; idx++) cmd.Parameters.AddWithValue("pref" + idx, prefiks[idx]);
            PgSqlDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                listaObrotyTypPrefiks.Add(r[0].ToString() + "_" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString() + "|" + r[4].ToString() + "|" + r[5].ToString());
            }
            r.Close();
            cn.Close();
            return listaObrotyTypPrefiks.ToArray();
        }
        /// <summary>
        /// Lists the contractors with turnover in the period as "skrot|kontr_id|nazwisko_imie",
        /// sorted by skrot. 'P' keeps only rows with a nonzero netto_pg, 'F' only rows whose netto
        /// differs from netto_pg, and any other value adds no turnover condition. The join to
        /// uzytkownik through nr_obslugi drops contractors without a matching user.
        /// </summary>
        public string[] ZwrocKontrahentowObrotyNO(string grupowanie, DateTime dataPocz, DateTime dataKon, int? opiekun_id, char rodzaj_obr, char rodzaj_kontr)
        {
            List<string> kontrahenci = new List<string>();
            PgSqlConnection cnn = GetConnectionPostG();
            string sqlObrot = "";
            if (rodzaj_obr == 'P') sqlObrot = " and netto_pg <> 0 ";
            if (rodzaj_obr == 'F') sqlObrot = " and netto - netto_pg <> 0 ";
            // not like '-' has no wildcard, so it excludes only a skrot that is exactly "-".
            String sql = "select distinct(KON.KONTR_ID), KON.SKROT,  u.nazwisko_imie\r\n\t\t\t\t\t\tfrom OBROTY_KONTRAHENT ob,KONTRAHENT kon, uzytkownik u\r\n\t\t\t\t\t\t\twhere OB.KONTR_ID = KON.KONTR_ID and u.uzyt_id = kon.nr_obslugi\r\n\t\t\t\t\t\t\t" + sqlObrot + "\r\n\t\t\t\t\t\t\tand date(data) between date(:dataPocz) and date(:dataKon)  and kon.skrot not like '-' ";
            if (opiekun_id.HasValue) sql += " and nr_obslugi = :opid ";
            if (rodzaj_kontr != 'W') sql += " and rodzaj_kraj = :rodzaj_kraj";
            sql += " order by KON.SKROT";
            PgSqlCommand cmd = new PgSqlCommand(sql, cnn);
            cmd.Parameters.AddWithValue("dataPocz", dataPocz);
            cmd.Parameters.AddWithValue("dataKon", dataKon);
            if (opiekun_id.HasValue) cmd.Parameters.AddWithValue("opid", opiekun_id);
            if (rodzaj_kontr != 'W') cmd.Parameters.AddWithValue("rodzaj_kraj", rodzaj_kontr.ToString());
            PgSqlDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                // The column order in the output differs from the select list: the short name
                // comes first, then the id.
                kontrahenci.Add(r[1] + "|" + r[0] + "|" + r[2]);
            }
            r.Close();
            cnn.Close();
            return kontrahenci.ToArray();
        }
        /// <summary>
        /// Returns stock value for one day as [netto, ilosc, netto_dok, ilosc_dok]. Any exception
        /// while reading is caught, and the same four zeros are returned as for a day with no
        /// stock.
        /// </summary>
        public decimal[] ZwrocMagazynNetto(DateTime data, int filia_id, int nr_magazynu)
        {
            decimal[] tmp = new decimal[4];
            using (PgSqlConnection cnn = GetConnectionPostG())
            {
                string sql = "select sum(netto), sum(ilosc), sum(netto_dok), sum(ilosc_dok) from MAGAZYN_WARTOSC mag where date(data) = :data";
                if (filia_id != 0) sql = sql + " and filia_id = " + filia_id;
                if (nr_magazynu != 0) sql = sql + " and nr_magazynu = " + nr_magazynu;

                PgSqlCommand cmd = new PgSqlCommand(sql, cnn);
                cmd.Parameters.AddWithValue("data", data.Date);
                try
                {
                    PgSqlDataReader r = cmd.ExecuteReader();
                    if (r.Read())
                    {
                        decimal netto = 0, ilosc = 0, nettodok = 0, ilosdok = 0;
                        // A sum over no rows still gives one row of nulls; their ToString is
                        // empty, TryParse fails and the value stays 0.
                        decimal.TryParse(r[0].ToString(), out netto);
                        decimal.TryParse(r[1].ToString(), out ilosc);
                        decimal.TryParse(r[2].ToString(), out nettodok);
                        decimal.TryParse(r[3].ToString(), out ilosdok);
                        tmp = new decimal[4] { netto, ilosc, nettodok, ilosdok };
                    }
                    r.Close();
                    return tmp;
                }
                catch
                {
                    return tmp;
                }
            }


        }
        /// <summary>
        /// Returns turnover per prefix and time bucket for a set of contractors as
        /// "prefiks_bucket|netto|brutto|marza|ilosc". When services are excluded, a flag field is
        /// added to that string. poziom 1 to 4 buckets by year, month, day and hour, and any other
        /// value returns an empty array before a query runs.
        /// </summary>
        public string[] ZwrocObrotyKontrahentaPrefiks(DateTime dataPocz, DateTime dataKon, int[] kontr,
            int poziom, char typ, bool uwzglednijMarzeZaUslugi)
        {
            PgSqlConnection cnSprze = GetConnectionPostG();
            List<string> listaObrotowKontrahentow = new List<string>();
            string wstazkaWhere = "";
            switch (poziom)
            {
                case 1:
                    wstazkaWhere = "'year',o.data";
                    break;
                case 2:
                    wstazkaWhere = "'month',o.data";
                    break;
                case 3:
                    wstazkaWhere = "'day',o.data";
                    break;
                case 4:
                    wstazkaWhere = "'hour',o.data";
                    break;
                default:
                    return new string[0];
            }

            String sqlsuma = "";
            if (typ == 'P') sqlsuma = "sum(o.netto_pg),sum(o.brutto_pg),sum(o.marza_pg) , sum(o.ilosc_pg)";
            else if (typ == 'F') sqlsuma = "sum(o.netto-o.netto_pg),sum(o.brutto-o.brutto_pg),sum(o.marza-o.marza_pg) , sum(o.ilosc-o.ilosc_pg)";
            else sqlsuma = "sum(o.netto), sum(o.brutto),sum(o.marza) , sum(o.ilosc)";

            // With services excluded, a left join to articles of rodzaj 'U' marks each row 1 for a
            // service prefix and 0 otherwise. The flag is grouped too, so the caller can tell the
            // rows apart. The end bound uses <=, so the bucket that begins on the end date is
            // included.
            String sql =
                  "select o.prefiks ,date_trunc(" + wstazkaWhere + "), " + sqlsuma + (!uwzglednijMarzeZaUslugi ? ", case when a.prefiks is not null then 1 else 0 end as czyObrotJestUsluga" : "") + @"
							from OBROTY o 
                            " + (!uwzglednijMarzeZaUslugi ? "left join artykul a on a.prefiks = o.prefiks and a.rodzaj = 'U' " : "") + @" 
                            where date_trunc( " + wstazkaWhere + ") >= :data_pocz and date_trunc(" + wstazkaWhere + " ) <= :data_kon  \r\n" +
                            "                            and o.kontr_id in (";
            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = cnSprze;
            // The ids become literals joined by commas; the last comma is cut off and the list
            // closed.
            foreach (decimal x in kontr) sql += " " + x + ",";
            sql = sql.Remove(sql.Length - 1) + " ) ";
            sql += "group by o.prefiks,date_trunc(" + wstazkaWhere + ")" + (!uwzglednijMarzeZaUslugi ? ", czyObrotJestUsluga " : "");
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader r = cmd.ExecuteReader();
            try
            {
                while (r.Read())
                {
                    // FieldCount is 7 only when the flag column was selected (prefix, bucket, four
                    // sums, flag); otherwise it is 6 and nothing is added.
                    listaObrotowKontrahentow.Add(r[0].ToString() + "_" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString() + "|" + r[4].ToString() + "|" + r[5].ToString() + (r.FieldCount == 7 ? String.Format("|{0}", r[6]) : ""));
                }
            }
            finally
            {
                // The finally block closes the reader and the connection even if reading throws.
                r.Close();
                cnSprze.Close();
            }
            return listaObrotowKontrahentow.ToArray();
        }

        /// <summary>
        /// Gives the same per-prefix sums over the whole period without time buckets, and both
        /// dates are inclusive. When services are excluded, a sixth field carries a.prefiks, which
        /// is the prefix for service articles and empty for the rest.
        /// </summary>
        public string[] ZwrocObrotyKontrahentaPrefiksOkres(DateTime dataPocz, DateTime dataKon, int[] kontr,
            char typ, bool uwzglednijMarzeZaUslugi)
        {
            PgSqlConnection cnSprze = GetConnectionPostG();
            List<string> listaObrotowKontrahentow = new List<string>();
            String sqlsuma = "";
            if (typ == 'P') sqlsuma = " sum(o.netto_pg),sum(o.brutto_pg),sum(o.marza_pg) , sum(o.ilosc_pg) ";
            else if (typ == 'F') sqlsuma = " sum(o.netto-o.netto_pg),sum(o.brutto-o.brutto_pg),sum(o.marza-o.marza_pg) , sum(o.ilosc-o.ilosc_pg) ";
            else sqlsuma = " sum(o.netto),sum(o.brutto),sum(o.marza) , sum(o.ilosc) ";

            String sql =
                  "select o.prefiks, " + sqlsuma + (!uwzglednijMarzeZaUslugi ? ", a.prefiks " : "") + @" 
							from OBROTY o 
                            " + (!uwzglednijMarzeZaUslugi ? "left join artykul a on a.prefiks = o.prefiks and a.rodzaj = 'U' " : "") + @"
                            where date(o.data) >= :data_pocz and date(o.data) <= :data_kon  
							and o.kontr_id in (";
            PgSqlCommand cmd = new PgSqlCommand();
            cmd.Connection = cnSprze;
            foreach (decimal x in kontr) sql += " " + x + ",";
            sql = sql.Remove(sql.Length - 1) + " ) ";
            // a.prefiks is added to the grouping because it is selected without an aggregate.
            sql += "group by o.prefiks" + (!uwzglednijMarzeZaUslugi ? ", a.prefiks " : "");
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader r = cmd.ExecuteReader();
            try
            {
                while (r.Read())
                {
                    // FieldCount 6 means a.prefiks was selected, and its value, empty when null,
                    // is added as the last field.
                    listaObrotowKontrahentow.Add(r[0].ToString() + "|" + r[1].ToString() + "|" + r[2].ToString() + "|" + r[3].ToString() + "|" + r[4].ToString() + (r.FieldCount == 6 ? String.Format("|{0}", r[5]) : ""));
                }
            }
            finally
            {
                r.Close();
                cnSprze.Close();
            }
            return listaObrotowKontrahentow.ToArray();
        }
    }
}
