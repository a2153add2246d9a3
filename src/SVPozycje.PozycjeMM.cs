/*
 * Maintains positions in the pozycja table and the stock figures tied to them: it deletes a
 * position with its dependent rows, changes a position's docelowo flag with history, links
 * positions to a warehouse document, returns sourced quantities to their source positions, and
 * creates, removes, edits and loads MM positions. Public methods open a connection and transaction
 * and call overloads that take a PgSqlConnection, so several steps share one transaction. Creating
 * an MM position raises magazyn.stan_rezerwacji and removing one lowers it again, including for a
 * paired regeneration position. Inner steps report failure by a BRAK/BLAD marker, by returning
 * false or by rethrowing, and the wrappers commit or roll back on that.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Web.Security;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoCls;
using SelroTro.Ogolne;
using Dapper;
using LokalizacjaZwroty = SelroTro.MotoCls.LokalizacjaZwroty;

namespace SelroTro.MotoDB
{
    public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
    {
        internal void UsunPozycje(int poz_id, PgSqlConnection conn_source)
        {
            // Runs on the caller's connection with no transaction of its own, so the caller
            // decides whether all four statements commit together. Remarks and source rows go
            // first, then other positions waiting on this one have poz_id_oczek cleared, so no row
            // still points at the position when it is deleted.
            PgSqlCommand comm = new PgSqlCommand("delete from pozycja_uwagi where poz_id = :pid", conn_source);
            comm.Parameters.AddWithValue("pid", poz_id);
            comm.ExecuteNonQuery();

            comm = new PgSqlCommand("delete from pozycja_zrodlo where poz_id = :pid", conn_source);
            comm.Parameters.AddWithValue("pid", poz_id);
            comm.ExecuteNonQuery();

            // Waiting positions are detached rather than deleted; they stay in place with a null
            // poz_id_oczek.
            comm = new PgSqlCommand("update pozycja set poz_id_oczek = null where poz_id_oczek = :pid", conn_source);
            comm.Parameters.AddWithValue("pid", poz_id);
            comm.ExecuteNonQuery();

            comm = new PgSqlCommand("delete from pozycja where poz_id = :pid", conn_source);
            comm.Parameters.AddWithValue("pid", poz_id);
            comm.ExecuteNonQuery();
        }

        /// <summary>
        /// Zmienia pole "docelowo" (WEZTE) pozycji i jej ewentualnej pozycji zrodlowej
        /// </summary>
        /// <param name="lista_poz">Tablica "string[]" w formacie poz_id|docelowo|poz_zrodlo. np. 1234|A|32145 
        ///                         jeśli nie ma pozycji zrodlowej to wpisujemy 0, np. 1234|A|0 .</param>
        /// <param name="dok_id">ID dokumentu dla ktorego zostanie zmieniony "status_sp" lub "status. Warto podac, np. poz_id tej listy nalezy do jednego dokumentu,
        ///                  wowczas algorytm nie bedzie szukal do jakiego dok podpiety jest poz_id (lub poz zrodlowa).
        ///                  Gdy do tabeli podane w lista_poz sa pozycje z roznych dokumentow to parametr ten nalezy ustawic na "0"
        /// </param>
        /// <param name="rodzaj">Jaka tabela jest modyfikowana - ofeert/zleceń, sprzedaży, magazynu, itp. jest to rodzaj dokumentu ("status_sp" 
        ///                      dla sprzedaży;  "status" dla magazynu i reszty). Przydatne gdy nie wiadomo podpiecia pozycji do odpowiedniego dokumentu,
        ///                      czyli gdy parametr "dok_id" jest ustawiony na 0.
        /// </param>
        /// <param name="uzyt_id">User </param>
        public bool ZmienDocelowoPozycji(string[] lista_poz, int dok_id, string rodzaj, int uzyt_id)
        {
            // Every update, history entry and document re-analysis below runs inside the one
            // transaction opened here, so a failure on any entry undoes the whole list.
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The docelowo<>:docel condition makes the update a no-op when the value is
                // already the same; the loop also skips it by comparing the value first.
                string strSQL = @"update pozycja set docelowo=:docel where poz_id=:pid and docelowo<>:docel";
                PgSqlCommand comm = new PgSqlCommand(strSQL, conn);
                comm.Parameters.Add("docel", PgSqlType.Char);
                comm.Parameters.Add("pid", PgSqlType.Int);

                // Reused for both the position and its source position, only the pid value changes
                // between calls.
                strSQL = "select docelowo from pozycja where poz_id=:pid";
                PgSqlCommand comm_sel = new PgSqlCommand(strSQL, conn);
                comm_sel.Parameters.Add("pid", PgSqlType.Int);

                SVHistoria hist = new SVHistoria();

                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    foreach (string s in lista_poz)
                    {
                        // Entry format is poz_id|docelowo|poz_zrodlo, e.g. "1234|A|32145" gives
                        // pid 1234, new value 'A' and source position 32145; "1234|A|0" means no
                        // source position.
                        string[] sp = s.Split('|');
                        int pid = int.Parse(sp[0]);

                        comm_sel.Parameters["pid"].Value = pid;
                        // Compares the whole stored value with sp[1], but only the first character
                        // sp[1][0] is written, since the parameter is a Char.
                        string docelowo_old = comm_sel.ExecuteScalar().ToString();
                        if (docelowo_old != sp[1])
                        {
                            comm.Parameters["pid"].Value = pid;
                            comm.Parameters["docel"].Value = sp[1][0];
                            comm.ExecuteNonQuery();
                            // zapis do historii
                            List<string> zm = new List<string>();
                            // History entry is "docelowo=new|old", e.g. changing from 'B' to 'A'
                            // records "docelowo=A|B".
                            zm.Add("docelowo=" + sp[1][0].ToString() + "|" + docelowo_old);
                            hist.ZapiszWHistorii(uzyt_id, "POZYCJA", pid, zm, conn);
                        }

                        // A source position is updated and logged the same way, but only when the
                        // third field is not the literal "0".
                        if (sp[2] != "0")
                        {
                            int pid_poz_zr = int.Parse(sp[2]);
                            comm_sel.Parameters["pid"].Value = pid_poz_zr;
                            docelowo_old = comm_sel.ExecuteScalar().ToString();
                            if (docelowo_old != sp[1])
                            {
                                comm.Parameters["pid"].Value = pid_poz_zr;
                                comm.Parameters["docel"].Value = sp[1][0];
                                comm.ExecuteNonQuery();
                                // zapis do historii
                                List<string> zm = new List<string>();
                                zm.Add("docelowo=" + sp[1][0].ToString() + "|" + docelowo_old);
                                hist.ZapiszWHistorii(uzyt_id, "POZYCJA", pid_poz_zr, zm, conn);
                            }
                        }
                    }

                    int dokmag_id = 0;
                    int doksp_id = 0;
                    bool magazyn = false;
                    // Any of the letters P, B, W, A or X in rodzaj treats the documents as
                    // warehouse documents, so dokmag_id is used; otherwise doksp_id is used.
                    if (rodzaj.IndexOfAny(new char[] { 'P', 'B', 'W', 'A', 'X' }) != -1)
                        magazyn = true;

                    // A known document is re-analysed once; with dok_id 0 each position's document
                    // is looked up instead.
                    if (dok_id > 0)
                    {
                        if (magazyn)
                            dokmag_id = dok_id;
                        else
                            doksp_id = dok_id;

                        // ponowna analiza podpiec pozycji (wszystkich pozycji jednego dokumentu)
                        this.AnalizujPodpieciePozycji(dokmag_id,
                            doksp_id, true, uzyt_id, conn);
                    }
                    else
                    { // gdy nie znamy id dokumentu to musimy znalezc go dla pozycji
                        // Only the first field (poz_id) of each entry is used for the lookup;
                        // source positions do not add documents here.
                        strSQL = "select doksp_id from pozycja where poz_id=:pid";
                        if (magazyn)
                            strSQL = strSQL.Replace("doksp_id", "dokmag_id");

                        comm = new PgSqlCommand(strSQL, conn);
                        comm.Parameters.Add("pid", PgSqlType.Int);

                        List<int> dokumenty = new List<int>();

                        foreach (string s in lista_poz)
                        {
                            string[] sp = s.Split('|');
                            comm.Parameters["pid"].Value = int.Parse(sp[0]);
                            int id_dok = int.Parse(comm.ExecuteScalar().ToString());
                            // Collects distinct document ids, so a document holding several listed
                            // positions is re-analysed once.
                            if (!dokumenty.Contains(id_dok)) dokumenty.Add(id_dok);
                        }

                        foreach (int dok in dokumenty)
                        {
                            if (magazyn)
                                this.AnalizujPodpieciePozycji(dok,
                                    0, true, uzyt_id, conn);
                            else
                                this.AnalizujPodpieciePozycji(0,
                                    dok, true, uzyt_id, conn);
                        }
                    }
                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception, including a parse error in a malformed entry, rolls back all
                    // changes and is reported as false after logging.
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("ZmienDocelowoPozycji", "", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Przypisuje pozycjom id pozycji z dokumentu magazynu
        /// </summary>
        /// <param name="dokmag_id">Id dokumentu magazynu</param>
        /// <param name="ListaPozycji">Lista pozycji</param>
        /// <param name="conn">Polaczenie</param>
        internal void PowiazPozycjeDokSpZDokMag(int dokmag_id, int[] ListaPozycji, PgSqlConnection conn)
        {
            // Kept outside the loop so the error log can name the position that was being
            // processed when the failure happened.
            int poz_id = 0;

            try
            {
                // The "dokmag_id is null" condition leaves positions already linked to a warehouse
                // document unchanged, so calling this twice does not move them.
                string strSQL = @"update pozycja set dokmag_id=:dmid where poz_id =:pid and dokmag_id is null";

                PgSqlCommand comm = new PgSqlCommand(strSQL, conn);
                comm.Parameters.Add("pid", PgSqlType.Int);
                comm.Parameters.AddWithValue("dmid", dokmag_id);

                foreach (int i in ListaPozycji)
                {
                    poz_id = i;
                    comm.Parameters["pid"].Value = i;
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {

                SVLog log = new SVLog();
                log.ZapiszBlad("PowiazPozycjeDokSpZDokMag", "dokmag_id=" + dokmag_id.ToString() + " poz_id=" + poz_id.ToString(), ex);
                // Rethrows after logging so the caller's transaction can roll back.
                throw;
            }
        }

        /// <summary>
        /// Usuwa pozycje zrodlowe z pozycji doksp i oddaje towar na magazyn
        /// </summary>
        /// <param name="poz_id">Id pozycji</param>
        /// <param name="conn">Polaczenie</param>
        internal void UsunZrodloSprzedazy(int poz_id, PgSqlConnection conn)
        {
            try
            {
                // Reads every source row of the position into a DataSet before changing anything,
                // so the loop keeps its rows even after the first inner call deletes the
                // pozycja_zrodlo rows.
                PgSqlCommand comm = new PgSqlCommand("select pz_id, ilosc from pozycja_zrodlo where poz_id=" + poz_id.ToString(), conn);

                DataSet ds = new DataSet();
                new PgSqlDataAdapter(comm).Fill(ds);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int pz_id = int.Parse(dr["pz_id"].ToString());
                    decimal ilosc = decimal.Parse(dr["ilosc"].ToString());

                    // Each row returns its own quantity to its own source position, e.g. rows (pz
                    // 10, 2) and (pz 11, 3) add 2 to position 10 and 3 to position 11.
                    UsunZrodloSprzedazy(poz_id, pz_id, ilosc, conn);

                    // Writes a log entry for each returned row with a fresh Exception object, used
                    // as a record of the operation rather than an error.
                    new SVLog().ZapiszBlad("Uzs - UsunZrodloSprzedazy",
                        String.Format("poz_id = {0}, pz_id = {1}, ilosc = {2}, data = {3}", poz_id, pz_id, ilosc, DateTime.Now), new Exception());
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsuńZrodloSprzedazy", "", ex);
                throw;
            }
        }

        /// <summary>
        /// Usuwa pozycje zrodlowe z pozycji doksp i oddaje towar na pozycje zrodlowa
        /// </summary>
        /// <param name="poz_id">Id pozycji</param>
        /// <param name="pz_id">Id pozycji zrodlowej</param>
        /// <param name="ilosc">Ilosc pozycji zrodlowej</param>
        /// <param name="conn">Polaczenie</param>
        internal void UsunZrodloSprzedazy(int poz_id, int pz_id, decimal ilosc, PgSqlConnection conn)
        {
            try
            {
                // Set rows hanging off the position's source rows are deleted before the source
                // rows themselves, since the subquery needs those source rows to find them.
                string strSQL = @"delete from poz_zrodlo_zestaw where pozzr_id in 
																(select pozzr_id from pozycja_zrodlo where poz_id=:poz_id)";

                PgSqlCommand comm = new PgSqlCommand(strSQL, conn);
                comm.Parameters.AddWithValue("poz_id", poz_id);
                comm.ExecuteNonQuery();
                comm.Parameters.Clear();

                strSQL = @"delete from pozycja_zrodlo where poz_id = :poz_id";

                comm.CommandText = strSQL;
                comm.Parameters.AddWithValue("poz_id", poz_id);
                comm.ExecuteNonQuery();
                comm.Parameters.Clear();

                // Adds the quantity back to ilosc_na_stanie of the source position and stamps
                // today as the stock change date; the target is pz_id, not the position being
                // cleared.
                strSQL = @"update pozycja set 
									ilosc_na_stanie=ilosc_na_stanie + :ilosc, data_zmiany_stanu=current_date
									where poz_id= :pz_id";

                comm.CommandText = strSQL;
                comm.Parameters.AddWithValue("pz_id", pz_id);
                comm.Parameters.AddWithValue("ilosc", ilosc);
                comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsuńZrodloSprzedazy", "", ex);
                throw;
            }
        }

        /// <summary>
        /// Stworz pozycje MM
        /// </summary>
        /// <param name="doksp_id">Numer dokumentu</param>
        /// <param name="art_id">Id artykulu</param>
        /// <param name="nr_magazynu">Numer magazynu</param>
        /// <param name="ilosc">Ilosc</param>
        /// <param name="cena">Cena</param>
        /// <param name="nr_stawki_vat">Stawka vat</param>
        /// <param name="uzyt_id">Id uzytkownika</param>
        /// <param name="sposob_podsumowania">Sposob podsumowania</param>
        /// <returns>Poz_id|Ilosc(ile udalo sie zarezerwowac)|Poz_reg_id/BRAK/BLAD</returns>
        public string StworzPozycjeMM(int doksp_id, int art_id, int nr_magazynu, decimal ilosc, decimal cena, int nr_stawki_vat, int uzyt_id,
            int sposob_podsumowania)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The inner overload catches its own exceptions and returns a marker string, so
                // the outcome is read from the string instead of a catch block.
                PgSqlTransaction trans = conn.BeginTransaction();

                string result = StworzPozycjeMM(doksp_id, art_id, nr_magazynu, ilosc, cena, nr_stawki_vat, uzyt_id, conn);

                // Any result with BRAK (no stock) or BLAD (error) rolls back, so no reservation or
                // half-made position is left behind.
                if (result.IndexOf("BRAK") != -1 || result.IndexOf("BLAD") != -1)
                {
                    trans.Rollback();
                }
                else
                {
                    SVSprzedaz sp = new SVSprzedaz();
                    // The document is summarised on the same connection before commit, so the new
                    // position and the updated totals are saved together.
                    sp.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);
                    trans.Commit();
                }
                return result;
            }
        }

       /// <summary>
        /// Stworz pozycje MM w ramach bierzacej transakcji
        /// </summary>
        /// <param name="doksp_id">Id dokumentu</param>
        /// <param name="art_id">Id artykulu</param>
        /// <param name="nr_magazynu">Numer magazynu</param>
        /// <param name="ilosc">Ilosc</param>
        /// <param name="cena">Cena</param>
        /// <param name="nr_stawki_vat">Stawka</param>
        /// <param name="uzyt_id">Id uzytkownika</param>
        /// <param name="conn">Polaczenie</param>
        /// <returns>Poz_id|Ilosc(ile udalo sie zarezerwowac)|Poz_reg_id/BRAK/BLAD</returns>
        protected internal string StworzPozycjeMM(int doksp_id, int art_id, int nr_magazynu, decimal ilosc, decimal cena, int nr_stawki_vat, int uzyt_id, PgSqlConnection conn)
        {
            // Passes juzZarezerwowane = false, so this path always checks stock and reserves the
            // quantity.
            return StworzPozycjeMM(doksp_id, art_id, nr_magazynu, ilosc, cena, nr_stawki_vat, uzyt_id, false, conn);
        }

        /// <summary>
        /// Stworz pozycje MM w ramach bierzacej transakcji
        /// </summary>
        /// <param name="doksp_id">Id dokumentu</param>
        /// <param name="art_id">Id artykulu</param>
        /// <param name="nr_magazynu">Numer magazynu</param>
        /// <param name="ilosc">Ilosc</param>
        /// <param name="cena">Cena</param>
        /// <param name="nr_stawki_vat">Stawka</param>
        /// <param name="uzyt_id">Id uzytkownika</param>
        /// <param name="juzZarezerwowane"> Określa, czy ilość, na którą chcemy stworzyć pozycje nie jest już zarezerwowana (np. we wcześniejszej pozycji)</param>
        /// <param name="conn">Polaczenie</param>
        /// <returns>Poz_id|Ilosc(ile udalo sie zarezerwowac)|Poz_reg_id/BRAK/BLAD</returns>
        protected internal string StworzPozycjeMM(int doksp_id, int art_id, int nr_magazynu, decimal ilosc, decimal cena, int nr_stawki_vat,
            int uzyt_id, bool juzZarezerwowane, PgSqlConnection conn)
        {
            int poz_id = 0;

            try
            {
                // The article's regeneration_id decides whether a paired regeneration position is
                // created; it is used only when SprawdzKontroleReg reports that regeneration
                // control is on.
                PgSqlCommand comm_reg = new PgSqlCommand("select regeneracja_id from artykul where art_id=" + art_id.ToString(), conn);
                object reg_id = comm_reg.ExecuteScalar();

                var svsprzedaz = new SVSprzedaz();
                bool kontrola_reg = svsprzedaz.SprawdzKontroleReg(conn);

                int art_id_reg = 0;
                if (reg_id.IsNotEmpty() & kontrola_reg)
                    art_id_reg = Convert.ToInt32(reg_id);

                PgSqlCommand comm = null;
                if (!juzZarezerwowane)
                {
                    // FOR UPDATE locks the stock row until the transaction ends, so concurrent
                    // reservations for the same article and warehouse wait rather than both seeing
                    // the same free quantity.
                    string strSQL = @"select stan_calkowity, stan_rezerwacji, stan_wz from magazyn
													where nr_magazynu=:nr and art_id=:aid for update";
                    comm = new PgSqlCommand(strSQL, conn);
                    comm.Parameters.AddWithValue("nr", nr_magazynu);
                    comm.Parameters.AddWithValue("aid", art_id);
                    DbDataReader dr = comm.ExecuteReader();

                    // The stock row for this article and warehouse is read as the first row; its
                    // three figures decide how much can be reserved.
                    dr.Read();
                    decimal stan_total = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_calkowity")).ToString());
                    decimal stan_rezerw = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_rezerwacji")).ToString());
                    decimal stan_wz = decimal.Parse(dr.GetValue(dr.GetOrdinal("stan_wz")).ToString());
                    dr.Close();

                    // Free quantity is total minus reserved minus issued, e.g. 10 - 3 - 2 = 5.
                    decimal dostepna_ilosc = stan_total - stan_rezerw - stan_wz;

                    // With nothing free the method returns before any position is created or any
                    // reservation is changed.
                    if (dostepna_ilosc <= 0)
                        return "BRAK|0|0";

                    // A request above the free quantity is cut down to it, e.g. asking for 8 with
                    // 5 free reserves and creates 5, and the result carries 5.
                    if (dostepna_ilosc < ilosc)
                        ilosc = dostepna_ilosc;

                    // This command is kept in comm and reused below for the regeneration article,
                    // with only the aid value changed.
                    strSQL = @"update magazyn set stan_rezerwacji=stan_rezerwacji + :ilosc where nr_magazynu=:nrm and art_id=:aid";

                    comm = new PgSqlCommand(strSQL, conn);
                    comm.Parameters.AddWithValue("aid", art_id);
                    comm.Parameters.AddWithValue("nrm", nr_magazynu);
                    comm.Parameters.AddWithValue("ilosc", ilosc);
                    comm.ExecuteNonQuery();
                }

                // The position is created with the possibly reduced quantity, so the position and
                // the reservation always match.
                poz_id = this.UtworzNowaPozycje(-1, art_id, -1, ilosc, decimal.Zero, cena,
                    nr_stawki_vat, decimal.Zero, 'T', decimal.Zero, DateTime.MinValue, -1,
                    uzyt_id, doksp_id, 'O', 'A', "", 'W', nr_magazynu, decimal.Zero, conn);

                int poz_id_reg = 0;
                if (art_id_reg > 0)
                {
                    // The regeneration position is priced at the regeneration article's FIFO
                    // purchase price in the same warehouse, not at the given cena.
                    PgSqlCommand comm_mag = new PgSqlCommand("select cena_zakupu_fifo from magazyn where art_id=:aid and nr_magazynu=:nrmag", conn);
                    comm_mag.Parameters.AddWithValue("aid", art_id_reg);
                    comm_mag.Parameters.AddWithValue("nrmag", nr_magazynu);
                    decimal c_zakupu_reg = Convert.ToDecimal(comm_mag.ExecuteScalar());

                    // Uses the same quantity, VAT rate, document and warehouse as the main
                    // position.
                    poz_id_reg = this.UtworzNowaPozycje(-1, art_id_reg, -1, ilosc, decimal.Zero, c_zakupu_reg,
                        nr_stawki_vat, decimal.Zero, 'T', decimal.Zero, DateTime.MinValue, -1,
                        uzyt_id, doksp_id, 'O', 'A', "", 'W', nr_magazynu, decimal.Zero, conn);

                    // oznacz pozycje regeneracji na pozycji
                    svsprzedaz.OznaczRegIdNaPozycji(poz_id, poz_id_reg, conn);

                    // comm only holds the reservation update when the stock check ran, which is
                    // the same condition tested here. The regeneration article's stock is not
                    // checked before its reservation is raised.
                    if (!juzZarezerwowane)
                    {
                        comm.Parameters["aid"].Value = art_id_reg;
                        comm.ExecuteNonQuery();
                    }
                }

                // Result format is poz_id|ilosc|poz_reg_id, e.g. "5012|5|5013", or "5012|5|0" when
                // there is no regeneration position.
                return poz_id.ToString() + "|" + ilosc.ToString() +
                    "|" + poz_id_reg.ToString();
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("StworzPozycjeMM", "Doksp_id = " + doksp_id.ToString(), ex);

                // Errors are logged and turned into "BLAD|0|0" rather than rethrown, so callers
                // must check the string to roll back.
                return "BLAD|0|0";
            }
        }

        /// <summary>
        /// Usuwa pozycje MM
        /// </summary>
        /// <param name="listaPozycji">Lista format: "poz_id|art_id|ilosc"</param>
        /// <param name="nr_magazynu">Numer magazynu</param>
        /// <returns>true - ok/false - blad</returns>
        public bool UsunPozycjeMM(string[] listaPozycji, int nr_magazynu)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // Commits only when every entry was processed; a false result rolls back all
                // deletions and reservation changes.
                PgSqlTransaction trans = conn.BeginTransaction();
                bool result = UsunPozycjeMM(listaPozycji, nr_magazynu, conn);
                if (result)
                    trans.Commit();
                else
                    trans.Rollback();

                return result;
            }
        }

        private bool UsunPozycjeMM(string[] listaPozycji, int nr_magazynu, PgSqlConnection conn)
        {
            try
            {
                int poz_id = 0;
                int art_id = 0;
                decimal ilosc = 0;

                SVSprzedaz sv = new SVSprzedaz();
                bool kontrola_reg = sv.SprawdzKontroleReg(conn);

                // The quantity released comes from the caller's entry, not from the stored
                // position, so the entry must carry the reserved amount.
                PgSqlCommand comm = new PgSqlCommand(@"update magazyn set stan_rezerwacji = stan_rezerwacji - :ilosc where art_id = :aid and nr_magazynu = :nrm", conn);
                comm.Parameters.Add("aid", PgSqlType.Int);
                comm.Parameters.Add("ilosc", PgSqlType.Double);
                comm.Parameters.AddWithValue("nrm", nr_magazynu);

                // Finds the regeneration position linked through reg_id together with its article
                // and quantity; no row means no regeneration position.
                PgSqlCommand comm_reg = new PgSqlCommand(
                    @"select p.reg_id, preg.art_id, preg.ilosc from pozycja p, pozycja preg where p.poz_id=:pozid and p.reg_id=preg.poz_id ", conn);
                comm_reg.Parameters.Add("pozid", PgSqlType.Int);

                foreach (string s in listaPozycji)
                {
                    string[] sp = s.Split('|');
                    // Entry format is poz_id|art_id|ilosc, e.g. "5012|77|5" removes position 5012
                    // and releases 5 units of article 77.
                    poz_id = int.Parse(sp[0]);
                    art_id = int.Parse(sp[1]);
                    ilosc = sp[2].ToDecimal();

                    int poz_reg_id = 0;
                    int art_id_reg = 0;
                    decimal ilosc_reg = 0;

                    comm_reg.Parameters["pozid"].Value = poz_id;
                    PgSqlDataReader dr1 = comm_reg.ExecuteReader();
                    // The regeneration data is taken only when regeneration control is on, so with
                    // control off the regeneration position is left in place.
                    if (dr1.HasRows & kontrola_reg)
                    {
                        dr1.Read();
                        poz_reg_id = (int)dr1.GetDecimal(0);
                        art_id_reg = (int)dr1.GetDecimal(1);
                        ilosc_reg = dr1.GetDecimal(2);
                    }

                    // The reader is closed before any further command runs on the same connection.
                    dr1.Close();

                    // Deletes the position with its remarks and source rows before its reservation
                    // is released.
                    this.UsunPozycje(poz_id, conn);

                    // A log entry with a fresh Exception object records each removal; it is not an
                    // error.
                    new SVLog().ZapiszBlad("Upz - UsunPozycjeMM",
                        String.Format("poz_id = {0}, art_id = {1}, ilosc = {2}, nr_mag = {3}, data = {4}", poz_id, art_id, ilosc, nr_magazynu, DateTime.Now), new Exception());

                    comm.Parameters["aid"].Value = art_id;
                    comm.Parameters["ilosc"].Value = ilosc;
                    comm.Parameters["nrm"].Value = nr_magazynu;
                    comm.ExecuteNonQuery();

                    // The regeneration position is removed too, and its own stored quantity is
                    // released for the regeneration article.
                    if (poz_reg_id > 0)
                    {
                        this.UsunPozycje(poz_reg_id, conn);
                        // This log entry repeats the main position's values, not the regeneration
                        // position's.
                        new SVLog().ZapiszBlad("Upz - UsunPozycjeMM",
                        String.Format("poz_id = {0}, art_id = {1}, ilosc = {2}, nr_mag = {3}, data = {4}", poz_id, art_id, ilosc, nr_magazynu, DateTime.Now), new Exception());

                        comm.Parameters["aid"].Value = art_id_reg;
                        comm.Parameters["ilosc"].Value = ilosc_reg;
                        comm.Parameters["nrm"].Value = nr_magazynu;
                        comm.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("UsunPozycjeMM", "", ex);

                // Any failure is logged and reported as false, leaving rollback to the caller.
                return false;
            }
        }

        /// <summary>
        /// Edits an MM position by removing it and creating a new one in one transaction; on
        /// success poz_id is replaced with the new position's id.
        /// </summary>
        public bool EdytujPozycjeMM(int doksp_id, ref int poz_id, int art_id, int nr_magazynu, decimal ilosc_przed, decimal ilosc_po,
                    decimal cena, int nr_stawki_vat, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    // The old quantity is released first, so it counts as free stock when the new
                    // quantity is reserved, e.g. editing 5 to 7 frees 5 and then needs 7 free.
                    bool result = UsunPozycjeMM(new string[] { poz_id.ToString() + "|" + art_id.ToString() + "|" + ilosc_przed.ToString() }, nr_magazynu, conn);
                    if (result == false)
                    {
                        trans.Rollback();
                        return false;
                    }

                    // The new quantity may be cut down to the free stock; only the new id is read
                    // from the result.
                    string s = StworzPozycjeMM(doksp_id, art_id, nr_magazynu, ilosc_po, cena, nr_stawki_vat, uzyt_id, conn);
                    if (s.IndexOf("BRAK") != -1 || s.IndexOf("BLAD") != -1)
                    {
                        trans.Rollback();
                        return false;
                    }
                    // poz_id is changed only here, after both steps succeed, so on failure the
                    // caller keeps the old id.
                    poz_id = s.Split('|')[0].ToInt();

                    trans.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("EdytujPozycjeMM", "Poz_id = " + poz_id.ToString(), ex);

                    return false;
                }
            }
        }

        /// <summary>
        /// Opens its own connection for the read; no transaction is used.
        /// </summary>
        public DataTable ZaladujPozycje(int poz_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                return ZaladujPozycje(poz_id, conn);
            }
        }

        /// <summary>
        /// Returns the position's row with its sale document, user, stock and article data. Left
        /// joins keep the row when there is no sale document, user, stock row or remark, but the
        /// article join in the WHERE clause drops a position whose article is missing. A missing
        /// position gives an empty table.
        /// </summary>
        internal DataTable ZaladujPozycje(int poz_id, PgSqlConnection conn)
        {
            // The query repeats pozycja_uwagi rows if an item has more than one remark.
            PgSqlDataAdapter da = new PgSqlDataAdapter(@"select 
                                    p.*,
                                    dsp.status as status_sp,  
                                    coalesce(ilosc_przed,0) as ilosc_przed_korekta,
                                    coalesce(cena_przed,0) as cena_przed_korekta, 
                                    dsp.numer as numer_sp,
									a.prefiks, 
	                                a.indeks, 
                                    a.nazwa, 
                                    a.rodzaj as rodzaj_art, 
                                    a.nr_dostawcy, 
                                    u.nazwisko_imie, 
                                    pu.uwagi, 
                                    0 as cena_zakupu, 
                                    a.taryfa_celna, 
                                    a.kod_kraju,
									a.nr_jednostki_miary,
									a.nr_oryginalu,
									a.podstawowa_cena_zbytu,
									a.nr_waluty_zbytu,
									a.tylko_faktura,
									m.stan_calkowity,
									m.stan_rezerwacji,
									m.stan_wz
							from 
                                    pozycja p left outer join dokument_sp dsp on p.doksp_id=dsp.doksp_id
									left outer join uzytkownik u on p.uzyt_id=u.uzyt_id
                                    LEFT JOIN MAGAZYN m ON p.ART_ID = m.ART_ID and m.nr_magazynu = p.nr_magazynu_poz
									left outer join pozycja_uwagi pu on p.poz_id=pu.poz_id,
									artykul a
						    where 
                                    p.art_id=a.art_id 
									and p.poz_id=" + poz_id.ToString(), conn);
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// Przywraca pozycje nowej sprzedazy bazujacej na wydaniu zewnetrznym WZ
        /// </summary>
        /// <param name="poz_id">Id pozycji</param>
        /// <param name="cena">Cena</param>
        /// <param name="vat">Stawka</param>
        /// <param name="rabat">Rabat</param>
        /// <param name="ilosc">Ilosc</param>
        /// <param name="nazwa">Nazwa pozycji</param>
        /// <param name="sztywna_cena">T - tak/N - nie</param>
        /// <param name="docelowo">docelowo</param>
        /// <param name="uzyt_id">Id uzytkownika</param>
        /// <param name="sposob_podsumowania">Sposob podsumowania</param>
        /// <param name="automat">Czy zapis jest wykonywany automatycznie podczas robienia dokumentu</param>        
        /// <returns>-1 = blad, liczba ujemna rozna od -1 = id istniejacej (zbyt podobnej) pozycji, liczba dodatnia = cos poszlo nie tak (brak na stanie) - BRAK M1 !!</returns>
        public int UpdatePozycjiNaWz(int poz_id, decimal cena, decimal vat, decimal rabat,
            decimal ilosc, string nazwa, char sztywna_cena, char docelowo,
            int uzyt_id, int sposob_podsumowania, int filia_id, bool automat, out LokalizacjaZwroty[] listaLokalizacjaZwrot)
        {
            // Set before anything else so the out parameter is assigned even if the connection or
            // transaction cannot be opened.
            listaLokalizacjaZwrot = null;

            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();

                try
                {
                    // Delegates to the full overload with fixed values for the extra parameters,
                    // inside this method's transaction.
                    int ID_Nowej = UpdatePozycjiNaWz(poz_id, cena, vat, rabat, ilosc, nazwa, sztywna_cena, docelowo, uzyt_id,
                        sposob_podsumowania, filia_id, true, false, decimal.Zero, automat, false, out listaLokalizacjaZwrot, conn);
                    trans.Commit();

                    return ID_Nowej;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("UpdatePozycjiNaWz", "poz_id=" + poz_id.ToString(), ex);

                    // Any exception rolls back and returns -1, which the documented return values
                    // define as an error.
                    return -1;
                }
            }
        }

    }
}
