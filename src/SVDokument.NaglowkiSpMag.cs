/*
 * Reads sales-document and warehouse-document data from PostgreSQL through Devart connections
 * obtained from the base class, and returns id arrays, single values or DataSets of header rows.
 * Query text is built by concatenating conditions chosen from caller flags and a document-kind
 * code held in rodzaj. SkorygujZapytanie rewrites shared query templates, swapping table and key
 * names and filling angle-bracket placeholders, so one text can target dokument_sp, dokument_mag
 * or korekta_zbiorcza. The list loaders find an anchor document and hand their open connection to
 * ZaladujDokumentySpMag. The header loaders fill a three-table DataSet in which each table's
 * position carries meaning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using SelroTro.Ogolne;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        #region Methods

        /// <summary>
        /// Returns the poz_id of every pozycja row whose doksp_id equals id, or an empty array when
        /// none match; the connection comes from a new SVDBManager instead of this instance.
        /// </summary>
        public int[] ZwrocPozycjeDokumentuSprzedazy(int id)
        {
            // Dapper binds :id from the id property of the anonymous object passed to Query.
            string selectSql = "SELECT poz_id FROM pozycja WHERE doksp_id = :id ";

            using (PgSqlConnection conn = new SVDBManager().GetConnectionPostG())
            {
                return conn.Query<int>(selectSql,
                    new { id = id }).ToArray();
            }
        }

        /// <summary>
        /// Returns the ids of kind 'D' dokument_sp rows for one branch and contractor that still
        /// have sprawdzona_mag = 'N', in ascending id order. On any exception it logs through SVLog
        /// and returns null instead of an empty array, so callers must check for null.
        /// </summary>
        public int[] GetUncheckedPzDDocumentsPerUser(int contractorId, int branchId, bool showOnlyComissionDelivery, bool showOnlyNormalDelivery)
        {           
            var selectSql = "SELECT d.doksp_id  \r\n"
                                + "                                FROM dokument_sp d \r\n"
                                + "                                WHERE rodzaj in ('D') and d.filia_id=:filia_id and d.kontr_id = :kontr_id \r\n"
                                + "                                and d.sprawdzona_mag = 'N'";

            // If both flags are true, only the commission filter is applied. If both are false,
            // nr_dok_powiazanego is not filtered at all.
            if (showOnlyComissionDelivery)
            {
                selectSql += " and d.nr_dok_powiazanego like '%PzW%' ";
            }
            else if (showOnlyNormalDelivery)
            {
                // The pattern has a space after Pz. Null and empty link numbers also count as
                // normal deliveries.
                selectSql += " and (d.nr_dok_powiazanego like '%Pz %' or  d.nr_dok_powiazanego is null or d.nr_dok_powiazanego = '') ";
            }

            selectSql += " ORDER BY d.doksp_id";
            var list = new List<int>();
            using (var conn = GetConnectionPostG())
            {
               
                try
                {
                    using (PgSqlCommand cmdSel = new PgSqlCommand(selectSql, conn))
                    {
                        cmdSel.Parameters.Add("kontr_id", contractorId);
                        cmdSel.Parameters.Add("filia_id", branchId);

                        using (PgSqlDataReader drDokSp = cmdSel.ExecuteReader())
                        {
                            while (drDokSp.Read())
                            {
                                list.Add(drDokSp["doksp_id"].ToInt());
                            }
                        }
                    }
                    return list.ToArray();
                } catch (Exception ex) {
                    var logi = new SVLog();
                    // The log entry records the contractor and branch ids along with the
                    // exception; the text "GetPzDDocuments" is used as the entry's label.
                    logi.ZapiszBlad("GetPzDDocuments", string.Format("kontr_id={0}, filia_id={1}",contractorId, branchId), ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Rewrites a query template for a document kind. A rodzaj containing '@' switches to
        /// korekta_zbiorcza. A kind for which SprawdzMagSp is true switches to dokument_mag. Any
        /// other kind keeps dokument_sp and maps placeholders to its own columns or to constants.
        /// Placeholders that a branch does not list stay in the text unchanged. termin_platnosci is
        /// decided afterwards and separately from these branches.
        /// </summary>
        internal static string SkorygujZapytanie(string rodzaj, string query)
        {
            if (rodzaj.IndexOf("@") != -1)
            {
                // Replace is a plain substring replacement, so any occurrence of these names is
                // rewritten, including aliases. Example: "select doksp_id from dokument_sp d"
                // becomes "select zbiorcza_id from korekta_zbiorcza d".
                query = query.Replace("dokument_sp", "korekta_zbiorcza").Replace("doksp_id", "zbiorcza_id");
                query = query.Replace("<dok_sprzedazy>", "'' as dok_sprzedazy");
                query = query.Replace("<docelowo>", "'' as docelowo");
                query = query.Replace("<znacznik>", "0 as znacznik");
                query = query.Replace("<id_powiazanego>", "0 as id_powiazanego");
                query = query.Replace("<nr_sposobu_platnosci>", "0 as nr_sposobu_platnosci");
                query = query.Replace("<zafiskalizowany>", "'N' as zafiskalizowany");
                // The bare column reference d.zafiskalizowany is also turned into a constant, so
                // templates written with either form receive 'N'.
                query = query.Replace("d.zafiskalizowany", "'N' as zafiskalizowany");
            }
            else if (SVDBManager.SprawdzMagSp(rodzaj))
            {
                // Columns that dokument_mag lacks are replaced by typed constants with the same
                // alias, so readers of the result see the same column names as for sales
                // documents.
                query = query.Replace("dokument_sp", "dokument_mag").Replace("doksp_id", "dokmag_id");
                query = query.Replace("<dok_sprzedazy>", "dok_sprzedazy");
                query = query.Replace("<docelowo>", "docelowo");
                query = query.Replace("<znacznik>", "znacznik_mag as znacznik");
                query = query.Replace("<id_powiazanego>", "0 as id_powiazanego");
                query = query.Replace("<nr_sposobu_platnosci>", "0 as nr_sposobu_platnosci");
                query = query.Replace("<d.nr_sposobu_platnosci>", "0 as nr_sposobu_platnosci");
                query = query.Replace("<zafiskalizowany>", "'N' as zafiskalizowany");
                query = query.Replace("<trasa>", "d.trasa_odbior");
                query = query.Replace("<dok_sprzedazy_fgn>", "dok_sprzedazy_fgn");
                query = query.Replace("<kontr_id_odbiorca>", "0 as kontr_id_odbiorca");
                query = query.Replace("<nr_magazynu>", "nr_magazynu");
                query = query.Replace("<kwota_pozostala>", "kwota_pozostala");
                query = query.Replace("<sprawdzona_mag>", "'N' as sprawdzona_mag");
                query = query.Replace("<sprawdzona_pm>", "'N' as sprawdzona_pm");
                query = query.Replace("<status_mag_wydanie>", "mw.status as status_mag_wydanie");
                query = query.Replace("d.zafiskalizowany", "'N' as zafiskalizowany");
                // The replacement carries its own leading comma, so a template places
                // <external_id> directly after the previous column with no comma. The other
                // dokument_sp-style branch removes it entirely.
                query = query.Replace("<external_id>", ",external_Id AS EXternalId");
            }
            else
            {
                query = query.Replace("<docelowo>", "'a' as docelowo");
                query = query.Replace("<dok_sprzedazy>", "'a' as dok_sprzedazy");
                query = query.Replace("<znacznik>", "znacznik");
                query = query.Replace("<id_powiazanego>", "id_powiazanego");
                query = query.Replace("<nr_sposobu_platnosci>", "nr_sposobu_platnosci");
                query = query.Replace("<zafiskalizowany>", "zafiskalizowany");
                query = query.Replace("<d.nr_sposobu_platnosci>", "d.nr_sposobu_platnosci");
                query = query.Replace("<trasa>", "'' as trasa");
                query = query.Replace("<dok_sprzedazy_fgn>", "'' as dok_sprzedazy_fgn");
                query = query.Replace("<kontr_id_odbiorca>", "0 as kontr_id_odbiorca");
                query = query.Replace("<nr_magazynu>", "0 as nr_magazynu");
                query = query.Replace("<kwota_pozostala>", "0 as kwota_pozostala");
                query = query.Replace("<sprawdzona_mag>", "sprawdzona_mag");
                query = query.Replace("<sprawdzona_pm>", "sprawdzona_pm");
                query = query.Replace("<status_mag_wydanie>", "-1 as status_mag_wydanie");
                query = query.Replace("<external_id>", "");
            }

            // This check looks for 'D' or 'Z' anywhere in rodzaj, so quoted forms such as "'D'"
            // also match. Other kinds get a fixed 1900-01-01 date, so the termin_platnosci column
            // still exists in the result.
            if (rodzaj.IndexOfAny(new char[] { 'D', 'Z' }) != -1)
            {
                query = query.Replace("<termin_platnosci>", "termin_platnosci");
            }
            else
            {
                query = query.Replace("<termin_platnosci>", "to_date('1900-01-01','yyyy-mm-dd') as termin_platnosci");
            }

            return query;
        }

        /// <summary>
        /// Finds the highest-id document whose numer starts with filtr and matches the other
        /// filters. It then returns the list that ZaladujDokumentySpMag builds around that
        /// document, or an empty array when nothing matches.
        /// </summary>
        public string[] ZaladujDokumentSpMagKlawisz(string filtr, int kontr_id, string rodzaj, string podtyp,
            int rozmiar, string status, string docelowo, int filia_id, DateTime data_od, DateTime data_do, string filtr_uwagi, int uzytkownik_id, bool ukryjSystemowe)           
        {
            string num = " doksp_id ";
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // wyszukaj numer
                string query = "";
                // {0} stays in the text until String.Format replaces it with ":filtr" after
                // SkorygujZapytanie. The prefix pattern is therefore bound as a parameter at the
                // end.
                query = "select " + num + " as dok_id, numer, kontr_id" +
                        " from dokument_sp d where numer like {0} and d.filia_id=" + filia_id;
                string rodz = rodzaj;
                // Only the exact value "@" takes this path. The query is rewritten against
                // korekta_zbiorcza and rodz is cleared, so no d.rodzaj condition is appended.
                if (rodzaj == "@")
                {
                    query = "select zbiorcza_id as dok_id, numer, kontr_id" +
                        " from korekta_zbiorcza d where numer like {0} and d.filia_id=" + filia_id;
                    rodz = "";
                    num = " zbiorcza_id ";
                }
                // The date range applies only when both bounds are set; a MinValue in either bound
                // turns the range off.
                if (data_od != DateTime.MinValue && data_do != DateTime.MinValue)
                    query += " and date(d.data_wystawienia) between :dataod and :datado ";

                // Kinds containing 'G' must have the form "<kind>|<integer flags>". Without a '|'
                // part, dane[1] does not exist and indexing throws. Bit 1 adds zafiskalizowany =
                // 'N'. Bit 2 excludes rows whose znacznik has bit 2 set. Example: "'G'|3" adds
                // both conditions.
                if (rodzaj.IndexOf('G') != -1)
                {

                    string[] dane = rodzaj.Split(new char[] { '|' });
                    rodz = "'G'";
                    int flagi = int.Parse(dane[1]);
                    // zafiskalizowanie
                    if ((flagi & 1) == 1)
                        query += " and zafiskalizowany='N' ";
                    if ((flagi & 2) == 2)
                        query += " and ((d.znacznik & 2)=0) ";
                }

                // These exact composite codes are reduced to a single quoted kind for the IN
                // clause. Of the 'W' forms, only "'W'|1" adds the znacznik_mag bit-2 exclusion.
                if (rodzaj == "'W'|1") // pzm
                {
                    rodz = "'W'";
                    query += " and ((d.znacznik_mag & " + 2 + ")=0) ";
                }

                if (rodzaj == "'W'|2") // zam
                {
                    rodz = "'W'";
                }

                if (rodzaj == "'W'|3") // rz
                {
                    rodz = "'W'";
                }
                // "'D'|'S'" restricts to sprawdzona_mag = 'M', while "'D'|1" restricts to
                // sprawdzona_pm = 'S'.
                if (rodzaj == "'D'|'S'") // dowody magazynowe dla PzM
                {
                    rodz = "'D'";
                    query += " and d.sprawdzona_mag='M' ";
                }

                if (rodzaj == "'D'|1") // dowody dostawy pzd
                {
                    rodz = "'D'";
                    query += " and d.sprawdzona_pm='S' ";
                }

                if (kontr_id != 0)
                    query += " and d.kontr_id=:kontr_id ";
                // status, rodz and docelowo are placed verbatim inside IN (...). Callers must pass
                // already-quoted, comma-separated SQL literals such as "'A','B'".
                if (status != "")
                    query += " and d.status in (" + status + ") ";
                if (rodz != "")
                    query += " and d.rodzaj in (" + rodz + ") ";
                if (docelowo != "")
                    query += " and d.docelowo in (" + docelowo + ") ";
                if (filtr_uwagi != "")
                    query += " and lower(d.uwagi) like :filtr_uwagi ";
                // Sorting by id descending makes the single Read below pick the highest matching
                // id.
                query += " order by  " + num + " desc ";
                // The normalized rodz is passed here, not the raw rodzaj. For example, "'W'|1"
                // arrives as "'W'".
                query = SkorygujZapytanie(rodz, query);
                query = String.Format(query, ":filtr");
                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                // The trailing '%' gives a prefix match. For example, "FV/1" matches "FV/1" and
                // "FV/12".
                cmd.Parameters.AddWithValue("filtr", filtr + "%");
                if (filtr_uwagi != "")
                    cmd.Parameters.AddWithValue("filtr_uwagi", "%" + filtr_uwagi.ToLower() + "%");
                if (kontr_id != 0)
                    cmd.Parameters.AddWithValue("kontr_id", kontr_id);
                if(data_od != DateTime.MinValue && data_do != DateTime.MinValue)
                {
                    cmd.Parameters.AddWithValue("dataod", data_od);
                    cmd.Parameters.AddWithValue("datado", data_do);
                }
                PgSqlDataReader rec = cmd.ExecuteReader();
                int dok_id = 0;
                string numer = "";
                int kontrId = 0;

                

                // Only the first row is read. The id columns come back as decimals and are cast to
                // int, and a null kontr_id leaves kontrId at 0.
                if (rec.Read())
                {
                    dok_id = (int)rec.GetDecimal(0);
                    numer = rec.GetString(1);
                    if (!rec.IsDBNull(2))
                        kontrId = (int)rec.GetDecimal(2);
                }
                // The reader is closed before the same connection is passed to
                // ZaladujDokumentySpMag.
                rec.Close();
                // nie znaleziono pasujacego numeru
                if (numer == "" || numer.IndexOf(filtr) == -1)
                {
                    // An empty numer means no row was found. The result is an empty array, not
                    // null.
                    return new string[] { };
                }
                //  znaleziono element
                return ZaladujDokumentySpMag(kontr_id, rodzaj, podtyp, dok_id, false, rozmiar, status, "=", docelowo, false, filia_id, data_od, data_do, 0, filtr_uwagi, uzytkownik_id, ukryjSystemowe, conn);
            }
        }

        /// <summary>
        /// Builds a list around dok_id from two ZaladujDokumentySpMag calls. They differ in the
        /// direction flag (true, then false) and the operator argument ("=", then ""). Each "up"
        /// item is inserted at index 0, which reverses that part. Example: up [a,b] and down [c,d]
        /// give [b,a,c,d].
        /// </summary>
        public string[] ZaladujDokumentSpMag_Id(int dok_id, int kontr_id, string rodzaj, string podtyp,
            int rozmiar, string status, string docelowo, int filia_id, DateTime data_od, DateTime data_do, int sort_kontr, string filtr_uwagi, int uzytkownik_id, bool ukryjSystemowe)          
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                var id_up = ZaladujDokumentySpMag(kontr_id, rodzaj, podtyp, dok_id, true, rozmiar, status, "=", docelowo, false, filia_id, data_od, data_do, sort_kontr, filtr_uwagi, uzytkownik_id, ukryjSystemowe, conn);
                var id_down = ZaladujDokumentySpMag(kontr_id, rodzaj, podtyp, dok_id, false, rozmiar, status, "", docelowo, false, filia_id, data_od, data_do, sort_kontr, filtr_uwagi, uzytkownik_id, ukryjSystemowe, conn);
                var rs = new List<string>();
                foreach(var i in id_up)
                    rs.Insert(0, i);
                foreach(var i in id_down)
                    rs.Add(i);
                return rs.ToArray();
            }
        }

        /// <summary>
        /// Returns data_transakcji for one document. Convert.ToDateTime turns a null result, which
        /// happens when there is no row, into DateTime.MinValue, while a database NULL value makes
        /// it throw.
        /// </summary>
        public DateTime ZaladujDateTransakcjiDokumentuSp(int dok_id)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                string query = String.Format("SELECT data_transakcji FROM mbiz.dokument_sp WHERE doksp_id = {0}", dok_id);
                PgSqlCommand cmd = new PgSqlCommand(query, conn);

                return Convert.ToDateTime(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Returns a two-element array {doksp_id, nr_sposobu_platnosci} taken from the first row
        /// whose numer equals the name exactly, or {0, 0} when no row matches.
        /// </summary>
        public int[] PobierzIdDokumentuSprzedazyOrazNrSposobuPlatnosciPoNazwie(string nazwa_dokumentu)
        {
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                string query = "SELECT doksp_id, nr_sposobu_platnosci FROM mbiz.dokument_sp WHERE numer = :numer";
                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                // A null name is bound as an empty string.
                cmd.Parameters.AddWithValue("numer", (object)nazwa_dokumentu ?? "");
                PgSqlDataReader rec = cmd.ExecuteReader();

                int dok_id = 0, nr_sposobu_platnosci = 0;

                if(rec.Read())
                {
                    dok_id = (int)rec.GetDecimal(0);
                    nr_sposobu_platnosci = (int)rec.GetDecimal(1);
                }
                rec.Close();

                return new int[] { dok_id, nr_sposobu_platnosci };
            }
        }

        /// <summary>
        /// Fills the three tables according to the document kind. Table 0 gets dokument_sp header
        /// rows, table 1 gets linked warehouse rows, and table 2 gets an extra linked set for some
        /// kinds. dok_id must exist: most branches read the id back from Rows[0], which throws when
        /// the header query returns no row.
        /// </summary>
        public DataSet ZaladujNaglowekDokumentuSpMag_Id(int dok_id, string rodzaj, out string numer_korygowanej)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet dataSet = new DataSet();

                // The order of these Add calls fixes the indexes 0, 1 and 2 used by every branch
                // below.
                dataSet.Tables.Add("tabDokSp");
                dataSet.Tables.Add("tabDokMag");
                dataSet.Tables.Add("tabDokMagPzM");

                // numer_korygowanej stays empty unless the K/T lookup below finds a row.
                numer_korygowanej = "";
                // naglowek dokumentu
                if (rodzaj.IndexOf("|A") == -1
                    && !rodzaj.StartsWith("D") && rodzaj != "Z" && rodzaj != "?")
                {
                    // This branch handles kinds without "|A" that do not start with D and are not
                    // "Z" or "?". For a sales kind, the header comes from dokument_sp and the
                    // first warehouse document linked through pozycja goes to table 1. For a
                    // warehouse kind, the two lookups are reversed.
                    if (!SVDBManager.SprawdzMagSp(rodzaj))
                    {
                        string query2 = @"select * from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli
									where 
										doksp_id=" + dok_id;

                        string query1 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did limit 1";

                        PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(query2, conn);
                        dNaglowekDoc.Fill(dataSet.Tables[0]);

                        PgSqlCommand cm = new PgSqlCommand(query1, conn);
                        // The parameter is read from the filled header row rather than from
                        // dok_id, so an unknown id fails here.
                        cm.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));
                        PgSqlDataAdapter dNaglowekDocMag = new PgSqlDataAdapter(cm);
                        dNaglowekDocMag.Fill(dataSet.Tables[1]);
                    }
                    else
                    {
                        string query2 = @"select * from dokument_mag d where dokmag_id=" + dok_id;

                        string query1 = @"select * from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli,
												pozycja p
									where 
										p.doksp_id=d.doksp_id and p.dokmag_id=:did limit 1";

                        PgSqlDataAdapter dNaglowekDocMag = new PgSqlDataAdapter(query2, conn);
                        dNaglowekDocMag.Fill(dataSet.Tables[1]);

                        PgSqlCommand cm = new PgSqlCommand(query1, conn);
                        cm.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[1].Rows[0]["dokmag_id"].ToString()));
                        PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(cm);
                        dNaglowekDoc.Fill(dataSet.Tables[0]);
                    }
                    // Szukanie wykorzystania zasobu zbiorczego przy RwK i RwT
                    if (rodzaj.IndexOfAny(new char[] { 'K', 'T' }) != -1)
                    {
                        // For kinds containing K or T, this returns the numer of the document
                        // pointed to by the header's id_powiazanego through the out parameter.
                        PgSqlCommand cm = new PgSqlCommand(@"select numer from dokument_sp where doksp_id=:dspid", conn);
                        cm.Parameters.AddWithValue("dspid", dataSet.Tables["tabDokSp"].Rows[0]["id_powiazanego"]);
                        PgSqlDataReader data = cm.ExecuteReader();
                        if (data.HasRows)
                        {
                            data.Read();
                            numer_korygowanej = data.GetValue(0).ToString();
                        }
                    }
                }
                else if (rodzaj.StartsWith("D"))
                {
                    // The D header adds a constant clo column. Table 1 gets the warehouse
                    // documents of the listed kinds that share positions with the header, newest
                    // first.
                    string query2 = @"select d.*, tk.*,  0 as clo 
								from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli
																								
									where 
										d.doksp_id=" + dok_id;

                    string query1 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj in ('P','B','4', '(','A') order by d.data_wystawienia desc";

                    string[] dane = rodzaj.Split(new char[] { '|' });

                    // The suffix "|*" switches table 1 to kind 'A' warehouse documents linked to
                    // the document named by the header's id_powiazanego.
                    if (dane.Length > 1 && dane[1] == "*")
                    {
                        query1 = @"select * from mbiz.dokument_mag d, mbiz.pozycja p where d.dokmag_id = p.dokmag_id and p.doksp_id = 
									(select id_powiazanego from mbiz.dokument_sp where doksp_id = :did)
									and rodzaj in ('A') order by d.data_wystawienia desc";
                    }

                    // Follows pozycja_zrodlo from this document's positions to positions in kind
                    // 'C' warehouse documents, filling table 2 with those positions and their
                    // headers.
                    string query3 = @"select pzm.*,dm.* from pozycja poz ,POZYCJA_ZRODLO pz,pozycja pzm, DOKUMENT_MAG dm 
							where PZ.POZ_ID = pzm.poz_id 
							and PZM.DOKMAG_ID = dm.dokmag_id 
							and POZ.POZ_ID = PZ.PZ_ID 
							and dm.rodzaj = 'C'
							and  poz.doksp_id = :did";

                    PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(query2, conn);
                    dNaglowekDoc.Fill(dataSet.Tables[0]);

                    PgSqlCommand cm = new PgSqlCommand(query1, conn);
                    cm.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));

                    PgSqlDataAdapter dNaglowekDocMag = new PgSqlDataAdapter(cm);
                    dNaglowekDocMag.Fill(dataSet.Tables[1]);

                    PgSqlCommand cmCO = new PgSqlCommand(query3, conn);
                    cmCO.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));

                    PgSqlDataAdapter dNaglowekCO = new PgSqlDataAdapter(cmCO);
                    dNaglowekCO.Fill(dataSet.Tables[2]);
                }
                else if (rodzaj == "Z")
                {
                    // For "Z", table 1 gets kind 'W' and table 2 gets kind 'C' warehouse documents
                    // that share positions with the header.
                    string query2 = @"select * from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli
									where 
										doksp_id=" + dok_id;

                    string query1 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='W'";


                    string query3 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='C'"
                    ;

                    PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(query2, conn);
                    dNaglowekDoc.Fill(dataSet.Tables[0]);

                    PgSqlCommand cm = new PgSqlCommand(query1, conn);
                    cm.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));
                    PgSqlDataAdapter dNaglowekDocMag = new PgSqlDataAdapter(cm);
                    dNaglowekDocMag.Fill(dataSet.Tables[1]);

                    PgSqlCommand cm3 = new PgSqlCommand(query3, conn);
                    cm3.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));
                    PgSqlDataAdapter dNaglowekDocMag3 = new PgSqlDataAdapter(cm3);
                    dNaglowekDocMag3.Fill(dataSet.Tables[2]);
                }
                else if (rodzaj == "?")
                {
                    string query2 = @"select * from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli
									where 
										doksp_id=:did";

                    string query1 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='V'";

                    string query3 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='B'";

                    // One command carries the did parameter bound to dok_id and only its
                    // CommandText changes between fills. Table 1 gets kind 'V' and table 2 gets
                    // kind 'B' documents.
                    PgSqlCommand cm = new PgSqlCommand();
                    cm.Parameters.AddWithValue("did", dok_id);
                    cm.Connection = conn;
                    cm.CommandText = query2;
                    PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(cm);
                    dNaglowekDoc.Fill(dataSet.Tables[0]);

                    cm.CommandText = query1;
                    PgSqlDataAdapter dNaglowekDocMagD = new PgSqlDataAdapter(cm);
                    dNaglowekDocMagD.Fill(dataSet.Tables[1]);

                    cm.CommandText = query3;
                    PgSqlDataAdapter dNaglowekDocMagS = new PgSqlDataAdapter(cm);
                    dNaglowekDocMagS.Fill(dataSet.Tables[2]);
                }
                else
                {// automatyczne
                    // This branch is reached by kinds containing "|A" that do not start with D.
                    // Table 1 gets kind 'W' and table 2 gets kind 'A' warehouse documents.
                    string query2 = @"select * from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli
									where 
										doksp_id=" + dok_id;

                    string query1 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='W'";

                    string query3 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='A'";

                    PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(query2, conn);
                    dNaglowekDoc.Fill(dataSet.Tables[0]);

                    PgSqlCommand cm = new PgSqlCommand(query1, conn);
                    cm.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));
                    PgSqlDataAdapter dNaglowekDocMagD = new PgSqlDataAdapter(cm);
                    dNaglowekDocMagD.Fill(dataSet.Tables[1]);

                    PgSqlCommand cm3 = new PgSqlCommand(query3, conn);
                    cm3.Parameters.AddWithValue("did", int.Parse(dataSet.Tables[0].Rows[0]["doksp_id"].ToString()));
                    PgSqlDataAdapter dNaglowekDocMagS = new PgSqlDataAdapter(cm3);
                    dNaglowekDocMagS.Fill(dataSet.Tables[2]);
                }

                return dataSet;
            }
        }

        /// <summary>
        /// Loads, for one contractor and branch, every header selected by the same filter as
        /// GetUncheckedPzDDocumentsPerUser, together with their 'W' warehouse rows and each
        /// header's 'A' rows. If the filter is changed in only one of the two places, the id list
        /// and this DataSet stop agreeing.
        /// </summary>
        public DataSet ZaladujNaglowekDokumentuSpMagDlaPzD(int kontr_id, int branchId, bool showOnlyComissionDelivery, bool showOnlyNormalDelivery)
        {
            var join = "join dokument_sp d2 on d2.rodzaj in ('D') and d2.filia_id=:filia_id \r\n"
                                + "							and d2.kontr_id = :kontr_id and d2.sprawdzona_mag = 'N'";

            if (showOnlyComissionDelivery)
            {
                join += " and d2.nr_dok_powiazanego like '%PzW%' ";
            }
            else if (showOnlyNormalDelivery)
            {
                join += " and (d2.nr_dok_powiazanego like '%Pz %' or  d2.nr_dok_powiazanego is null or d2.nr_dok_powiazanego = '') ";
            }

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet dataSet = new DataSet();

                dataSet.Tables.Add("tabDokSp");
                dataSet.Tables.Add("tabDokMag");
                dataSet.Tables.Add("tabDokMagPzM");
                
                // The join to d2 applies the filter, and d.doksp_id = d2.doksp_id narrows the rows
                // to the filtered documents, ordered by id.
                string query2 = "select d.*, tk.* from dokument_sp d left outer join tabela_kursow tk on d.id_tabeli_kursu=tk.id_tabeli " + join + " where d.doksp_id=d2.doksp_id ORDER BY d.doksp_id";
                // rodzaj is qualified as d.rodzaj because d2 also has that column once the join is
                // added.
                string query1 = "select d.*, p.* from dokument_mag d, pozycja p " + join + " where d.dokmag_id=p.dokmag_id and p.doksp_id=d2.doksp_id and d.rodzaj='W'";
                string query3 = @"select * from dokument_mag d, pozycja p where 
									d.dokmag_id=p.dokmag_id and p.doksp_id=:did and rodzaj='A'";


                // The collection initializer adds the named parameters that the join text refers
                // to.
                var cmd = new PgSqlCommand(query2, conn) { Parameters = { { "kontr_id", kontr_id }, { "filia_id", branchId } } };

                PgSqlDataAdapter dNaglowekDoc = new PgSqlDataAdapter(cmd);
                dNaglowekDoc.Fill(dataSet.Tables[0]);

                cmd = new PgSqlCommand(query1, conn) { Parameters = { { "kontr_id", kontr_id }, { "filia_id", branchId } } };
                                
                PgSqlDataAdapter dNaglowekDocMag = new PgSqlDataAdapter(cmd);
                dNaglowekDocMag.Fill(dataSet.Tables[1]);


                // Runs one query per header. Fill appends rows, so table 2 collects the 'A' rows
                // of every header. N headers cost N + 2 queries.
                foreach (DataRow dokD in dataSet.Tables[0].Rows)
                {
                    cmd = new PgSqlCommand(query3, conn) { Parameters = { { "did", dokD["doksp_id"] } } };

                    PgSqlDataAdapter dNaglowekDocMagA = new PgSqlDataAdapter(cmd);
                    dNaglowekDocMagA.Fill(dataSet.Tables[2]);
                }

                return dataSet;
            }
        }

        /// <summary>
        /// Opens a connection, passes it to the overload that takes one, and disposes it once that
        /// overload returns.
        /// </summary>
        public DataTable ZaladujPozycjeDokumentu(int dok_id, string rodzaj, string dok_sprzedazy)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZaladujPozycjeDokumentu(dok_id, rodzaj, dok_sprzedazy, conn);
            }
        }

        #endregion Methods
    }
}
