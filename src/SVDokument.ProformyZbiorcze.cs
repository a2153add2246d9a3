/*
 * Updates sales documents (dokument_sp), their warehouse parts (dokument_mag) and collective
 * corrections (korekta_zbiorcza) in PostgreSQL, and records each change in the history. Most
 * public methods open their own connection and start a transaction. They run their updates and
 * write history entries in the form "field=new|old". On success they commit and return true; on an
 * exception they roll back, log through SVLog and return false. Private helpers take the caller's
 * connection, so their commands run inside the caller's transaction. GenerujZbiorczaRynek wraps a
 * list of invoice ids in a DataSet for GenerujZbiorczaInternal, which creates the collective
 * header, issues and links a correction per invoice, totals them and creates the settlement
 * record.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using SelroTro.Ogolne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {
        #region DokumentySp

        /// <summary>
        /// Resets the fiscalised flag of one sales document to 'N'. The history entry always
        /// records the previous value as 'T' without reading it, and true is returned even when no
        /// row has that id.
        /// </summary>
        public bool DefiskalizujDokument(int doksp_id, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    string qry = "update dokument_sp set zafiskalizowany='N' where doksp_id=" + doksp_id.ToString();
                    PgSqlCommand cmd = new PgSqlCommand(qry, conn);
                    cmd.ExecuteNonQuery();
                    SVHistoria sh = new SVHistoria();
                    List<string> zmiany = new List<string>();
                    zmiany.Add("zafiskalizowany=N|T");
                    // Unlike most history calls in this file, this one is not given conn.
                    sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    logg.ZapiszBlad("DefiskalizujDokument", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Overwrites the remarks of one sales document with a parameterised update. There is no
        /// transaction and no history entry, and true is returned even if no row matched.
        /// </summary>
        public bool ZapiszUwagi(int doksp_id, string uwagi)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set uwagi=:uwagi where doksp_id=:dokspid", conn);
                    cmd.Parameters.AddWithValue("uwagi", uwagi);
                    cmd.Parameters.AddWithValue("dokspid", doksp_id);
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (Exception ex)
                {
                    SVLog logg = new SVLog();
                    logg.ZapiszBlad("ZapiszUwagi", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// dok_id is read in one of two ways. When mag_sp is true it is a dokmag_id, and the sales
        /// document is found through pozycja. Otherwise it is the doksp_id itself. The deadline is
        /// changed only when its date part differs from the stored one.
        /// </summary>
        public bool AktualizujTerminPlatnosci(int dok_id, bool mag_sp, DateTime termin_Plat, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    int doksp_id = 0;
                    object obj;
                    if (mag_sp)
                    {
                        string qry = "select ds.doksp_id from dokument_sp ds, pozycja poz " +
                                          "where ds.doksp_id = poz.doksp_id and poz.dokmag_id = " + dok_id.ToString();
                        PgSqlCommand cmd = new PgSqlCommand(qry, conn);
                        obj = cmd.ExecuteScalar();
                        // When no position links the warehouse document, doksp_id stays 0 and the
                        // later queries look up document 0.
                        if (obj != null) { doksp_id = int.Parse(obj.ToString()); }
                    }
                    else { doksp_id = dok_id; }

                    string qry2 = "select termin_platnosci from dokument_sp where doksp_id = " + doksp_id.ToString();
                    PgSqlCommand cmd2 = new PgSqlCommand(qry2, conn);
                    obj = cmd2.ExecuteScalar();
                    // With no stored deadline the old value stays DateTime.MinValue, so any real
                    // date counts as a change.
                    DateTime data_dok_old = DateTime.MinValue;
                    if (obj != null) { data_dok_old = DateTime.Parse(obj.ToString()); }
                    // Only dates are compared, so 2024-03-01 10:00 and 2024-03-01 00:00 count as
                    // equal. Nothing has been written at this point, so returning without Commit
                    // leaves the data unchanged.
                    if (data_dok_old.Date == termin_Plat.Date) { return true; }

                    SVWierzytelnosc swie = new SVWierzytelnosc();
                    // Runs on the same connection before the deadline is updated, so it shares
                    // this transaction and is undone with it on failure.
                    swie.EdytujDaneRozliczenia(0, doksp_id, 0, conn);

                    PgSqlCommand cmd3 = new PgSqlCommand("update dokument_sp set termin_platnosci =:termin where doksp_id=:dokspid", conn);
                    // Only the date part is stored, but the history text below uses
                    // termin_Plat.ToString() with its time, so the two can differ.
                    cmd3.Parameters.AddWithValue("termin", termin_Plat.Date);
                    cmd3.Parameters.AddWithValue("dokspid", doksp_id);
                    cmd3.ExecuteNonQuery();

                    SVHistoria sh = new SVHistoria();
                    List<string> zmiany = new List<string>();
                    zmiany.Add("termin_platnosci=" + termin_Plat.ToString() + "|" + data_dok_old.ToString());
                    sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    // The logged id is dok_id as passed, which is a dokmag_id when mag_sp is true.
                    logg.ZapiszBlad("AktualizujTerminPlatnosciPZ", "doksp_id=" + dok_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Saves the editable header fields of a proforma and recalculates its totals. A draft
        /// (status 'Z') with no positions is deleted instead. A draft that has positions gets a new
        /// number of kind '6' and status 'W'.
        /// </summary>
        public bool ZapiszProforme(int doksp_id, string uwagi, string drukowanie_uwag, decimal skonto, int uzyt_id, int filia_id, int kontr_id, int sposob_podsumowania)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    PgSqlDataAdapter pda = new PgSqlDataAdapter("select * from dokument_sp where doksp_id=" + doksp_id.ToString(), conn);
                    DataSet ds = new DataSet();
                    pda.Fill(ds);
                    // A missing document is treated as success; nothing has been written, so the
                    // commit is empty.
                    if (ds.Tables[0].Rows.Count == 0) { trans.Commit(); return true; }
                    string status_old = ds.Tables[0].Rows[0]["status"].ToString();
                    string uwagi_old = ds.Tables[0].Rows[0]["uwagi"].ToString();
                    string drukowanie_uw_old = ds.Tables[0].Rows[0]["drukowanie_uwag"].ToString();
                    string numer_old = ds.Tables[0].Rows[0]["numer"].ToString();
                    string skonto_old = ds.Tables[0].Rows[0]["skonto"].ToString();
                    string kontr_id_old = ds.Tables[0].Rows[0]["kontr_id"].ToString();

                    string numer_new = "";
                    if (status_old == "Z")
                    {
                        // jeżeli dokument nie ma podpiętych pozycji
                        int ilosc = new PgSqlCommand("delete from dokument_sp d where d.doksp_id=" + doksp_id.ToString() +
                             " and not exists (select * from pozycja p where p.doksp_id=d.doksp_id)", conn).ExecuteNonQuery();
                        // A non-zero count means the empty draft was deleted, so there is nothing
                        // left to update. PobierzNumer below runs only when the delete removed
                        // nothing.
                        if (ilosc != 0) { trans.Commit(); return true; }

                        numer_new = PobierzNumer('6', filia_id, conn);
                    }
                    string aktualizacja_nr = "";
                    // The number and status fragments are added to the SQL only when they apply,
                    // so the parameter list must match. The numer parameter is added just when
                    // this fragment is present.
                    if (numer_new != "") { aktualizacja_nr = ", numer=:numer"; }

                    string st_doc = "";
                    if (status_old == "Z") { st_doc = ", status='W' "; }

                    PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set drukowanie_uwag=:drukuwag, uwagi=:uwagi," +
                                 "skonto=:skonto, kontr_id=:kid " + aktualizacja_nr + st_doc + " where doksp_id=" + doksp_id.ToString(), conn);
                    cmd.Parameters.AddWithValue("drukuwag", drukowanie_uwag);
                    cmd.Parameters.AddWithValue("uwagi", uwagi);
                    cmd.Parameters.AddWithValue("skonto", skonto);
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                    if (numer_new != "") { cmd.Parameters.AddWithValue("numer", numer_new); }
                    cmd.ExecuteNonQuery();

                    List<string> zmiany = new List<string>();
                    if (numer_new != "") { zmiany.Add("numer=" + numer_new + "|" + numer_old); }
                    if (status_old == "Z") { zmiany.Add("status=W|Z"); }
                    if (drukowanie_uw_old != drukowanie_uwag) { zmiany.Add("drukowanie_uwag=" + drukowanie_uwag + "|" + drukowanie_uw_old); }
                    if (uwagi_old != uwagi) { zmiany.Add("uwagi=" + uwagi + "|" + uwagi_old); }
                    // The old skonto and kontr_id are parsed back from text, so an empty (NULL)
                    // value there makes Parse throw and the whole save is rolled back.
                    if (decimal.Parse(skonto_old) != skonto) { zmiany.Add("skonto=" + skonto.ToString() + "|" + skonto_old); }
                    if (int.Parse(kontr_id_old) != kontr_id) { zmiany.Add("kontr_id=" + kontr_id.ToString() + "|" + kontr_id_old); }
                    SVHistoria sh = new SVHistoria();
                    sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, conn);

                    SVSprzedaz sp = new SVSprzedaz();
                    // Totals are recomputed on the same connection after the header update, so
                    // they see the new skonto and contractor.
                    sp.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    logg.ZapiszBlad("ZapiszProforme", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }

        }
        /// <summary>
        /// Marks the document and every one of its positions with status 'S' in one transaction.
        /// The history records the previous status as 'O' whatever it really was.
        /// </summary>
        public bool SkasujProformePlus(int doksp_id, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    string qry = "update dokument_sp set status='S' where doksp_id=" + doksp_id.ToString();
                    new PgSqlCommand(qry, conn).ExecuteNonQuery();
                    qry = "update pozycja set status='S' where doksp_id=" + doksp_id.ToString();
                    new PgSqlCommand(qry, conn).ExecuteNonQuery();

                    List<string> zmiany = new List<string>();
                    zmiany.Add("status=S|O");
                    SVHistoria sh = new SVHistoria();
                    sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, zmiany, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    logg.ZapiszBlad("SkasujProformePlus", "doksp_id=" + doksp_id.ToString(), ex);
                    return false;
                }
            }
        }


        #endregion

        #region DokumentMag

        /// <summary>
        /// dokpz_id is a dokmag_id. The method first finds the sales document that its positions
        /// belong to. Remarks, print flag and supplier invoice number are then copied to every
        /// warehouse document sharing that sales document. Sentinels leave fields untouched:
        /// DateTime.MinValue for termin_platnosci or data_transakcji, and -1 for
        /// nr_sposobu_platnosci. Such fields are left out of both the SQL and the history.
        /// </summary>
        public bool EdytujDokumentPZ(int dokpz_id, int nr_sposobu_platnosci, DateTime termin_platnosci, string uwagi, char drukowanie_uwag, string nr_fak_dostawcy,
                                                DateTime data_transakcji, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    string qry = @"select dsp.doksp_id, dm.dokmag_id from dokument_sp dsp, pozycja p, 
                                                dokument_mag dm where dsp.doksp_id=p.doksp_id and p.dokmag_id=dm.dokmag_id 
                                                  and p.dokmag_id=" + dokpz_id.ToString();
                    int doksp_id = 0;
                    // ExecuteScalar takes the first matching row; all positions of one warehouse
                    // document are expected to point to the same sales document.
                    doksp_id = PBExtensions.ToInt(new PgSqlCommand(qry, conn).ExecuteScalar());

                    // jeżeli dokument dotyczy przychodu księgowego to sumowanie na wszystkie czesci PZ
                    PgSqlDataReader pdr = new PgSqlCommand("select distinct dm.dokmag_id from pozycja p, dokument_mag dm " +
                        "where p.dokmag_id=dm.dokmag_id and p.doksp_id=" + doksp_id.ToString(), conn).ExecuteReader();
                    while (pdr.Read())
                    {
                        // The id comes back from the reader as a decimal and is converted to int
                        // before being passed on.
                        int dokpzid = Convert.ToInt32(pdr.GetDecimal(0));
                        ZmianyNaPzCzesc(dokpzid, uwagi, drukowanie_uwag, nr_fak_dostawcy, uzyt_id, conn);
                    }

                    PgSqlCommand cmd = new PgSqlCommand("select * from dokument_sp where doksp_id=:dspid", conn);
                    cmd.Parameters.AddWithValue("dspid", doksp_id);
                    PgSqlDataAdapter pda = new PgSqlDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    pda.Fill(ds);
                    // Rows[0] throws when no sales document was found, which ends in the catch
                    // block and a rollback.
                    DataRow drOld = ds.Tables[0].Rows[0];

                    string termin_plat = ",termin_platnosci=:tp ";
                    if (termin_platnosci == DateTime.MinValue) { termin_plat = ""; }
                    string nr_sposobu_pl = ",nr_sposobu_platnosci=:nrp ";
                    if (nr_sposobu_platnosci == -1) { nr_sposobu_pl = ""; }
                    string data_tr = ",data_transakcji = :dt ";
                    if (data_transakcji == DateTime.MinValue) { data_tr = ""; }
                    // nr_fakt_dostawcy is always written; the other three columns appear only when
                    // their sentinel is not set, and each added fragment has its parameter bound
                    // below.
                    cmd = new PgSqlCommand("update dokument_sp set nr_fakt_dostawcy = :nrfd " + termin_plat + nr_sposobu_pl + data_tr + "where doksp_id=:dsid", conn);

                    List<string> zmiany = new List<string>();
                    int doksp_idPom = doksp_id;
                    cmd.Parameters.AddWithValue("dsid", doksp_idPom);
                    cmd.Parameters.AddWithValue("nrfd", nr_fak_dostawcy);
                    bool czy_zmiana_w_dostawie = false;
                    if (drOld["nr_fakt_dostawcy"].ToString() != nr_fak_dostawcy)
                    {
                        zmiany.Add("nr_fakt_dostawcy=" + nr_fak_dostawcy.ToString() + "|" + drOld["nr_fakt_dostawcy"].ToString());
                        czy_zmiana_w_dostawie = true;
                    }
                    if (nr_sposobu_platnosci != -1)
                    {
                        cmd.Parameters.AddWithValue("nrp", nr_sposobu_platnosci);
                        if (drOld["nr_sposobu_platnosci"].ToString() != nr_sposobu_platnosci.ToString()) { zmiany.Add("nr_sposobu_platnosci=" + nr_sposobu_platnosci.ToString() + "|" + drOld["nr_sposobu_platnosci"].ToString()); }
                    }
                    bool czy_zmiana = false;
                    if (termin_platnosci != DateTime.MinValue)
                    {
                        cmd.Parameters.AddWithValue("tp", termin_platnosci);
                        // The stored value and the new one are compared as text, so a difference
                        // in time or format also counts as a change and sets czy_zmiana.
                        if (drOld["termin_platnosci"].ToString() != termin_platnosci.ToString()) { zmiany.Add("termin_platnosci=" + termin_platnosci.ToString() + "|" + drOld["termin_platnosci"].ToString()); czy_zmiana = true; }
                    }
                    if (data_transakcji != DateTime.MinValue)
                    {
                        cmd.Parameters.AddWithValue("dt", data_transakcji);
                        if (drOld["data_transakcji"].ToString() != data_transakcji.ToString()) { zmiany.Add("data_transakcji=" + data_transakcji.ToString() + "|" + drOld["data_transakcji"].ToString()); }
                    }
                    cmd.ExecuteNonQuery();
                    // A changed payment method is passed to AktualizujSposobPlatnosci. When that
                    // call returns 0, StworzDokumentRozliczenia is called for the same document
                    // and rodzaj.
                    if (nr_sposobu_platnosci != -1 && drOld["nr_sposobu_platnosci"].ToString() != nr_sposobu_platnosci.ToString())
                    {
                        SVWierzytelnosc sw = new SVWierzytelnosc();
                        if (sw.AktualizujSposobPlatnosci(doksp_idPom, drOld["rodzaj"].ToString(), nr_sposobu_platnosci, conn) == 0)
                        {
                            sw.StworzDokumentRozliczenia(doksp_idPom, drOld["rodzaj"].ToString(), uzyt_id, conn);
                        }

                    }

                    // EdytujDaneRozliczenia runs only when the supplier invoice number or the
                    // deadline changed. A change of payment method or transaction date alone does
                    // not trigger it.
                    if (czy_zmiana_w_dostawie || czy_zmiana)
                    {
                        SVWierzytelnosc sw = new SVWierzytelnosc();
                        sw.EdytujDaneRozliczenia(0, doksp_idPom, 0, conn);
                    }

                    SVHistoria sh = new SVHistoria();
                    sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_idPom, zmiany, conn);
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    logg.ZapiszBlad("EdytujDokumentPZ", "dokmag_id = " + dokpz_id.ToString(), ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Updates one warehouse document with the caller's connection and no transaction or catch
        /// of its own. Any exception, including Rows[0] on a missing row, reaches EdytujDokumentPZ
        /// and rolls back the whole edit.
        /// </summary>
        private void ZmianyNaPzCzesc(int dokpz_id, string uwagi, char drukowanie_uwag, string nr_fak_dostawcy, int uzyt_id, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand("select * from dokument_mag where dokmag_id = :dmid", conn);
            cmd.Parameters.AddWithValue("dmid", dokpz_id);
            PgSqlDataAdapter pda = new PgSqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            pda.Fill(ds);
            DataRow drOld = ds.Tables[0].Rows[0];

            cmd = new PgSqlCommand("update dokument_mag set uwagi=:uwagi, drukowanie_uwag=:dru, nr_fakt_dostawcy = :nrfd \r\n" +
                                                           "where dokmag_id=:dmid", conn);
            List<string> zmiany = new List<string>();
            cmd.Parameters.AddWithValue("dmid", dokpz_id);
            cmd.Parameters.AddWithValue("uwagi", uwagi);
            // All three columns are always written, but only those whose text differs from the
            // stored value go into the history.
            if (drOld["uwagi"].ToString() != uwagi.ToString()) { zmiany.Add("uwagi=" + uwagi.ToString() + "|" + drOld["uwagi"].ToString()); }
            cmd.Parameters.AddWithValue("dru", drukowanie_uwag);
            if (drOld["drukowanie_uwag"].ToString() != drukowanie_uwag.ToString()) { zmiany.Add("drukowanie_uwag=" + drukowanie_uwag.ToString() + "|" + drOld["drukowanie_uwag"].ToString()); }
            cmd.Parameters.AddWithValue("nrfd", nr_fak_dostawcy);
            if (drOld["nr_fakt_dostawcy"].ToString() != nr_fak_dostawcy) { zmiany.Add("nr_fakt_dostawcy=" + nr_fak_dostawcy.ToString() + "|" + drOld["nr_fakt_dostawcy"].ToString()); }
            cmd.ExecuteNonQuery();
            SVHistoria sh = new SVHistoria();
            sh.ZapiszWHistorii(uzyt_id, "DOKUMENT_MAG", dokpz_id, zmiany, conn);
        }


        #endregion

        /// <summary>
        /// Moves every position from doksp_id_old to doksp_id_new and sets their docelowo to
        /// rodzaj_new. It then recomputes both documents and writes one history entry per position.
        /// Finally it calls AnalizujPodpieciePozycji for each distinct warehouse document involved.
        /// </summary>
        public bool ZmienDokumentFakturaParagon(int doksp_id_old, int doksp_id_new, string rodzaj_new, int sposob_podsumowania, int uzyt_id)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                // The positions are read before the move to keep their old docelowo for the
                // history. This read and the command set-up are outside the try, so an exception
                // here leaves the method instead of returning false.
                PgSqlDataAdapter pda = new PgSqlDataAdapter("select dokmag_id, poz_id, docelowo from pozycja where doksp_id=" + doksp_id_old.ToString(), conn);
                DataSet ds = new DataSet();
                pda.Fill(ds);
                PgSqlCommand cmd = new PgSqlCommand("update pozycja set docelowo=:docelowo, doksp_id=" + doksp_id_new.ToString() + " where doksp_id=" + doksp_id_old.ToString(), conn);
                cmd.Parameters.AddWithValue("docelowo", rodzaj_new);

                PgSqlTransaction trans = conn.BeginTransaction();
                try
                {
                    cmd.ExecuteNonQuery();

                    SVPozycje sp = new SVPozycje();
                    SVSprzedaz sv = new SVSprzedaz();
                    sv.PodsumujDokument(doksp_id_new, false, sposob_podsumowania, uzyt_id, conn);
                    // The old document is recomputed after it has lost its positions, and the new
                    // one after gaining them.
                    sv.PodsumujDokument(doksp_id_old, false, sposob_podsumowania, uzyt_id, conn);

                    List<int> ldokmag = new List<int>();
                    SVHistoria sh = new SVHistoria();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // Collects each dokmag_id once. Positions 1, 2 and 3 with dokmag 7, 7 and
                        // 9 give the list [7, 9].
                        if (!ldokmag.Contains(int.Parse(dr["dokmag_id"].ToString()))) { ldokmag.Add(int.Parse(dr["dokmag_id"].ToString())); }
                        List<string> zmiany = new List<string>();
                        zmiany.Add("docelowo=" + rodzaj_new + "|" + dr["docelowo"].ToString());
                        // This history call is not given conn.
                        sh.ZapiszWHistorii(uzyt_id, "POZYCJA", int.Parse(dr["poz_id"].ToString()), zmiany);
                    }
                    foreach (int dokmag_id in ldokmag)
                    {
                        sp.AnalizujPodpieciePozycji(dokmag_id, 0, conn);
                    }

                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    SVLog logg = new SVLog();
                    // The log entry has no id context, only the exception.
                    logg.ZapiszBlad("ZmienDokumentFakturaParagon", "", ex);
                    return false;
                }
            }
        }

        #region Korekty zbiorcze

        /// <summary>
        /// Puts each id from lista_kor into a one-column DataSet, the shape GenerujZbiorczaInternal
        /// reads, and calls it with skonterm false. Duplicate ids are kept, so the same invoice
        /// would be passed to WystawKorekte twice. An empty list still creates a header with zero
        /// totals and returns true.
        /// </summary>
        public bool GenerujZbiorczaRynek(int kontr_id, int sposob_podsumowania, int uzyt_id, int filia_id, int nr_waluty, int[] lista_kor,
                                                          int nrSposobuPlatnosci, decimal wartoscKasy, bool korektyZbiorcze,
                                                          out LokalizacjaZwroty[] listaLokalizajceZwroty, out decimal wartoscPln, out int dokspIdFkz, out string numerFkz)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("doksp_id", typeof(int));
                ds.Tables.Add(dt);
                foreach (int id in lista_kor)
                {
                    DataRow dr = dt.NewRow();
                    dr["doksp_id"] = id;
                    dt.Rows.Add(dr);
                }
                // Marks the added rows as unchanged. The internal method only reads them.
                ds.AcceptChanges();
                return GenerujZbiorczaInternal(kontr_id, sposob_podsumowania, uzyt_id, filia_id, nr_waluty, conn, ds, false, nrSposobuPlatnosci, wartoscKasy, out listaLokalizajceZwroty, out wartoscPln, out dokspIdFkz, out numerFkz, korektyZbiorcze);
            }
        }

        /// <summary>
        /// Creates one collective correction for a contractor. It issues a correction per input
        /// document and stamps each with the new zbiorcza_id. It then sums those corrections into
        /// the header and creates its settlement record, all in one transaction.
        /// </summary>
        private bool GenerujZbiorczaInternal(int kontr_id, int sposob_podsumowania, int uzyt_id, int filia_id, int nr_waluty, PgSqlConnection conn, DataSet ds, bool skonterm,
          int nrSposobuPlatnosci, decimal wartoscKasy, out LokalizacjaZwroty[] listaLokalizajceZwroty, out decimal wartoscPln, out int dokspIdFKZ, out string numerFkz, bool korektyZbiorcze)
        {
            // Outputs are reset first so they have defined values on every return path.
            listaLokalizajceZwroty = null;
            wartoscPln = 0;
            dokspIdFKZ = 0;
            numerFkz = "";
            SVKontrahent skontr = new SVKontrahent();
            DataTable dtk = skontr.ZaladujKontrahenta(kontr_id);
            SVKursyWalut svwal = new SVKursyWalut();
            svwal.ZwrocWaluteDomyslna(conn);

            // One update command is prepared and its two parameters are refilled for each
            // correction in the loop.
            PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set zbiorcza_id=:zbid where doksp_id=:did", conn);
            cmd.Parameters.AddWithValue("zbid", PgSqlType.Int);
            cmd.Parameters.Add("did", PgSqlType.Int);

            PgSqlTransaction trans = conn.BeginTransaction();

            SVSprzedaz sp = new SVSprzedaz();
            DataRow drSkont = dtk.Rows[0];
            string skrot = drSkont["skrot"].ToString();
            int nr_sposobu_platnosci = nrSposobuPlatnosci;  // bo wyzej moze zostalo dokonane przypisane
            int nr_faktury = SVDBManager.ZwrocNrFaktora(drSkont);
            // The deadline is counted from now using the contractor's term settings. An empty
            // rodzaj_terminu_platnosci makes [0] throw, and this happens before the try, so it is
            // not caught here.
            DateTime termin = this.WyznaczDatePlatnosci(DateTime.Now, drSkont["rodzaj_terminu_platnosci"].ToString()[0],
                int.Parse(drSkont["miesiac_platnosci"].ToString()), int.Parse(drSkont["dzien_platnosci"].ToString()),
                int.Parse(drSkont["termin_platnosci"].ToString()));

            try
            {
                // The header is created before the loop because its id must be written into each
                // correction.
                int zb_id = UtworzNowyDokumentKorektaZb(kontr_id, skrot, nr_waluty, nr_sposobu_platnosci, termin, uzyt_id, nr_faktury,
                  filia_id, skonterm, drSkont["rodzaj_kraj"].ToString()[0], out numerFkz, conn);
                dokspIdFKZ = zb_id;

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    LokalizacjaZwroty[] listaLokalizajceZwrotyPom;
                    // Each call puts the id of the correction WystawKorekte just created into
                    // dokspIdFKZ, so the update below links that correction, not the input
                    // invoice, to the collective document; after the loop it is set back to zb_id.
                    string korekta_id = sp.WystawKorekte(int.Parse(dr["doksp_id"].ToString()), sposob_podsumowania, 0, "", out dokspIdFKZ, true, out listaLokalizajceZwrotyPom, korektyZbiorcze, conn);
                    // An empty id from WystawKorekte means that correction failed. The rollback
                    // also removes the header and any corrections already linked.
                    if (korekta_id == "")
                    {
                        trans.Rollback(); listaLokalizajceZwroty = null;
                        return false;
                    }
                    cmd.Parameters["zbid"].Value = zb_id;
                    cmd.Parameters["did"].Value = dokspIdFKZ;
                    cmd.ExecuteNonQuery();
                }
                // Restores the header id that the loop overwrote, so the caller receives the
                // collective document.
                dokspIdFKZ = zb_id;

                // For each original invoice, rate and exchange rate, this sums the value change of
                // its positions (after minus before). For a 'K' article on an invoice issued
                // before DataSkontaREG, skonto is ignored. Otherwise the price is first reduced by
                // skonto% and rounded. Example: cena 10.00, skonto 2, ilosc 3, ilosc_przed 5 gives
                // 9.80*3 - 9.80*5 = -19.60. At 23% VAT that is -4.51; at kurs 4.30 it is -84.28
                // netto_pln and -19.39 vat_pln.
                PgSqlDataAdapter pda = new PgSqlDataAdapter("select id_powiazanego, procent_vat, wart_netto as netto,\r\n" +
                                 " round(wart_netto*procent_vat/100,2) as vat,\r\n" +
                                 "	round(wart_netto*kurs,2) as netto_pln, \r\n" +
                                 " round(round(wart_netto*procent_vat/100,2)*kurs,2) as vat_pln,\r\n" +
                                 " round(wart_netto*kurs,2) +  round(round(wart_netto*procent_vat/100,2)*kurs,2) as brutto_pln,\r\n" +
                                 " kurs\r\n" +
                                 "	from\r\n" +
                                 "		(select d.id_powiazanego, d.kurs, sv.procent_vat,\r\n" +
                                 "				sum( case when a.rodzaj='K' and dfa.data_wystawienia < :data then\r\n" +
                                 "                              round(p.cena*p.ilosc,2) - round(p.cena_przed*p.ilosc_przed,2)\r\n" +
                                 "                            else\r\n" +
                                 "                              round(round(p.cena*(1-d.skonto/100),2)*p.ilosc,2) - round(round(p.cena_przed*(1-d.skonto/100),2)*p.ilosc_przed,2) end ) as wart_netto\r\n" +
                                 "      	from pozycja p, dokument_sp d, dokument_sp dfa, artykul a, s_stawka_vat sv\r\n" +
                                 "							where  \r\n" +
                                 "							d.zbiorcza_id = :zbid \r\n" +
                                 "                                and d.doksp_id=p.doksp_id\r\n" +
                                 "                                and p.art_id=a.art_id\r\n" +
                                 "                                and p.nr_stawki_vat=sv.nr_stawki_vat\r\n" +
                                 "								and d.id_powiazanego=dfa.doksp_id\r\n" +
                                 "							group by d.id_powiazanego, d.kurs, procent_vat) g", conn);
                pda.SelectCommand.Parameters.AddWithValue("zbid", zb_id);
                pda.SelectCommand.Parameters.AddWithValue("data", SVDBManager.DataSkontaREG);
                DataSet ds1 = new DataSet();
                pda.Fill(ds1);
                decimal netto = 0;
                decimal vat = 0;
                decimal nettopln = 0;
                decimal vatpln = 0;
                // Header totals are the sums of the already rounded group amounts, so they can
                // differ by cents from rounding the grand total once.
                foreach (DataRow dr in ds1.Tables[0].Rows)
                {
                    netto += decimal.Parse(dr["netto"].ToString());
                    vat += decimal.Parse(dr["vat"].ToString());
                    nettopln += decimal.Parse(dr["netto_pln"].ToString());
                    vatpln += decimal.Parse(dr["vat_pln"].ToString());
                }

                cmd = new PgSqlCommand("update korekta_zbiorcza set netto=:netto, vat=:vat, netto_pln=:npln, vat_pln=:vpln where zbiorcza_id=:zbid", conn);
                cmd.Parameters.AddWithValue("netto", netto);
                cmd.Parameters.AddWithValue("zbid", zb_id);
                cmd.Parameters.AddWithValue("vat", vat);
                cmd.Parameters.AddWithValue("vpln", vatpln);
                cmd.Parameters.AddWithValue("npln", nettopln);
                cmd.ExecuteNonQuery();

                SVWierzytelnosc swie = new SVWierzytelnosc();
                // Creates the settlement record for the header with kind "@", the same kind used
                // for its number.
                swie.StworzDokumentRozliczenia(zb_id, "@", uzyt_id, conn);

                wartoscPln = nettopln + vatpln;
                // wartoscKasy of 0 turns this check off. With wartoscKasy 100 and wartoscPln 150
                // everything is rolled back and false is returned. wartoscPln is still set, but
                // dokspIdFkz and numerFkz point to a header that no longer exists. With a negative
                // wartoscPln such as -103.67, a positive wartoscKasy never triggers the rollback.
                if (wartoscKasy > 0 && wartoscKasy < wartoscPln) { trans.Rollback(); return false; }

                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                SVLog logg = new SVLog();
                // Errors are logged under "GenerujKorektyZbiorcze" with no id context.
                logg.ZapiszBlad("GenerujKorektyZbiorcze", "", ex);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Creates the header of a collective correction (korekta_zbiorcza) with the next '@' number of the branch, on the
        /// caller's connection; its values are filled in once the corrections are attached. Returns its id.
        /// </summary>
        private int UtworzNowyDokumentKorektaZb(int kontr_id, string skrot, int nr_waluty, int nr_sposobu_platnosci, DateTime termin, int uzyt_id,
            int nr_faktury, int filia_id, bool skonterm, char rodzaj_kraj, out string numer, PgSqlConnection conn)
        {
            // The number is drawn on the caller's connection, inside the same transaction as the
            // insert.
            numer = PobierzNumer('@', filia_id, conn);
            // The header starts with status 'W', not printed, empty remarks and zero totals.
            // returning zbiorcza_id makes ExecuteScalar yield the new key.
            PgSqlCommand cmd = new PgSqlCommand(@"insert into korekta_zbiorcza (numer, data_wystawienia, kontr_id, kontr_skrot, nr_waluty, nr_sposobu_platnosci,
                termin_platnosci, uzyt_id, nr_faktora, filia_id, skonto_terminowe, rodzaj_kraj, status, stan_wydrukowania, netto, vat, netto_pln, vat_pln, uwagi, drukowanie_uwag)
                values (:numer, current_timestamp, :kid, :skrot, :nrw, :nrsp, :termin, :uid, :nrf, :fid, :skonterm, :rkraj, 'W', 'N', 0, 0, 0, 0, '', 'N') returning zbiorcza_id", conn);
            cmd.Parameters.AddWithValue("numer", numer);
            cmd.Parameters.AddWithValue("kid", kontr_id);
            cmd.Parameters.AddWithValue("skrot", skrot);
            cmd.Parameters.AddWithValue("nrw", nr_waluty);
            cmd.Parameters.AddWithValue("nrsp", nr_sposobu_platnosci);
            cmd.Parameters.AddWithValue("termin", termin);
            cmd.Parameters.AddWithValue("uid", uzyt_id);
            cmd.Parameters.AddWithValue("nrf", nr_faktury);
            cmd.Parameters.AddWithValue("fid", filia_id);
            // The flag is stored as the text 'T' or 'N', the same convention as the other yes/no
            // columns in this file.
            cmd.Parameters.AddWithValue("skonterm", skonterm ? "T" : "N");
            cmd.Parameters.AddWithValue("rkraj", rodzaj_kraj.ToString());
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }
}
