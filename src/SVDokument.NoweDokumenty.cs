/*
 * Provides PostgreSQL data access for warehouse and sales documents. It reads supplier invoice
 * lines with the document's cash discount applied to their prices, records document download
 * confirmations, checks contractor credentials, maintains numbering registers in
 * dokumenty_numeracja, and inserts document headers. Most methods open their own connection
 * through GetConnectionPostG and release it in a using block. The two document-creation paths
 * instead work on the connection the caller passes in. Warehouse headers are delegated to
 * DokumentMagazynowyService. Sales headers are built here: the id is drawn from a sequence, the
 * SQL text is assembled with literal nulls for absent optional values, and
 * UstawParametryWZapytaniuSQL then binds the matching parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;
using Dapper;
using SelroTro.Ogolne;
using SelroTro.MotoDB;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
    {


        /// <summary>
        /// Returns the item lines of sales document doksp_id, joined with article, VAT rate and
        /// warehouse document. The outer join to nota_pozycja plus the status filter keeps lines
        /// that have no note row or whose note has status 'W'. Such lines carry the note amount as
        /// kwota_kaucji. The recipient columns are constant placeholders (0 and empty text).
        /// </summary>
        public DataTable ZwrocPozycjeFakturyDostawcy(System.Data.DataRow dr_kontr, int doksp_id)
        {
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(@"SELECT  distinct
									POZ.CENA,
									POZ.ILOSC,
									ART.PREFIKS,
									ART.INDEKS,
									ART.NAZWA,
									VAT.OZNACZENIE,
									VAT.PROCENT_VAT,
									POZ.poz_id,						  
									poz.reg_id,
									poz.reg_id as kaucja_id,
									np.kwota as kwota_kaucji,
									0 as kontr_id_odbiorca,
									'' as skrot_odbiorca
									FROM 
									POZYCJA POZ left outer join nota_pozycja np on np.poz_id=poz.poz_id,
									ARTYKUL ART,
									S_STAWKA_VAT VAT,
									dokument_mag dm
									WHERE
									ART.ART_id = POZ.ART_id AND
									POZ.NR_STAWKI_VAT = VAT.NR_STAWKI_VAT AND
									poz.doksp_id = :dokspid and
									poz.dokmag_id=dm.dokmag_id and
									(np.status='W' or np.status is null)", con);
                // The document id is bound as a parameter. The discount query below concatenates
                // the int instead, which is harmless only because the value is an integer.
                cmd.Parameters.AddWithValue("dokspid", doksp_id);

                DataSet ds = new DataSet();
                new PgSqlDataAdapter(cmd).Fill(ds);

                //dopiero teraz sprawdzamy wartość skonto i neutralizujemy ceny netto w pozycjach
                decimal skonto = Convert.ToDecimal(new PgSqlCommand("select skonto from dokument_sp where doksp_id=" + doksp_id.ToString(), con).ExecuteScalar());
                // The discount is a percentage taken from the document header, and each price is
                // reduced by it. For example, price 100.00 with 2 gives 98.00, and 10.05 with 3
                // gives 9.7485, rounded to 9.75. A midpoint such as 12.345 rounds to 12.35 because
                // of AwayFromZero. A discount of zero or less leaves prices unchanged.
                foreach (DataRow drPoz in ds.Tables[0].Rows)
                {
                    if (skonto > 0)
                    {
                        drPoz["cena"] = Math.Round(Convert.ToDecimal(drPoz["cena"])
                            * (1 - skonto / 100), 2, MidpointRounding.AwayFromZero);
                    }
                }
                // Marks the discounted rows as unchanged, so the returned table shows no pending
                // edits. An adapter update on it would not write the reduced prices back.
                ds.Tables[0].AcceptChanges();

                return ds.Tables[0];
            }
        }

        /// <summary>
        /// Records that a document was fetched. Status "Z" adds a new download row with the current
        /// timestamp, the client address and the document's contractor. Any other status moves the
        /// existing rows to 'W' with a fresh timestamp. An unknown document number makes the method
        /// return without writing anything.
        /// </summary>
        public void PotwierdzenieOdbioruDokumentu(System.Data.DataRow dr_kontr, string numer, string ip, string status)
        {
            if (numer != "") SprawdzSQLInjection(numer);
            if (ip != "") SprawdzSQLInjection(ip);

            using (PgSqlConnection con = GetConnectionPostG())
            {
                //uaktualiwniamy lub wstawiamy?
                PgSqlCommand cmd = new PgSqlCommand(@"select
															dok.doksp_id,
															dok.kontr_id  
															from                                  
															dokument_sp dok
														where
															dok.numer = :numer", con);
                cmd.Parameters.Add("numer", PgSqlType.VarChar).Value = numer;
                // Only the first row is read. If several documents share the number, whichever row
                // the database returns first is used.
                PgSqlDataReader r = cmd.ExecuteReader();
                int dokspid = 0;
                int kontrid = 0;
                if (r.Read())
                {
                    dokspid = Convert.ToInt32(r.GetValue(0));
                    kontrid = Convert.ToInt32(r.GetValue(1));
                }
                else return;
                // The reader must be closed before another command runs on the same connection.
                r.Close();

                if (status == "Z")
                {
                    PgSqlCommand cmd2 = new PgSqlCommand(@"insert into dokument_sp_pobrane (doksp_id, data_pobrania, ip_pobrania, kontr_id, status_pob)
											 values
											(:id, current_timestamp, :ip, :idKontr, 'Z')", con);

                    cmd2.Parameters.AddWithValue("ip", ip);
                    cmd2.Parameters.AddWithValue("id", dokspid);
                    cmd2.Parameters.AddWithValue("idKontr", kontrid);
                    cmd2.ExecuteNonQuery();
                }
                else
                {
                    // This updates every download row of the document, whatever address or
                    // contractor it was recorded for.
                    PgSqlCommand cmd2 = new PgSqlCommand(@"update dokument_sp_pobrane set data_pobrania=current_timestamp, status_pob='W' where doksp_id=:dokspid", con);
                    cmd2.Parameters.AddWithValue("dokspid", dokspid);
                    cmd2.ExecuteNonQuery();
                }
            }
        }

        //Sprawdzamy dane autoryzacji (login, hasło) w www,
        // aby sprawdzić czy odbiorca lub platnik mają prawo do dokumentu
        decimal SprawdzDaneAutoryzacji(string cyvedor, string fiks, string pin)
        {
            // Returns the KONTR_ID of the contractor whose FIKS, NR_CYVEDOR and PIN all match. The
            // result is 0 when no row matches, so callers treat 0 as a failed authorisation.
            using (PgSqlConnection con = GetConnectionPostG())
            {
                SprawdzSQLInjection(fiks);
                SprawdzSQLInjection(cyvedor);
                SprawdzSQLInjection(pin);

                DataSet ds = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand(@"SELECT KONTR_ID FROM KONTRAHENT WHERE FIKS=:fiks AND NR_CYVEDOR = :cyvedor AND PIN = :pin", con);
                cmd.Parameters.AddWithValue("fiks", fiks);
                cmd.Parameters.AddWithValue("cyvedor", cyvedor);
                cmd.Parameters.AddWithValue("pin", pin);
                PgSqlDataReader r = cmd.ExecuteReader();
                if (!r.Read()) return 0;

                return r.GetDecimal(0);
            }
        }

        //-----------D O K U M E N T Y     M A G A Z Y N O W E ---------------------

        public bool EdytujNumeracjeDokumentu(char rodzaj, string format, char zerowanie, int numer, bool domyslny, int num_id)
        {
            // Changes a numbering format in one of three ways. A default (domyslny) format with a
            // nonzero register collapses the kind to a single row under num_id 0. A non-default
            // format with register 0 removes the kind and inserts one row for each nonzero
            // register still present. Any other combination updates the row for that kind and
            // register. The method returns true after commit and false after rollback on any
            // exception.
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlTransaction tran = con.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand(@"insert into dokumenty_numeracja 
										(format, zerowanie, numer, rodzaj, num_id)
											values
										(:format,:zer,:numer,:rodz,:nid)", con);
                    cmd.Parameters.AddWithValue("format", format);
                    cmd.Parameters.AddWithValue("zer", zerowanie);
                    cmd.Parameters.AddWithValue("numer", numer);
                    cmd.Parameters.AddWithValue("rodz", rodzaj);
                    // The register parameter is declared without a value, and each insert branch
                    // assigns it before executing.
                    cmd.Parameters.Add("nid", PgSqlType.Int);
                    if (domyslny && num_id != 0)
                    {
                        // Removes the kind from every register, not only from num_id, so
                        // afterwards the default row under 0 is the only one for this kind.
                        PgSqlCommand cmdUsun = new PgSqlCommand("delete from dokumenty_numeracja where rodzaj = :rodz", con);
                        cmdUsun.Parameters.AddWithValue("rodz", rodzaj);
                        cmdUsun.ExecuteNonQuery();

                        cmd.Parameters["nid"].Value = 0;
                        cmd.ExecuteNonQuery();
                    }
                    else if (!domyslny && num_id == 0)
                    {
                        PgSqlCommand cmdUsun = new PgSqlCommand("delete from dokumenty_numeracja where rodzaj  = :rodz", con);
                        cmdUsun.Parameters.AddWithValue("rodz", rodzaj);
                        cmdUsun.ExecuteNonQuery();
                        // Registers are read after the delete, so only registers that still have
                        // rows of other kinds receive the new row. If none exist, the kind ends up
                        // with no numbering row at all.
                        PgSqlDataReader r = new PgSqlCommand("select distinct num_id from dokumenty_numeracja where num_id <> 0", con).ExecuteReader();
                        List<int> ids = new List<int>();
                        while (r.Read())
                        {
                            ids.Add(int.Parse(r[0].ToString()));
                        }
                        r.Close();
                        // The ids are buffered in a list because the reader has to be closed
                        // before the inserts can run on this connection.
                        foreach (int nid in ids)
                        {
                            cmd.Parameters["nid"].Value = nid;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        PgSqlCommand cmd2 = new PgSqlCommand(@"update dokumenty_numeracja set 
										format = :format,
										zerowanie = :zer,
										numer = :numer
									where rodzaj = :rodz and num_id = :nid", con);
                        cmd2.Parameters.AddWithValue("format", format);
                        cmd2.Parameters.AddWithValue("zer", zerowanie);
                        cmd2.Parameters.AddWithValue("numer", numer);
                        cmd2.Parameters.AddWithValue("nid", num_id);
                        cmd2.Parameters.AddWithValue("rodz", rodzaj);
                        cmd2.ExecuteNonQuery();
                    }

                    tran.Commit();
                    return true;
                }
                catch
                {
                    tran.Rollback();
                }
                return false;
            }
        }

        /// <summary>
        /// Copies every row of the register with the highest num_id into a new register numbered
        /// one higher, with today's date and the counter reset to 1. For example, with registers 0,
        /// 1 and 2, the rows of 2 are copied as register 3. The method returns 1 on commit and -1
        /// after rollback. An empty table inserts nothing but still returns 1.
        /// </summary>
        public int UtworzNowyRejestrNumeracji()
        {
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlTransaction tran = con.BeginTransaction();
                try
                {
                    PgSqlCommand cmd = new PgSqlCommand(@"insert into dokumenty_numeracja (rodzaj, format, data,zerowanie, numer, num_id) 
										 select rodzaj,format,current_date,zerowanie,1,
										(select max(num_id)+1 from dokumenty_numeracja) from dokumenty_numeracja
												where num_id=(select max(num_id) from dokumenty_numeracja)", con);
                    cmd.ExecuteNonQuery();
                    tran.Commit();
                    return 1;
                }
                catch
                {
                    tran.Rollback();
                    return -1;
                }
            }
        }

        /// <summary>
        /// Deletes all numbering rows of the register. The result is true whenever the statement
        /// runs, even if no row matched. Passing 0 removes the default rows.
        /// </summary>
        public bool UsunRejestrNumeracji(int num_id)
        {
            using (PgSqlConnection con = GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand("delete from dokumenty_numeracja where num_id = :nid", con);
                cmd.Parameters.AddWithValue("nid", num_id);
                try
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch { return false; }
            }
        }



        /// <summary>
        /// Główna metoda do tworzenia dokumentu w bazie danych. Dokumenty tworzymy na wielu etapach, dlatego też nagłówek najpierw należy
        /// utworzyć, a później aktualizować wartość Netto i Vat.
        /// </summary>
        public int UtworzNowyDokumentMag(char rodzaj, char status, string numer, string uwagi
            , char drukowanie_uwag, int uzyt_id, decimal kurs, int kontr_id, decimal netto
            , decimal vat, int nr_waluty, int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia
            , char docelowo, char dok_sprzedazy, decimal skonto, int filia_id, string nr_fakt_dostawcy, ZnacznikDokMag znacznik
            , char zbiorcze_wydanie, PgSqlConnection conn, string external_id = null)
        {
            // Public entry point that passes empty strings for the conversion method and pickup
            // route, then forwards to the full overload.
            return UtworzNowyDokumentMag(rodzaj, status, numer, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id, netto, vat,
                                         nr_waluty, nr_magazynu, nr_dok_powiazanego, id_tabeli_kursu, nr_zlecenia, docelowo,
                                         dok_sprzedazy, skonto, filia_id, nr_fakt_dostawcy, znacznik, zbiorcze_wydanie, "", "", conn, external_id);
        }

        /// <summary>
        /// Główna metoda do tworzenia dokumentu w bazie danych. Dokumenty tworzymy na wielu etapach, dlatego też nagłówek najpierw należy
        /// utworzyć, a później aktualizować wartość Netto i Vat.
        /// </summary>
        private int UtworzNowyDokumentMag(char rodzaj, char status, string numer, string uwagi
            , char drukowanie_uwag, int uzyt_id, decimal kurs, int kontr_id, decimal netto
            , decimal vat, int nr_waluty, int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia
            , char docelowo, char dok_sprzedazy, decimal skonto, int filia_id, string nr_fakt_dostawcy, ZnacznikDokMag znacznik
            , char zbiorcze_wydanie, string sposob_przelicz, string trasaOdbior, PgSqlConnection conn, string external_id = null)
        {
            // The repository and the time provider share the caller's connection, so the header
            // insert and the database time read both use that session.
            var service = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
            return service.StworzDokumentMagazynowy(rodzaj, status, numer, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id, netto, vat,
                                         nr_waluty, nr_magazynu, nr_dok_powiazanego, id_tabeli_kursu, nr_zlecenia, docelowo,
                                         dok_sprzedazy, skonto, filia_id, nr_fakt_dostawcy, znacznik, zbiorcze_wydanie, sposob_przelicz, trasaOdbior, external_id);
        }

        //-----------D O K U M E N T Y     S P R Z E D A Z O W E ---------------------
        internal int UtworzNowyDokumentSp(int kontr_id, string numer, char rodzaj, int id_powiazanego, DateTime data_transakcji
            , int nr_waluty, decimal kurs, decimal skonto, decimal netto, decimal vat, int nr_sposobu_platnosci
            , DateTime termin_platnosci, char elektroniczny, string uwagi, char drukowanie_uwag, int uzyt_id, int nr_faktora
            , char status, string nr_dok_powiazanego, int id_tabeli_kursu, int tytul_korekty_id, decimal wartosc_faktury
            , string nr_fakt_dostawcy, int filia_id, PgSqlConnection conn)
        {
            // Shorthand overload that appends the id to 'Z' numbers, writes a history entry and
            // sets the subtype to 'K'.
            return UtworzNowyDokumentSp(kontr_id, numer, rodzaj, id_powiazanego,
                             data_transakcji, nr_waluty, kurs, skonto, netto, vat, nr_sposobu_platnosci,
                             termin_platnosci, elektroniczny, uwagi, drukowanie_uwag, uzyt_id, nr_faktora, status,
                             nr_dok_powiazanego, id_tabeli_kursu, tytul_korekty_id, wartosc_faktury, nr_fakt_dostawcy,
                             filia_id, true, true, 'K', conn);
        }

        /// <summary>
        /// Inserts a sales document header and returns its id. The steps run in order: reserve an
        /// id from the sequence, resolve the contractor's short name, log the call, build the SQL
        /// text, bind the parameters, insert, and optionally write history. Any exception is logged
        /// and rethrown.
        /// </summary>
        internal int UtworzNowyDokumentSp(int kontr_id, string numer, char rodzaj, int id_powiazanego, DateTime data_transakcji
            , int nr_waluty, decimal kurs, decimal skonto, decimal netto, decimal vat, int nr_sposobu_platnosci
            , DateTime termin_platnosci, char elektroniczny, string uwagi, char drukowanie_uwag, int uzyt_id, int nr_faktora
            , char status, string nr_dok_powiazanego, int id_tabeli_kursu, int tytul_korekty_id, decimal wartosc_faktury
            , string nr_fakt_dostawcy, int filia_id, bool czy_dopisać_id_gdy_Z, bool logowac_utworzenie, char typ, PgSqlConnection conn,
            string numer_przewozowy = null)
        {
            try
            {
                // The id is taken before the insert because the 'Z' number suffix and the history
                // entry need it. A failed insert still consumes the sequence value.
                int doksp_id = int.Parse(new PgSqlCommand("select nextval('dokument_sp_doksp_id_seq')", conn).ExecuteScalar().ToString());

                // Optional values become either a parameter name or the literal null in the SQL
                // text. UstawParametryWZapytaniuSQL binds each parameter under the same condition,
                // so the two must be changed together or a placeholder goes unbound. For example,
                // a DateTime.MinValue transaction date puts null in the text and binds no
                // DATA_TRANSAKCJI.
                string sqlPowiazany = (id_powiazanego > 0) ? ":ID_POWIAZANEGO" : "null";
                string sqlDataTransakcji = (data_transakcji == DateTime.MinValue) ? "null" : ":DATA_TRANSAKCJI";
                string sqlTerminPlatnosci = (termin_platnosci == DateTime.MinValue) ? "null" : ":TERMIN_PLATNOSCI";
                string sqlTytulKorekty = (tytul_korekty_id <= 0) ? "null" : ":TYTUL_KOREKTY_ID";
                string sqlNrSposobuPlatnosci = (nr_sposobu_platnosci <= 0) ? "null" : ":NR_SPOSOBU_PLATNOSCI";
                string sqlKontrahentSkrot = "null";
                string kontrahentSkrot = null;
                // With a contractor id, its short name must exist and be non-empty. Otherwise the
                // InvalidOperationException is logged by the catch below and propagates to the
                // caller.
                if (kontr_id > 0)
                {
                    var contractorNameShort = conn.QuerySingleOrDefault<string>("select skrot from kontrahent where kontr_id=:contractorId",
                        new
                        {
                            contractorId = kontr_id
                        });
                    if (string.IsNullOrEmpty(contractorNameShort))
                        throw new InvalidOperationException($"Contractor with Id [{kontr_id}] was not found!");
                    kontrahentSkrot = contractorNameShort;
                    sqlKontrahentSkrot = ":KONTR_SKROT";
                }
                // Every call writes an entry to the error log, containing the assembly version and
                // the main arguments, with an empty exception object.
                SVLog sVLog = new SVLog();
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                sVLog.ZapiszBlad("UtworzNowyDokumentSp - logws " + version, $@"kontr_id = {kontr_id}, numer = {numer}, rodzaj = {rodzaj}, id_powiazanego = {id_powiazanego}, uzyt_id = {uzyt_id}, nr_faktora = {nr_faktora},
                    nr_dok_powiazanego = {nr_dok_powiazanego}, nr_fakt_dostawcy = {nr_fakt_dostawcy}, filia_id = {filia_id}", new Exception());
                var contrId = "null";
                if (kontr_id > 0)
                {
                    contrId = ":KONTR_ID";
                }

                // PODTYP is filled from the :TYP parameter, and DATA_WYSTAWIENIA takes the
                // server's current_timestamp.
                PgSqlCommand cmd = new PgSqlCommand(@"insert into dokument_sp(DOKSP_ID, KONTR_ID, NUMER, RODZAJ, ID_POWIAZANEGO, DATA_WYSTAWIENIA, 
											DATA_TRANSAKCJI, NR_WALUTY, KURS, SKONTO, NETTO, VAT, NR_SPOSOBU_PLATNOSCI, TERMIN_PLATNOSCI,
											ELEKTRONICZNY, UWAGI, DRUKOWANIE_UWAG, UZYT_ID, UTWORZYL_ID, NR_FAKTORA, STATUS, NR_DOK_POWIAZANEGO,
											ID_TABELI_KURSU, TYTUL_KOREKTY_ID, WARTOSC_FAKTURY, NR_FAKT_DOSTAWCY, FILIA_ID, KONTR_SKROT, PODTYP, numer_przewozowy)
										values
											(:DOKSP_ID, " + contrId + ", :NUMER, :RODZAJ, " + sqlPowiazany + ", current_timestamp" +
                                           "," + sqlDataTransakcji + ", :NR_WALUTY, :KURS, :SKONTO, :NETTO, :VAT, " + sqlNrSposobuPlatnosci + ", " +
                                           sqlTerminPlatnosci + ",:ELEKTRONICZNY, :UWAGI, :DRUKOWANIE_UWAG, :UZYT_ID, :UTWORZYL_ID, :NR_FAKTORA, :STATUS, :NR_DOK_POWIAZANEGO," +
                                           @":ID_TABELI_KURSU, " + sqlTytulKorekty + ", :WARTOSC_FAKTURY, :NR_FAKT_DOSTAWCY, :FILIA_ID," + sqlKontrahentSkrot + ", :TYP, :numerprzewozowy )", conn);

                // Besides binding the parameters, the helper returns the remarks with null turned
                // into an empty string.
                uwagi = UstawParametryWZapytaniuSQL(kontr_id, numer, rodzaj, id_powiazanego, data_transakcji, nr_waluty,
                                                    kurs, skonto, netto, vat, nr_sposobu_platnosci, termin_platnosci,
                                                    elektroniczny, uwagi, drukowanie_uwag, uzyt_id, nr_faktora, status,
                                                    nr_dok_powiazanego, id_tabeli_kursu, tytul_korekty_id, wartosc_faktury,
                                                    nr_fakt_dostawcy, filia_id, czy_dopisać_id_gdy_Z, typ,
                                                    numer_przewozowy, doksp_id, cmd);
                // The short name is bound here because the helper does not know it. The condition
                // matches the one that put :KONTR_SKROT into the text.
                if (kontrahentSkrot != null)
                    cmd.Parameters.AddWithValue("KONTR_SKROT", kontrahentSkrot);

                cmd.ExecuteNonQuery();
                if (logowac_utworzenie)
                {
                    // The history entry records the user and the local time, using the same
                    // connection as the insert.
                    SVHistoria dg_hist = new SVHistoria();
                    List<string> atrybuty = new List<string>();
                    atrybuty.Add("uzyt_id=" + uzyt_id.ToString() + "|0");
                    atrybuty.Add("data_modyfikacji=" + DateTime.Now.ToString() + "|0");
                    dg_hist.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", doksp_id, atrybuty, conn);
                }
                return doksp_id;


            }
            catch (Exception e)
            {
                SVLog sVLog = new SVLog();
                sVLog.ZapiszBlad("UtworzNowyDokumentSp", "", e);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Binds the parameters of the dokument_sp insert and returns the remarks normalised to an
        /// empty string. Optional values are bound under the same conditions the caller used when
        /// writing their placeholders. Values that are always in the text receive DBNull when
        /// absent.
        /// </summary>
        private static string UstawParametryWZapytaniuSQL(int kontr_id, string numer, char rodzaj, int id_powiazanego, 
            DateTime data_transakcji, int nr_waluty, decimal kurs, decimal skonto, decimal netto, decimal vat,
            int nr_sposobu_platnosci, DateTime termin_platnosci, char elektroniczny, string uwagi, char drukowanie_uwag,
            int uzyt_id, int nr_faktora, char status, string nr_dok_powiazanego, int id_tabeli_kursu, int tytul_korekty_id,
            decimal wartosc_faktury, string nr_fakt_dostawcy, int filia_id, bool czy_dopisać_id_gdy_Z, char typ, string numer_przewozowy,
            int doksp_id, PgSqlCommand sql, int znacznik = 0)
        {
            sql.Parameters.AddWithValue("DOKSP_ID", doksp_id);
            if (kontr_id > 0)
            {
                sql.Parameters.AddWithValue("KONTR_ID", kontr_id);
            }

            // For status 'Z' with appending enabled, the number gets the new id as a suffix. For
            // example, "FV/10" with id 5123 becomes "FV/10/5123".
            if (status == 'Z' & czy_dopisać_id_gdy_Z)
                sql.Parameters.AddWithValue("NUMER", numer + "/" + doksp_id.ToString());
            else
                sql.Parameters.AddWithValue("NUMER", numer);
            sql.Parameters.AddWithValue("RODZAJ", rodzaj);
            if (id_powiazanego > 0)
                sql.Parameters.AddWithValue("ID_POWIAZANEGO", id_powiazanego);

            if (data_transakcji != DateTime.MinValue)
                sql.Parameters.AddWithValue("DATA_TRANSAKCJI", data_transakcji);
            sql.Parameters.AddWithValue("NR_WALUTY", nr_waluty);
            sql.Parameters.AddWithValue("KURS", kurs);
            sql.Parameters.AddWithValue("SKONTO", skonto);
            sql.Parameters.AddWithValue("NETTO", netto);
            sql.Parameters.AddWithValue("VAT", vat);
            // The carrier number placeholder is always present in the text, so it is always bound,
            // with a null or empty value stored as NULL.
            if (!String.IsNullOrEmpty(numer_przewozowy))
            {
                sql.Parameters.AddWithValue("numerprzewozowy", numer_przewozowy);
            }
            else
            {
                sql.Parameters.AddWithValue("numerprzewozowy", DBNull.Value);
            }

            if (nr_sposobu_platnosci > 0)
                sql.Parameters.AddWithValue("NR_SPOSOBU_PLATNOSCI", nr_sposobu_platnosci);

            if (termin_platnosci != DateTime.MinValue)
                sql.Parameters.AddWithValue("TERMIN_PLATNOSCI", termin_platnosci);
            if (uwagi == null) uwagi = "";
            sql.Parameters.AddWithValue("ELEKTRONICZNY", elektroniczny);
            sql.Parameters.AddWithValue("UWAGI", uwagi);
            sql.Parameters.AddWithValue("DRUKOWANIE_UWAG", drukowanie_uwag);
            sql.Parameters.AddWithValue("UZYT_ID", uzyt_id);
            sql.Parameters.AddWithValue("UTWORZYL_ID", uzyt_id);

            // The factor and rate-table placeholders are always present in the text, so zero or a
            // negative value is bound as NULL rather than omitted.
            if (nr_faktora > 0)
                sql.Parameters.AddWithValue("NR_FAKTORA", nr_faktora);
            else
                sql.Parameters.AddWithValue("NR_FAKTORA", DBNull.Value);


            sql.Parameters.AddWithValue("STATUS", status);
            sql.Parameters.AddWithValue("NR_DOK_POWIAZANEGO", nr_dok_powiazanego);

            if (id_tabeli_kursu > 0)
                sql.Parameters.AddWithValue("ID_TABELI_KURSU", id_tabeli_kursu);
            else
                sql.Parameters.AddWithValue("ID_TABELI_KURSU", DBNull.Value);

            if (tytul_korekty_id > 0)
                sql.Parameters.AddWithValue("TYTUL_KOREKTY_ID", tytul_korekty_id);


            sql.Parameters.AddWithValue("WARTOSC_FAKTURY", wartosc_faktury);

            sql.Parameters.AddWithValue("NR_FAKT_DOSTAWCY", nr_fakt_dostawcy);
            sql.Parameters.AddWithValue("FILIA_ID", filia_id);
            sql.Parameters.AddWithValue("TYP", typ);
            // ZNACZNIK is bound only when positive. The insert in this class has no such
            // placeholder and leaves it at the default 0.
            if (znacznik > 0)
                sql.Parameters.AddWithValue("ZNACZNIK", znacznik);
            return uwagi;
        }

    }
}
