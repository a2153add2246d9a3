/*
 * Manages edit locks on document rows in PostgreSQL, edits their header fields, and deletes
 * documents with their positions either softly or permanently. Public methods open their own
 * connection through GetConnectionPostG and start a transaction. They then hand the work to an
 * overload that takes the PgSqlConnection, and commit or roll back based on its result. Internal
 * and connection-taking methods leave the transaction to the caller. A lock is held by writing the
 * user id into edycja_id and released by setting it back to null, so a caller that locks must
 * later call ZwolnijDokumentDoEdycji. Edits read the current row first, compare it with the new
 * values and pass a list of "column=new|old" strings to SVHistoria.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVDokument:SVDBManager
    {

        #region DokumentyBlokada

        /// <summary>
        /// Runs the lock in its own transaction, and the string from the connection overload
        /// decides the outcome. An empty string commits the new edycja_id. Any other value (the
        /// holder's name or "ADMINISTRATOR") rolls it back. Exceptions from the queries are not
        /// caught here and reach the caller.
        /// </summary>
        public string ZablokujDokumentDoEdycji(int dok_id, string rodzaj, int uzyt_id)
        {

            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {

                PgSqlTransaction trans = polaczenie.BeginTransaction();
                string result = ZablokujDokumentDoEdycji(dok_id, rodzaj, uzyt_id, polaczenie);


                if (!string.IsNullOrEmpty(result))
                    trans.Rollback();
                else
                    trans.Commit();

                return result;
            }

        }

        /// <summary>
        /// Returns one of three results: the name of the user already holding the lock,
        /// "ADMINISTRATOR" when the update touched no row, or an empty string when the lock was
        /// taken for uzyt_id. Example: document 40 with edycja_id 7 returns user 7's nazwisko_imie
        /// even when uzyt_id is also 7, because the holder is never compared with the caller.
        /// </summary>
        public string ZablokujDokumentDoEdycji(int dok_id, string rodzaj, int uzyt_id, PgSqlConnection conn)
        {
            
            // The join on edycja_id only yields a row when the document is already locked. An
            // unlocked document (edycja_id null) gives no row, so ExecuteScalar returns null and
            // the method goes on to take the lock.
            string query = "select nazwisko_imie from uzytkownik u, dokument_sp d " +
                                        "where u.uzyt_id=d.edycja_id and doksp_id=:dokspid  for update";

            // The query text goes through SkorygujZapytanie with rodzaj before the command is
            // built. Every later query on this document kind in the lock and release methods is
            // handled the same way.
            query = SkorygujZapytanie(rodzaj, query);
            PgSqlCommand dodawanie = new PgSqlCommand(query, conn);
            dodawanie.Parameters.AddWithValue("dokspid", dok_id);

            object result = dodawanie.ExecuteScalar();

            // A null result and an empty name both count as not locked; only a non-empty name
            // stops the method here.
            if (result != null && !(String.IsNullOrEmpty(result.ToString())))
                return result.ToString();
            else
            {
     
                query = "update dokument_sp set edycja_id= :uzytid where doksp_id= :dokid";
                query = SkorygujZapytanie(rodzaj, query);
                PgSqlCommand zablokuj = new PgSqlCommand(query, conn);
                zablokuj.Parameters.AddWithValue("uzytid", uzyt_id);
                zablokuj.Parameters.AddWithValue("dokid", dok_id);

                // Zero affected rows means no row matched dok_id after correction. The caller gets
                // this as the "ADMINISTRATOR" text rather than as an exception.
                if (zablokuj.ExecuteNonQuery() == 0)
                    return "ADMINISTRATOR";
                else
                    return string.Empty;
            }

        }

        /// <summary>
        /// Release entry point for callers without a connection. Any exception is logged with the
        /// document and user ids and then swallowed, so the caller gets no signal of failure.
        /// </summary>
        public void ZwolnijDokumentDoEdycji(int dok_id, string rodzaj, bool zaloguj, int uzyt_id)
        {
            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {
                try
                {
                    this.ZwolnijDokumentDoEdycji(dok_id, rodzaj, zaloguj, uzyt_id, polaczenie);
                }
                catch (Exception ex)
                {
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("ZwolnijDokumentDoEdycji w SVDokument", string.Format("dokumentId: {0}, uzytkownikId: {1} ", dok_id, uzyt_id), ex);
                }
            }
        }

        /// <summary>
        /// Clears edycja_id without checking who holds the lock, so any uzyt_id can release any
        /// document. When zaloguj is set, it then reads the document number and issue date and
        /// writes an informational entry through SVLog.ZapiszBlad with a null exception. Runs on
        /// the caller's connection and transaction.
        /// </summary>
        internal void ZwolnijDokumentDoEdycji(int dok_id, string rodzaj, bool zaloguj, int uzyt_id, PgSqlConnection conn)
        {
            string query = "update dokument_sp set edycja_id=null where doksp_id=:dokspid";
            query = SkorygujZapytanie(rodzaj, query);
            PgSqlCommand odblokuj = new PgSqlCommand(query, conn);
            odblokuj.Parameters.AddWithValue("dokspid", dok_id);
            odblokuj.ExecuteNonQuery();

            if (zaloguj)
            {

                // Runs after the update on the same connection. If the row is missing, Read finds
                // nothing and GetValue throws; the public overload logs that exception.
                query = "select numer, data_wystawienia from dokument_sp where doksp_id=" + dok_id;
                query = SkorygujZapytanie(rodzaj, query);
                DbDataReader rd = new PgSqlCommand(query, conn).ExecuteReader();
                rd.Read();
                string numer = rd.GetValue(rd.GetOrdinal("numer")).ToString();
                string data = rd.GetValue(rd.GetOrdinal("data_wystawienia")).ToString();
                rd.Close();

                SVLog svlog = new SVLog();
                // Picks the id label for the log line. The default is doksp_id, dokmag_id is used
                // when SprawdzMagSp accepts rodzaj, and "@" gives zbiorcza_id; "@" is checked
                // last, so it wins. Example: rodzaj "@", dok_id 12, uzyt_id 3 gives
                // "zbiorcza_id=12, uzyt_id=3, numer=..., data_wystawienia=...".
                string tekstPodpowiedzi = "doksp_id=";
                if (SVDBManager.SprawdzMagSp(rodzaj))
                    tekstPodpowiedzi = "dokmag_id=";

                if (rodzaj == "@")
                    tekstPodpowiedzi = "zbiorcza_id=";
                
                svlog.ZapiszBlad("INFO: ZwolnijDokumentDoEdycji", tekstPodpowiedzi + dok_id.ToString() + ", uzyt_id=" + uzyt_id.ToString() + ", numer=" + numer + ", data_wystawienia=" + data, null);

            }
        }

        /// <summary>
        /// Deletes a document on the caller's connection and transaction. With permanentnie, the
        /// document and position rows are removed. Otherwise both get status 'S', and the previous
        /// document status is saved to history. z_pozycjami decides whether positions and their
        /// remarks are touched at all. Any exception is logged and rethrown so the caller can roll
        /// back.
        /// </summary>
        internal void SkasujDokument(int dok_id, bool mag_sp, bool permanentnie, bool z_pozycjami, int uzyt_id, PgSqlConnection conn)
        {
            string query = "";
            string query_2="";
            string statusQuery = string.Empty; 
            // Position remarks are deleted outright even in the soft status 'S' mode, because this
            // query has no update variant.
            string usunPozycjeUwagi = "delete from pozycja_uwagi where poz_id in (select poz_id from pozycja where doksp_id=" + dok_id.ToString() + ")";

            if (permanentnie)
            {
                query = "delete from dokument_sp where doksp_id=" + dok_id.ToString();
                query_2 = "delete from pozycja where doksp_id=" + dok_id.ToString();
            }
            else
            {
                query = "update dokument_sp set status='S' where doksp_id=" + dok_id.ToString();
                query_2="update pozycja set status='S' where doksp_id=" + dok_id.ToString();
                // Only the soft path reads the previous status; the permanent path leaves
                // statusQuery empty and never executes it.
                statusQuery = "SELECT status FROM dokument_sp WHERE doksp_id=:dok_id";
            }

            // For warehouse documents, all four queries are corrected with the fixed kind "W"
            // rather than a kind passed by the caller.
            if (mag_sp)
            {
                query = SkorygujZapytanie("W", query);
                query_2 = SkorygujZapytanie("W", query_2);
                statusQuery = SkorygujZapytanie("W", statusQuery);
                usunPozycjeUwagi = SkorygujZapytanie("W", usunPozycjeUwagi);
            }

            try
            {
                string statusDoAnulowania = string.Empty;
                if (!permanentnie)
                {
                    PgSqlCommand statusCommand = new PgSqlCommand(statusQuery, conn);
                    statusCommand.Parameters.AddWithValue("dok_id", dok_id);
                    // If the document row is missing, the status stays empty and history later
                    // records "status=S|".
                    using (PgSqlDataReader rd = statusCommand.ExecuteReader())
                    {
                        if (rd.Read())
                        {
                            statusDoAnulowania = rd.GetValue(0).ToString();
                        }
                    }
                }

                // Remarks go first because their subquery finds poz_id values through pozycja;
                // removing positions first would leave those remarks unmatched. Positions are
                // handled before the document row itself.
                if (z_pozycjami)
                {
                    PgSqlCommand usunPozycje = new PgSqlCommand(usunPozycjeUwagi, conn);
                    usunPozycje.ExecuteNonQuery();

                    PgSqlCommand dodaj1 = new PgSqlCommand(query_2, conn);
                    dodaj1.ExecuteNonQuery();
                }

                PgSqlCommand dodawanie = new PgSqlCommand(query, conn);
                dodawanie.ExecuteNonQuery();


                if(!permanentnie)
                {
                    SVHistoria svhist = new SVHistoria();
                    // Records under DOKUMENT_MAG or DOKUMENT_SP with the status read before the
                    // update; for example, a document with status "Z" produces "status=S|Z". This
                    // ZapiszWHistorii overload is called without the connection, unlike the one in
                    // the edit methods.
                    svhist.ZapiszWHistorii(uzyt_id, mag_sp ? "DOKUMENT_MAG" : "DOKUMENT_SP", dok_id, new List<string>{"status=S|" + statusDoAnulowania});

                }

            }
            catch (Exception ex)
            {
                SVLog svlog = new SVLog();
                svlog.ZapiszBlad("SkasujDokument", "dok_id=" + dok_id.ToString(), ex);
                throw;
            }
        }

        /// <summary>
        /// Removes positions and their remarks from every warehouse document of kind 'O' whose
        /// id_powiazanej equals dokmagId. Remarks are deleted before positions, for the same
        /// subquery reason as in SkasujDokument. Runs on the caller's connection with no
        /// transaction of its own, so if the second command fails the first stays applied unless
        /// the caller rolls back.
        /// </summary>
        public void SkasujPozycjeOczekujace(PgSqlConnection polaczenie, int dokmagId)
        {
            const string usunPozycjeUwagiQuery = "delete from pozycja_uwagi where poz_id in (select poz_id from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id and rodzaj = 'O' and id_powiazanej = :dokmagId)";
            const string usunPozycjeQuery = @"delete from pozycja where poz_id in ( select poz_id from pozycja p join dokument_mag d on d.dokmag_id = p.dokmag_id and rodzaj = 'O' and id_powiazanej = :dokmagId)";

            using (PgSqlCommand usunPozycjeUwagiCommand = new PgSqlCommand(usunPozycjeUwagiQuery, polaczenie))
            {
                usunPozycjeUwagiCommand.Parameters.Add("dokmagId", dokmagId);
                usunPozycjeUwagiCommand.ExecuteNonQuery();
            }

            using (PgSqlCommand usunPozycjeCommand = new PgSqlCommand(usunPozycjeQuery, polaczenie))
            {
                usunPozycjeCommand.Parameters.Add("dokmagId", dokmagId);
                usunPozycjeCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Updates header fields of a sales document in one transaction and returns 1 on success.
        /// It returns 0 when the cash document removal reported 0, and -1 after rollback and
        /// logging on any error. Sentinels mean leave unchanged: -1 for nr_sposobu_platnosci and
        /// tytul_korekty_id, DateTime.MinValue for the dates, and an empty string for tytul_korekty
        /// and pochodzenie_kor. A changed payment method can rebuild settlements and remove
        /// payments, and a changed skonto triggers a new document summary.
        /// </summary>
        public int EdytujDokumentSp(int doksp_id, decimal skonto, int nr_sposobu_platnosci,
                                    DateTime termin_platnosci, string uwagi, char drukowanie_uwag,
                                    int uzyt_id, int nr_faktora, int tytul_korekty_id, string nr_fak_dostawcy,
                                    DateTime data_transakcji, int sposob_podsumowania, char pomijany_rotacja, string tytul_korekty,
                                    string pochodzenie_kor, bool usun_splaty, bool pominRozliczenia)
        {

            // Starts at 1 and drops to 0 only in the cash-document branch below.
            int result = 1;
            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {
                PgSqlTransaction trans = polaczenie.BeginTransaction();
                try
                {
                    #region fasadeQuery
                    // Each optional column adds its SET fragment only when its argument is not the
                    // sentinel. The matching parameter is added later under the same condition, so
                    // a fragment and its parameter must always change together.
                    string tp = ",termin_platnosci=:tp ";
                    if (termin_platnosci == DateTime.MinValue) tp = "";
                    string tkid = ",tytul_korekty_id=:tkid ";
                    if (tytul_korekty_id == -1) tkid = "";
                    string tk = ",tytul_korekty=:tk ";
                    if (tytul_korekty == "") tk = "";
                    string nrp = ",nr_sposobu_platnosci=:nrp ";
                    if (nr_sposobu_platnosci == -1) nrp = "";
                    string dt = ",data_transakcji =:dt ";
                    if (data_transakcji == DateTime.MinValue) dt = "";
                    string query_poch = "";
                    if (pochodzenie_kor != "")
                        query_poch = ", pochodzenie_korekty=:poch ";
                    #endregion

                    // The row is loaded before the update and is the old side of every comparison,
                    // including the settlement and skonto checks made after ExecuteNonQuery.
                    // Rows[0] throws for an unknown id, which ends in the -1 path.
                    PgSqlDataAdapter da_1 = new PgSqlDataAdapter("select * from dokument_sp where doksp_id=" + doksp_id.ToString(), polaczenie);
                    DataSet ds = new DataSet();
                    da_1.Fill(ds);
                    DataRow myRow = ds.Tables[0].Rows[0];

                    PgSqlCommand dodawanie = new PgSqlCommand("update dokument_sp set skonto=:skonto, uwagi=:uwagi, drukowanie_uwag=:dru, nr_faktora=:nrf, \r\n" +
                                                                                        "nr_fakt_dostawcy = :nrfd, pomijany_rotacja=:rot " +
                                                                                        tp + tkid + tk + nrp + dt + query_poch + " where doksp_id=:dspid", polaczenie);

                    List<string> zmiany = new List<string>();

                    dodawanie.Parameters.AddWithValue("dspid", doksp_id);
                    dodawanie.Parameters.AddWithValue("skonto", skonto);

                    dodawanie.Parameters.AddWithValue("rot", pomijany_rotacja);
                    // Compares only the first character of the stored text with the char argument;
                    // an empty stored value throws and rolls the edit back.
                    if (myRow["pomijany_rotacja"].ToString()[0] != pomijany_rotacja)
                        zmiany.Add("pomijany_rotacja=" + pomijany_rotacja + "|" + myRow["pomijany_rotacja"].ToString());

                    if (decimal.Parse(myRow["skonto"].ToString()) != skonto)
                        zmiany.Add("skonto=" + skonto.ToString() + "|" + myRow["skonto"].ToString());

                    if (nr_sposobu_platnosci != -1)
                    {
                        dodawanie.Parameters.AddWithValue("nrp", nr_sposobu_platnosci);
                        if (myRow["nr_sposobu_platnosci"].ToString() != nr_sposobu_platnosci.ToString())
                            zmiany.Add("nr_sposobu_platnosci=" + nr_sposobu_platnosci.ToString() + "|" + myRow["nr_sposobu_platnosci"].ToString());
                    }

                    if (termin_platnosci != DateTime.MinValue)
                    {
                        dodawanie.Parameters.AddWithValue("tp", termin_platnosci);
                        if (myRow["termin_platnosci"].ToString() != termin_platnosci.ToString())
                            zmiany.Add("termin_platnosci=" + termin_platnosci.ToString() + "|" + myRow["termin_platnosci"].ToString());
                    }

                    if (data_transakcji != DateTime.MinValue)
                    {
                        dodawanie.Parameters.AddWithValue("dt", data_transakcji);
                        if (myRow["data_transakcji"].ToString() != data_transakcji.ToString())
                            zmiany.Add("data_transakcji=" + data_transakcji.ToString() + "|" + myRow["data_transakcji"].ToString());
                    }

                    dodawanie.Parameters.Add("uwagi", uwagi);
                    if (myRow["uwagi"].ToString() != uwagi.ToString())
                        zmiany.Add("uwagi=" + uwagi.ToString() + "|" + myRow["uwagi"].ToString());

                    dodawanie.Parameters.AddWithValue("dru", drukowanie_uwag);
                    if (myRow["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString())
                        zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + myRow["drukowanie_uwag"].ToString().ToString());


                    // A nr_faktora of zero or below is written as null. The history check below
                    // uses ZwrocNrFaktora on the old row. So a stored null with new value 5 is
                    // recorded as "nr_faktora=5|null", while a stored null with new value 0
                    // records nothing.
                    if (nr_faktora > 0)
                        dodawanie.Parameters.AddWithValue("nrf", nr_faktora);
                    else
                        dodawanie.Parameters.AddWithValue("nrf", null);

                    if (SVDBManager.ZwrocNrFaktora(myRow) > 0)
                    {
                        if (myRow["nr_faktora"].ToString() != nr_faktora.ToString())
                            zmiany.Add("nr_faktora=" + nr_faktora + "|" + myRow["nr_faktora"].ToString());
                    }
                    else if (nr_faktora != 0)
                        zmiany.Add("nr_faktora=" + nr_faktora + "|null");


                    dodawanie.Parameters.AddWithValue("nrfd", nr_fak_dostawcy);
                    if (myRow["nr_fakt_dostawcy"].ToString() != nr_fak_dostawcy)
                        zmiany.Add("nr_fakt_dostawcy=" + nr_fak_dostawcy + "|" + myRow["nr_fakt_dostawcy"].ToString());

                    if (tytul_korekty_id != -1)
                    {
                        dodawanie.Parameters.AddWithValue("tkid", tytul_korekty_id);
                        if (myRow["tytul_korekty_id"].ToString() != tytul_korekty_id.ToString())
                            zmiany.Add("tytul_korekty_id=" + tytul_korekty_id + "|" + myRow["tytul_korekty_id"].ToString());
                    }

                    if (tytul_korekty != "")
                    {
                        dodawanie.Parameters.AddWithValue("tk", tytul_korekty);
                        if (myRow["tytul_korekty"].ToString() != tytul_korekty)
                            zmiany.Add("tytul_korekty=" + tytul_korekty + "|" + myRow["tytul_korekty"].ToString());
                    }
                    if (pochodzenie_kor != "")
                    {
                        dodawanie.Parameters.AddWithValue("poch", pochodzenie_kor);
                        if (myRow["pochodzenie_korekty"].ToString() != pochodzenie_kor)
                            zmiany.Add("pochodzenie_korekty=" + pochodzenie_kor + "|" + myRow["pochodzenie_korekty"].ToString());
                    }

                    int znak = int.Parse(myRow["znacznik"].ToString());
                    dodawanie.ExecuteNonQuery();


                    // Settlement work runs only when all of these hold: a payment method was
                    // passed and differs from the stored one, the kind is not "R", the status is
                    // not "Z", and pominRozliczenia is false. When AktualizujSposobPlatnosci
                    // returns 0, StworzDokumentRozliczenia is called instead. All calls share
                    // polaczenie and so join this transaction.
                    if (nr_sposobu_platnosci != -1 && myRow["nr_sposobu_platnosci"].ToString() != nr_sposobu_platnosci.ToString()
                        && myRow["rodzaj"].ToString() != "R" && myRow["status"].ToString() != "Z" && !pominRozliczenia)
                    {

                        SVWierzytelnosc svw = new SVWierzytelnosc();

                        if (svw.AktualizujSposobPlatnosci(doksp_id, myRow["rodzaj"].ToString(), nr_sposobu_platnosci, polaczenie) == 0)
                            svw.StworzDokumentRozliczenia(doksp_id, myRow["rodzaj"].ToString(), uzyt_id, polaczenie);

                        if (usun_splaty)
                        {
                            SVKasa svk = new SVKasa();

                            // A result of -1 aborts the whole edit through the catch block. A
                            // result of 0 continues but makes the method return 0 instead of 1. A
                            // false from UsunSplatyDokumentu also aborts.
                            int wynik = svk.UsunDokumentKasowyPoDokspId(doksp_id, uzyt_id, polaczenie);

                            if (wynik == -1)
                                throw new Exception("Błąd kasowania dokumentu kasowego");
                            else if (wynik == 0)
                                result = 0;

                            if (!svw.UsunSplatyDokumentu(doksp_id, polaczenie))
                                throw new Exception("Błąd kasowania spłaty dokumentu");
                        }


                    }

                    // Called on every edit, whether or not the payment method changed.
                    SVWierzytelnosc svw1 = new SVWierzytelnosc();
                    svw1.EdytujDaneRozliczenia(0, doksp_id, 0, polaczenie);

                    // Again compares against the pre-update row, so the summary runs only when the
                    // discount actually changed, using the caller's sposob_podsumowania.
                    if (decimal.Parse(myRow["skonto"].ToString()) != skonto) {

                        SVSprzedaz svs = new SVSprzedaz();
                        svs.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, polaczenie);

                    }


                    // History is written last, inside the transaction; an empty zmiany list is
                    // still passed on.
                    SVHistoria svhist = new SVHistoria();
                    svhist.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, polaczenie);


                    trans.Commit();
                   

                    return result;
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("EdytujDokumentSp", "doksp_id=" + doksp_id.ToString(), e);
                    return -1;
                }

            }

        }

        /// <summary>
        /// Sets only nr_sposobu_platnosci in its own transaction and returns 1, or -1 after
        /// rollback and logging. Unlike EdytujDokumentSp, it writes no history and leaves
        /// settlements, payments and summaries alone.
        /// </summary>
        public int EdytujSposobPlatnosciWDokumentSp(int doksp_id, int nr_sposobu_platnosci)
        {

            int result = 1;
            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {
                PgSqlTransaction trans = polaczenie.BeginTransaction();
                try
                {
                    
                    PgSqlCommand dodawanie = new PgSqlCommand("update dokument_sp set nr_sposobu_platnosci=:nr_sposobu_platnosci where doksp_id=:dokspid", polaczenie);

                    List<string> zmiany = new List<string>();

                    dodawanie.Parameters.AddWithValue("dokspid", doksp_id);
                    dodawanie.Parameters.AddWithValue("nr_sposobu_platnosci", nr_sposobu_platnosci);
                    
                    dodawanie.ExecuteNonQuery();
                    trans.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("EdytujSposobPlatnosciWDokumentSp", "doksp_id=" + doksp_id.ToString(), e);
                    return -1;
                }

            }

        }

    

    
        /// <summary>
        /// Overwrites the header of a delivery document on the caller's connection and transaction,
        /// writing every column on each call; only idtab and the optional rodzaj vary. Change
        /// entries go to history afterwards. Exceptions are not caught here and reach the caller.
        /// </summary>
        internal void EdytujDokumentDostawy(int doksp_id, int kontr_id, DateTime dataTrans, int nr_waluty, decimal kurs,
                                decimal netto, decimal vat, int nr_sposobu_platnosci, DateTime termin_platnosci,
                                string uwagi, char drukowanie_uwag, int uzyt_id, string numer_fakDost, int id_tabeli_kursu, 
                                decimal wartosc, string kontr_skrot, PgSqlConnection conn, char? rodzaj_pz = null)
        {
            PgSqlDataAdapter da_1 = new PgSqlDataAdapter("select d.* from dokument_sp d where d.doksp_id=" + doksp_id.ToString(), conn);
            DataSet ds = new DataSet();
            da_1.Fill(ds);
            DataRow myRow = ds.Tables[0].Rows[0];

            string rodzajWiel = string.Empty;
            // The fragment ends with a comma so it can sit before kontr_skrot. When rodzaj_pz is
            // null the fragment is empty and the SET list stays valid.
            if(rodzaj_pz.HasValue)
                rodzajWiel = "rodzaj = :rodzaj_pz,";

            

            PgSqlCommand dodawanie = new PgSqlCommand(
            @"update dokument_sp set 
                kontr_id = :kid,
                data_transakcji = :dataTrans, 
                nr_waluty = :waluta,
                kurs = :kurs,
                netto = :netto, 
                vat = :vat,
                nr_sposobu_platnosci = :nrPlatnosc,
                termin_platnosci = :terminPlat,
                uwagi = :uwagi,
                drukowanie_uwag = :druk_uwagi,
                nr_fakt_dostawcy = :numerFak, 
                id_tabeli_kursu = :idtab,
                wartosc_faktury = :wart,
                " + rodzajWiel + @"
                kontr_skrot = :kontr_skrot
                where doksp_id=:dspid", conn);

            List<string> zmiany = new List<string>();
            dodawanie.Parameters.AddWithValue("dspid", doksp_id);
            dodawanie.Parameters.AddWithValue("kontr_skrot", kontr_skrot);

            dodawanie.Parameters.AddWithValue("kid", kontr_id);
            if (myRow["kontr_id"].ToString() != kontr_id.ToString())
                zmiany.Add("kontr_id=" + kontr_id.ToString() + "|" + myRow["kontr_id"].ToString());

            dodawanie.Parameters.AddWithValue("dataTrans", dataTrans);
            if (myRow["data_transakcji"].ToString() != dataTrans.ToString())
                zmiany.Add("data_transakcji=" + dataTrans.ToString() + "|" + myRow["data_transakcji"].ToString());

            dodawanie.Parameters.AddWithValue("waluta", nr_waluty);
            if (myRow["nr_waluty"].ToString() != nr_waluty.ToString())
                zmiany.Add("nr_waluty=" + nr_waluty.ToString() + "|" + myRow["nr_waluty"].ToString());

            dodawanie.Parameters.AddWithValue("kurs", kurs);
            if (myRow["kurs"].ToString() != kurs.ToString())
                zmiany.Add("kurs=" + kurs.ToString() + "|" + myRow["kurs"].ToString());

            dodawanie.Parameters.AddWithValue("netto", netto);
            if (myRow["netto"].ToString() != netto.ToString())
                zmiany.Add("netto=" + netto.ToString() + "|" + myRow["netto"].ToString());

            dodawanie.Parameters.AddWithValue("vat", vat);
            if (decimal.Parse(myRow["vat"].ToString()) != vat)
                zmiany.Add("vat=" + vat.ToString() + "|" + myRow["vat"].ToString());

            dodawanie.Parameters.AddWithValue("nrPlatnosc", nr_sposobu_platnosci);
            // This entry records only the new payment method, without the "|old" part used by the
            // other entries.
            if (myRow["nr_sposobu_platnosci"].ToString() != nr_sposobu_platnosci.ToString())
                zmiany.Add("nr_sposobu_platnosci=" + nr_sposobu_platnosci.ToString());

            dodawanie.Parameters.AddWithValue("terminPlat", termin_platnosci);
            if (myRow["termin_platnosci"].ToString() != termin_platnosci.ToString())
                zmiany.Add("termin_platnosci=" + termin_platnosci.ToString() + "|" + myRow["termin_platnosci"].ToString());

            dodawanie.Parameters.AddWithValue("uwagi", uwagi);
            if (myRow["uwagi"].ToString() != uwagi)
                zmiany.Add("uwagi=" + uwagi + "|" + myRow["uwagi"].ToString());

            dodawanie.Parameters.AddWithValue("druk_uwagi", drukowanie_uwag);
            if (myRow["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString())
                zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + myRow["drukowanie_uwag"].ToString());

            dodawanie.Parameters.AddWithValue("numerFak", numer_fakDost);
            // Recorded under the key numerFak, not under the column name nr_fakt_dostawcy.
            if (myRow["nr_fakt_dostawcy"].ToString() != numer_fakDost)
                zmiany.Add("numerFak=" + numer_fakDost + "|" + myRow["nr_fakt_dostawcy"].ToString());

            // An id of 0 or below is stored as null.
            if (id_tabeli_kursu > 0) dodawanie.Parameters.AddWithValue("idtab", id_tabeli_kursu);
            else dodawanie.Parameters.AddWithValue("idtab", DBNull.Value);

            // Skips the entry when the stored value is null and the new id is 0, since both leave
            // the column null. Example: stored null with new 0 records nothing, while stored 3
            // with new 0 records "id_tabeli_kursu=0|3".
            if (!(myRow.IsNull("id_tabeli_kursu") && id_tabeli_kursu == 0))
                if (myRow["id_tabeli_kursu"].ToString() != id_tabeli_kursu.ToString()) zmiany.Add("id_tabeli_kursu=" + id_tabeli_kursu.ToString() + "|" + myRow["id_tabeli_kursu"].ToString());

            dodawanie.Parameters.AddWithValue("wart", wartosc);
            if (myRow["wartosc_faktury"].ToString() != wartosc.ToString())
                zmiany.Add("wartosc=" + wartosc.ToString() + "|" + myRow["wartosc_faktury"].ToString());

            if(rodzaj_pz.HasValue)
            {
                dodawanie.Parameters.AddWithValue("rodzaj_pz", rodzaj_pz);
                if (myRow["rodzaj"].ToString() != rodzaj_pz.ToString())
                    zmiany.Add("rodzaj=" + rodzaj_pz.ToString() + "|" + myRow["rodzaj"].ToString());
            }

            // kontr_skrot is written but never compared, so changes to it do not appear in
            // history.
            dodawanie.ExecuteNonQuery();

            SVHistoria svhist = new SVHistoria();
            svhist.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, conn);

        }

        

        #endregion DokumentyBlokada


        #region DokumentyWZ

        /// <summary>
        /// Forwards to the full overload with czyOdbiorOsobisty set to false.
        /// </summary>
        public bool EdytujDokumentWZ(int dokmag_id, string uwagi, char drukowanie_uwag,
                                    int uzyt_id, string docelowo, char zbiorcze_wydanie, string autoFA, string czy_wz_komisowa, int priorytetId)
        {
            return EdytujDokumentWZ(dokmag_id, uwagi, drukowanie_uwag, uzyt_id, docelowo, zbiorcze_wydanie, autoFA, false, czy_wz_komisowa, priorytetId);
        }
        
        /// <summary>
        /// Applies the edit through EdytujDokumentWZ_Polaczenie, then re-summarises the document
        /// with PodsumujDokument using CLOgolne.SposobPodsumowania, both on one connection and
        /// transaction. Returns true after commit. Any exception rolls back both steps, is logged,
        /// and yields false.
        /// </summary>
        public bool EdytujDokumentWZ(int dokmag_id, string uwagi, char drukowanie_uwag,
                                    int uzyt_id, string docelowo, char zbiorcze_wydanie, string autoFA, bool czyOdbiorOsobisty, string czy_wz_komisowa, int priorytetId)
        {

            SVSprzedaz svs = new SVSprzedaz();
            
            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {
                PgSqlTransaction trans = polaczenie.BeginTransaction();

                try
                {

                    EdytujDokumentWZ_Polaczenie(dokmag_id, uwagi, drukowanie_uwag,
                                                uzyt_id, docelowo, zbiorcze_wydanie, autoFA, czyOdbiorOsobisty, czy_wz_komisowa, priorytetId,
                                                polaczenie);

                    // Runs after the edit in the same transaction, so it works on the edited but
                    // not yet committed values.
                    svs.PodsumujDokument(dokmag_id, true, (int)CLOgolne.SposobPodsumowania, true, uzyt_id, polaczenie);
                    
                    trans.Commit();
                    return true;

                }

                catch (Exception e)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("EdytujDokumentWZ", "dokmag_id=" + dokmag_id.ToString(), e);
                    return false;
                }
            }

        }

        /// <summary>
        /// Follows the same edit, summarise and commit pattern as EdytujDokumentWZ, for the variant
        /// that also takes route, delivery and special flags. It returns true on success and false
        /// after rollback and logging. Its log entry uses the name "EdytujDokumentWZ".
        /// </summary>
        public bool EdytujDokumentMagazynowyWKoszyku(int dokmag_id, string uwagi, char drukowanie_uwag,
                                    int uzyt_id, string docelowo, bool specjalna, char zbiorcze_wydanie, string autoFA, bool czyOdbiorOsobisty, string czy_wz_komisowa, int priorytetId, string trasaOdbior, int dostawaId, int trasaId)
        {
            SVSprzedaz svs = new SVSprzedaz();

            using (PgSqlConnection polaczenie = base.GetConnectionPostG())
            {
                PgSqlTransaction trans = polaczenie.BeginTransaction();

                try
                {

                    EdytujDokumentMagazynowyWKoszyku(dokmag_id, uwagi, drukowanie_uwag, uzyt_id, docelowo, specjalna, zbiorcze_wydanie, autoFA, czyOdbiorOsobisty, czy_wz_komisowa, priorytetId, trasaOdbior, dostawaId, trasaId, polaczenie);

                    svs.PodsumujDokument(dokmag_id, true, (int)CLOgolne.SposobPodsumowania, true, uzyt_id, polaczenie);

                    trans.Commit();
                    return true;

                }
                catch (Exception e)
                {
                    trans.Rollback();
                    SVLog svlog = new SVLog();
                    svlog.ZapiszBlad("EdytujDokumentWZ", "dokmag_id=" + dokmag_id.ToString(), e);
                    return false;
                }

            }
        }
        #endregion DokumentyWZ
    }
}
