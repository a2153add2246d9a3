/*
 * Reads and writes currencies (s_waluta), exchange-rate tables (tabela_kursow) and the rates in
 * each table (kurs) through PostgreSQL. Every public method opens its own connection with
 * GetConnectionPostG, while the internal helpers work on a connection the caller passes in. Rate
 * lists come back as pipe-separated strings that callers must split on '|'. Most write methods
 * catch errors, roll back or log through SVLog, and report failure as false or -1. The methods
 * that read rate lists let exceptions reach the caller. The inactive-currency helpers look up a
 * document's currency and swap in its replacement currency and rate.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using SelroTro.Ogolne;

using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB
{
    public class SVKursyWalut : SVDBManager
    {

        /// <summary>
        /// Zwraca datatable zawierający wszystkie waluty
        /// </summary>
        /// <returns></returns>
        public DataTable ZwrocTabeleWalut()
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                // The extra mozliwoscDeaktyacji column is true when at least one kontrahent row
                // uses that currency number.
                new PgSqlDataAdapter(new PgSqlCommand(@"select s_waluta.*, 
                        exists
                            (select 1 from mbiz.kontrahent 
                            where mbiz.kontrahent.nr_waluty = mbiz.s_waluta.nr_waluty) as mozliwoscDeaktyacji  
                        from mbiz.s_waluta order by s_waluta.nr_waluty", conn)).Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zapisuje nową walutę i zwraca true jeżeli zapis się powiódł inaczej false
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="panstwo"></param>
        /// <param name="aktywna"></param>
        /// <returns></returns>
        public bool ZapiszWalute(string symbol, string panstwo,char aktywna)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlCommand comm = new PgSqlCommand();
                comm.Connection = conn;

                string sqlCmd = "select max(nr_waluty) from s_waluta";
                PgSqlTransaction pst = conn.BeginTransaction();
                try
                {
                    comm.CommandText = sqlCmd;
                    int  maxId=0;
                    // The new number is max + 1. On an empty table max returns DBNull, whose
                    // ToString is empty, so TryParse leaves 0 and the first currency gets number
                    // 1. For example, with a current max of 7 the new currency gets 8.
                    int.TryParse(comm.ExecuteScalar().ToString(),out maxId);
                    
                    sqlCmd = @"insert into s_waluta (nr_waluty,symbol,panstwo,aktywna) 
										values (:nr,:symbol,:panstwo,:akt)";
                    comm.CommandText = sqlCmd;
                    comm.Parameters.AddWithValue("nr", maxId + 1);
                    comm.Parameters.AddWithValue("symbol", symbol);
                    comm.Parameters.AddWithValue("panstwo", panstwo);
                    comm.Parameters.AddWithValue("akt", aktywna);

                    comm.ExecuteNonQuery();
                    pst.Commit();
                    return true;
                }
                catch
                {
                    // Any exception, from either the max query or the insert, rolls back and is
                    // reported only as false.
                    pst.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Ustawia podaną walutę jako domyślną walutę
        /// </summary>
        /// <param name="nr_waluty"></param>
        /// <returns></returns>
        public bool UstawDomyslnaWalute(int nr_waluty)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction pst = conn.BeginTransaction();
                try
                {
                    //nadanie informacji o walucie domyslnej
                    PgSqlCommand commDom = new PgSqlCommand("update s_waluta set domyslna = 'N'", conn);
                    commDom.ExecuteNonQuery();
                    // All currencies are first reset to 'N' so that at most one ends up marked
                    // 'T', and the transaction keeps the previous default if either update fails.
                    // If nr_waluty matches no row, no currency is left as default and true is
                    // still returned.
                    commDom = new PgSqlCommand("update s_waluta set domyslna = 'T' where nr_waluty = " + nr_waluty.ToString(), conn);
                    commDom.ExecuteNonQuery();
                    pst.Commit();
                    return true;
                }
                catch
                {
                    pst.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Usuwanie danej waluty 
        /// </summary>
        /// <param name="nr_waluty"></param>
        /// <returns></returns>
        public bool UsunWalute(int nr_waluty)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    // No transaction is used. Any exception from the delete turns into false, and
                    // deleting a number that does not exist returns true.
                    PgSqlCommand usunWal = new PgSqlCommand("delete from s_waluta where nr_waluty = :nr",conn);
                    usunWal.Parameters.AddWithValue("nr", nr_waluty);
                    usunWal.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Zwraca nazwę waluty o podanym numerze
        /// </summary>
        /// <param name="nr_waluty"></param>
        /// <returns></returns>
        public string ZwrocNazweWaluty(int nr_waluty)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand comm = new PgSqlCommand("select symbol from s_waluta where nr_waluty = :nr",conn);
                    comm.Parameters.AddWithValue("nr", nr_waluty);
                    // When no row matches, ExecuteScalar returns null and the cast passes that
                    // null through. The empty string is returned only when an exception is thrown.
                    return (string)comm.ExecuteScalar();
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Edytuje parametry waluty
        /// </summary>
        /// <param name="nr_waluty"></param>
        /// <param name="symbol"></param>
        /// <param name="panstwo"></param>
        /// <param name="aktywna"></param>
        /// <returns></returns>
        public bool EdytujWalute(int nr_waluty,string symbol,string panstwo,char aktywna)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction pst = conn.BeginTransaction();

                try
                {
                    PgSqlCommand commEdit = new PgSqlCommand();
                    commEdit.Connection = conn;

                    string sqlCmd = @"update s_waluta 
								set symbol = :symbol,
									panstwo = :panstwo,
									aktywna = :akt
									where nr_waluty = :nr";

                    commEdit.CommandText = sqlCmd;
                    commEdit.Parameters.AddWithValue("symbol", symbol);
                    commEdit.Parameters.AddWithValue("panstwo", panstwo);
                    commEdit.Parameters.AddWithValue("akt", aktywna);
                    commEdit.Parameters.AddWithValue("nr", nr_waluty);

                    // Returns true even when nr_waluty matched no row, because the affected-row
                    // count is not checked.
                    commEdit.ExecuteNonQuery();
                    pst.Commit();
                    return true;
                }
                catch
                {
                    pst.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// Zwraca tablicę z parametrami tabel kursowych
        /// </summary>
        /// <param name="rodzaj"></param>
        /// <returns></returns>
        public string[] ZwrocTabeleKursow(char rodzaj)
        {
            List<string> lista = new List<string>();
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Tables of the given rodzaj are listed newest first by the calendar day of
                // data_obowiazywania. Rows on the same day keep no defined order.
                PgSqlCommand comm = new PgSqlCommand(@"select id_tabeli,numer_tabeli,data_obowiazywania,data_publikacji 
                                from tabela_kursow 
                                where rodzaj = :rodz
                                order by date(data_obowiazywania) desc",conn);
                comm.Parameters.AddWithValue("rodz", rodzaj);
                PgSqlDataReader dr = comm.ExecuteReader();
                while (dr.Read())
                {
                    // Each entry has the form "id|numer|ticks|ticks". The two dates are sent as
                    // DateTime.Ticks, so callers rebuild them with new DateTime(long.Parse(part)).
                    // For example, "5|T1|<ticks>|<ticks>" splits into four parts.
                    lista.Add(dr.GetValue(dr.GetOrdinal("id_tabeli")).ToString() + "|"
                                    + dr.GetValue(dr.GetOrdinal("numer_tabeli")).ToString() + "|"
                                    + dr.GetDateTime(dr.GetOrdinal("data_obowiazywania")).Ticks.ToString() + "|"
                                    + dr.GetDateTime(dr.GetOrdinal("data_publikacji")).Ticks.ToString());
                }
                dr.Close();
            }
            return lista.ToArray<string>();
        }

        /// <summary>
        /// Zwraca DataTable zawierający nagłówek tabeli kursu
        /// </summary>
        /// <param name="id_tabeli"></param>
        /// <returns></returns>
        public DataTable ZwrocNaglowekTabeliKursu(int id_tabeli)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Returns all columns of the matching header row. When no table has that id, the
                // result is an empty DataTable.
                PgSqlDataAdapter da = new PgSqlDataAdapter("select * from tabela_kursow where id_tabeli=" + id_tabeli.ToString(),conn);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Zwraca domyslna walutę
        /// </summary>
        /// <returns></returns>
        public int ZwrocWaluteDomyslna()
        {
            using (var conn = this.GetConnectionPostG())
            {
                return ZwrocWaluteDomyslna(conn);
            }
        }

        /// <summary>
        /// Zwraca domyslna walutę ,do użycia tylko w innych metodach zapisu
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        internal int ZwrocWaluteDomyslna(PgSqlConnection conn)
        {
            using (PgSqlConnection conn1 = GetConnectionPostG())
            {
                // Falls back to currency number 1 when no row is marked 'T' or the value cannot be
                // parsed as an int.
                int wal_dom = 1;
                PgSqlCommand comm = new PgSqlCommand("select nr_waluty from s_waluta where domyslna= 'T'", conn1);
                object ob = comm.ExecuteScalar();

                if (ob != null)
                    int.TryParse(ob.ToString(), out wal_dom);
                return wal_dom;
            }
        }

        /// <summary>
        /// Zwraca kursy walut dla podanej tablicy kursowej
        /// </summary>
        /// <param name="idTabeli"></param>
        /// <returns></returns>
        public string[] ZwrocKursyWalut(int idTabeli)
        {
            List<string> lista = new List<string>();
            PgSqlConnection conn = GetConnectionPostG();
            // Each entry is "nr_waluty|kurs" for one rate in the table, in no defined order. The
            // rate is formatted with the current culture, so it must be parsed back with the same
            // culture.
            PgSqlCommand comm = new PgSqlCommand("select nr_waluty,kurs from KURS where id_tabeli = :idTab ", conn);
            comm.Parameters.AddWithValue("idTab", idTabeli);
            PgSqlDataReader dr = comm.ExecuteReader();
            while (dr.Read())
            {
                lista.Add(dr[0].ToString() + "|" + dr[1].ToString());
            }
            dr.Close();
            conn.Close();
            return lista.ToArray<string>();

        }

        /// <summary>
        /// Zwraca wszystkie kursy dla waluty o podanymy numerze
        /// </summary>
        /// <param name="nrWaluty"></param>
        /// <param name="rodzajTabeli"></param>
        /// <returns></returns>
        public string[] ZwrocKursyWalut(int nrWaluty, char rodzajTabeli)
        {
            List<string> lista = new List<string>();
            PgSqlConnection conn = GetConnectionPostG();
            // Each entry is "id_tabeli|kurs" for the given currency across every table of the
            // given rodzaj, in no defined order.
            PgSqlCommand comm = new PgSqlCommand(@"select tk.id_tabeli,kurs 
							from KURS k ,TABELA_KURSOW tk 
							where TK.ID_TABELI = K.ID_TABELI and k.nr_waluty = :nrWaluty and tk.rodzaj = :rodz", conn);
            comm.Parameters.AddWithValue("nrWaluty", nrWaluty);
            comm.Parameters.AddWithValue("rodz", rodzajTabeli);
            PgSqlDataReader dr = comm.ExecuteReader();
            while (dr.Read())
            {
                lista.Add(dr[0].ToString() + "|" + dr[1].ToString());
            }
            dr.Close();
            conn.Close();
            return lista.ToArray<string>();
        }

        /// <summary>
        /// Zapisuje tablicę kursową i zwraca jej id
        /// </summary>
        /// <param name="rodzaj"></param>
        /// <param name="numerTabeli"></param>
        /// <param name="dataObowiazywania"></param>
        /// <param name="dataPublikacji"></param>
        /// <returns></returns>
        public int ZapiszEdytujTabeleKursow(char rodzaj, string numerTabeli, DateTime dataObowiazywania, DateTime dataPublikacji)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    int idTab = 0;

                    // An existing table is matched by numer_tabeli alone, without rodzaj. A number
                    // already used by another kind of table is therefore updated in place, and
                    // rodzaj is written only on insert.
                    PgSqlCommand comm = new PgSqlCommand("select id_tabeli from tabela_kursow where numer_tabeli = :nrTab", conn);
                    comm.Parameters.AddWithValue("nrTab", numerTabeli);
                    object ob = comm.ExecuteScalar();
                    if (ob != null)
                        int.TryParse(ob.ToString(), out idTab);

                    // An id of 0 means no existing table was found, because TryParse leaves 0 and
                    // the lookup returned null.
                    if (idTab == 0) //nowa tabela kurs
                    {
                        PgSqlCommand commIns = new PgSqlCommand(@"insert into tabela_kursow
								  (rodzaj,numer_tabeli,data_obowiazywania,data_publikacji) 
							values(:rodzaj,:nrTab,:dataOb,:dataPub)
								returning id_tabeli ", conn);
                        commIns.Parameters.AddWithValue("rodzaj", rodzaj);
                        commIns.Parameters.AddWithValue("nrTab", numerTabeli);
                        commIns.Parameters.AddWithValue("dataOb", dataObowiazywania);
                        commIns.Parameters.AddWithValue("dataPub", dataPublikacji);


                        // RETURNING id_tabeli gives the generated id in the same round trip, so no
                        // second query is needed.
                        return commIns.ExecuteScalar().ToInt();
                    }
                    else
                    {
                        PgSqlCommand commUp = new PgSqlCommand(@"update tabela_kursow set data_obowiazywania =:dataOb,
											data_publikacji = :dataPub
										where id_tabeli = :tabid", conn);
                        commUp.Parameters.AddWithValue("tabid", idTab);
                        commUp.Parameters.AddWithValue("dataOb", dataObowiazywania);
                        commUp.Parameters.AddWithValue("dataPub", dataPublikacji);
                        commUp.ExecuteNonQuery();
                        return idTab;
                    }
                }
                catch (Exception ex)
                {
                    SVLog sv = new SVLog();
                    sv.ZapiszBlad("ZapiszTabeleKursow", "nrTabeli = " + numerTabeli + ",rodzaj = " + rodzaj.ToString(), ex);
                    // Callers must treat -1 as failure. The error is logged with the table number
                    // and kind.
                    return -1;
                }
            }
        }

        /// <summary>
        /// Edycja numeru i daty obowiazywania tabeli
        /// </summary>
        /// <param name="idTab"></param>
        /// <param name="numerTabeli"></param>
        /// <param name="dataObowiazywania"></param>
        /// <returns></returns>
        public bool EdytujTabeleKursow(int idTab, string numerTabeli, DateTime dataObowiazywania)
        {
            PgSqlConnection conn = GetConnectionPostG();

            // Changes the number and the effective date only and leaves the publication date
            // unchanged. Returns true even if idTab matched no row.
            PgSqlCommand comm = new PgSqlCommand(@"update tabela_kursow set 
									numer_tabeli = :nrTab,
									data_obowiazywania = :dataOb
								where id_tabeli = :idTab", conn);
            comm.Parameters.AddWithValue("nrTab", numerTabeli);
            comm.Parameters.AddWithValue("dataOb", dataObowiazywania);
            comm.Parameters.AddWithValue("idTab", idTab);

            try
            {
                comm.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                SVLog sv = new SVLog();
                sv.ZapiszBlad("EdytujTabeleKursow", "nrTabeli = " + numerTabeli, ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Usuwa tabelę kursów wraz z jej kursami
        /// </summary>
        /// <param name="idTab"></param>
        /// <returns></returns>
        public bool UsunTabeleKursow(int idTab)
        {
            PgSqlConnection conn = GetConnectionPostG();

            PgSqlCommand comm = new PgSqlCommand();
            comm.Connection = conn;
            // The parameter is added once and reused by both delete statements, which only swap
            // CommandText.
            comm.Parameters.AddWithValue("idTab", idTab);
            PgSqlTransaction pst = conn.BeginTransaction();

            try
            {
                //najpierw usuwa kursy obce dla tabeli
                comm.CommandText = "delete from kurs where id_tabeli = :idTab";
                comm.ExecuteNonQuery();

                //usuwanie tablicy kursow
                comm.CommandText = "delete from tabela_kursow where id_tabeli = :idTab ";
                comm.ExecuteNonQuery();

                pst.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // On failure both deletes are rolled back, the error is logged with the table id,
                // and false is returned.
                pst.Rollback();
                SVLog f= new SVLog();
                f.ZapiszBlad("UsunTabeleKursow", "idTabeli = " + idTab.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        
        /// <summary>
        /// Edytuje lub zapisuje kurs walutowy
        /// </summary>
        /// <param name="idTabeli"></param>
        /// <param name="nrWaluty"></param>
        /// <param name="kurs"></param>
        /// <returns></returns>
        public bool EdytujKurs(int idTabeli,int nrWaluty,decimal kurs)
        {
            PgSqlConnection conn = GetConnectionPostG();
            string cmd = "update kurs set kurs = :kurs where id_tabeli = :idTab and nr_waluty = :nrWaluty";
            PgSqlCommand commEdit = new PgSqlCommand(cmd, conn);
            commEdit.Parameters.AddWithValue("kurs", kurs);
            commEdit.Parameters.AddWithValue("idTab", idTabeli);
            commEdit.Parameters.AddWithValue("nrWaluty", nrWaluty);

            try
            {
                // An update that touches zero rows means the table has no rate for that currency
                // yet. The same parameters are then reused for an insert. For example, table 3
                // with no rate for currency 2 gets a new row after the update changes nothing.
                if (commEdit.ExecuteNonQuery() == 0)
                {
                    cmd = "insert into kurs (id_tabeli,nr_waluty,kurs) values (:idTab,:nrWaluty,:kurs)";
                    commEdit.CommandText = cmd;
                    commEdit.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                SVLog sv = new SVLog();
                sv.ZapiszBlad("EdycjaKursu", "idTabeli = " + idTabeli.ToString() + ", nrWaluty = " + nrWaluty.ToString() + ", kurs = " + kurs.ToString(), ex);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

      
        /// <summary>
        /// Sprawdza czy dana waluta jest oznaeczona jako nieaktywna, jezeli tak to zwraca inna wartosc i walute aktywna
        /// </summary>
        /// <param name="nrWaluty"></param>
        /// <param name="kurs"></param>
        /// <param name="id_tabeli_kursu"></param>
        /// <param name="dokspId"></param>
        internal void SprawdzKursWalutCzyNieaktywny(ref int nrWaluty, ref decimal kurs, ref int id_tabeli_kursu,out decimal kursPrzejscia, int dokspId, PgSqlConnection conn)
        {
            int nrWalutyAkt = 0;
            DateTime data_wystawienia = DateTime.MinValue;
            kursPrzejscia = 1M;
            // Reads the document's own currency and issue date. If the document exists, its
            // currency replaces whatever nrWaluty held on entry. If it does not exist, nrWaluty
            // keeps its value and the date stays DateTime.MinValue.
            using (PgSqlCommand comm1 = new PgSqlCommand("select nr_waluty, data_wystawienia from dokument_sp where doksp_id = :dokspid", conn))
            {
                comm1.Parameters.AddWithValue("dokspid", dokspId);
                using (PgSqlDataReader dr = comm1.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        nrWaluty = int.Parse(dr.GetValue(dr.GetOrdinal("nr_waluty")).ToString());
                        data_wystawienia = DateTime.Parse(dr.GetValue(dr.GetOrdinal("data_wystawienia")).ToString());
                    }
                    dr.Close();
                }
            }
            // A non-null nr_waluty_akt marks the currency as inactive and names the currency that
            // replaces it. kurs_przejscia is read only in that case and is otherwise left at 1.
            using (PgSqlCommand comm1 = new PgSqlCommand("select nr_waluty_akt, kurs_przejscia from s_waluta where nr_waluty = :nrwal", conn))
            {
                comm1.Parameters.AddWithValue("nrwal", nrWaluty);
                using (PgSqlDataReader dr = comm1.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(dr.GetOrdinal("nr_waluty_akt")))
                        {
                            nrWalutyAkt = int.Parse(dr.GetValue(dr.GetOrdinal("nr_waluty_akt")).ToString());
                            kursPrzejscia = decimal.Parse(dr.GetValue(dr.GetOrdinal("kurs_przejscia")).ToString());
                        }
                    }
                    dr.Close();
                }
            }
            // When the currency has no replacement, kurs and id_tabeli_kursu keep their input
            // values and kursPrzejscia stays 1.
            if (nrWalutyAkt == 0)
                return;
            SVCeny sv = new SVCeny();
            decimal noweKursy = 1;
            int nrTab = 0;
            // Entries from ZwrocKursyNBPDlaWaluty are split as "currency|rate|table id", and the
            // first entry for the replacement currency wins.
            foreach (string item in sv.ZwrocKursyNBPDlaWaluty(data_wystawienia))
            {
                if (int.Parse(item.Split('|')[0]) == nrWalutyAkt)
                {
                    noweKursy = decimal.Parse(item.Split('|')[1]);
                    nrTab = int.Parse(item.Split('|')[2]);
                    break;
                }
            }
            // If no entry matched the replacement currency, the rate becomes 1 and the table id 0.
            // The currency is still switched to the replacement.
            kurs = noweKursy;
            nrWaluty = nrWalutyAkt;
            id_tabeli_kursu = nrTab;
            }

        /// <summary>
        /// Divides the value by the transition rate of the document's currency and rounds to 2
        /// decimals with midpoint values away from zero. For example, 100 with kurs_przejscia 4
        /// gives 25.00, and 10 with 3 gives 3.33. An active currency leaves the rate at 1, so the
        /// value is only rounded. A stored rate of 0 throws DivideByZeroException.
        /// </summary>
        internal decimal PrzeliczWartoscDlaNieaktywnejWaluty(decimal wartosc, int dokspId, PgSqlConnection conn) {
            int nrWaluty = 1;
            decimal kurs = 1;
            int id_tabeli_kursu = 0;
            decimal kurs_przejscia = 1;
            SprawdzKursWalutCzyNieaktywny(ref nrWaluty, ref kurs, ref id_tabeli_kursu, out kurs_przejscia, dokspId, conn);
            return Math.Round(wartosc / kurs_przejscia,2,MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Opens its own connection and runs the same conversion as the overload that takes a
        /// connection.
        /// </summary>
        public decimal PrzeliczWartoscDlaNieaktywnejWaluty(decimal wartosc, int dokspId)
        {
            using (var conn = GetConnectionPostG())
            {
                return PrzeliczWartoscDlaNieaktywnejWaluty(wartosc, dokspId, conn);
            }
        }
    }
}
