/*
 * Reads and updates PostgreSQL warehouse data: return protocols (magazyn_zwrot and their item
 * rows), goods-issue dispatch records (magazyn_wydanie), cancellations and print-queue entries.
 * Most public methods open a connection from GetConnectionPostG and dispose it at the end.
 * Overloads that take a PgSqlConnection let a caller run the same statement inside a transaction
 * it already began, as AnulujDokumentMagazynowy does. A protocol is created with
 * UtworzProtokulZwrotu and filled through DodajPozycjeDoZwrotu. Printing it sets status 2, and
 * cancelling it sets status 5 and writes a row to magazyn_dok_anulowanie. Many methods catch
 * errors, log them with SVLog.ZapiszBlad and return false, 0, -1 or a fallback array, so callers
 * must check the result.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
    public partial class SVMagazyn : SVDBManager
    {
        #region Dokumenty

        /// <summary>
        /// Sets status 2 on every magazyn_wydanie row linked to the given dokmag_id, using the
        /// caller's connection and whatever transaction is open on it. Returns true even when no
        /// row matched, because the affected-row count is not read. On an exception it logs and
        /// returns false instead of throwing.
        /// </summary>
        public bool UstawStatusDokumenSkanowanie(PgSqlConnection conn, int dokmagId)
        {
            try
            {
                PgSqlCommand _cmd = new PgSqlCommand("update magazyn_wydanie set status = :stat where dokmag_id = :dokmagid", conn);
                _cmd.Parameters.AddWithValue("dokmagid", dokmagId);
                _cmd.Parameters.AddWithValue("stat", 2);

                _cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception _ex)
            {
                SVLog _log = new SVLog();
                _log.ZapiszBlad("UstawStatusDokumentSkanowanie", String.Format("dokmag_id = {0} ", dokmagId), _ex);
                return false;
            }
        }

        /// <summary>
        /// Opens a connection only for this one call and passes it to the connection-taking
        /// overload. That overload's result is discarded because this wrapper returns void.
        /// </summary>
        public void UstawStatusWydaniaDokumentu(int status, int wydanie_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                UstawStatusWydaniaDokumentu(status, wydanie_id, _conn);
            }
        }

        /// <summary>
        /// Computes the returnable quantity as a running total: sales items of kinds F/G, plus
        /// warehouse-issue items of kind W with no sales link, minus items on sales documents of
        /// kinds K/T with item status O, minus quantities already on open return protocols.
        /// Example: 10 + 5 - 3 - 4 = 8. If the open returns were 20 instead, the total would be -8
        /// and is reported as 0. This method has no try/catch, so database errors reach the caller.
        /// </summary>
        public decimal ZwrocIloscMozliwaDoZwrotu(int art_id, int kontr_id, int filia_id)
        {

            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlCommand _cmd = new PgSqlCommand();
                _cmd.Connection = _conn;

                Decimal _wynik;
                _wynik = 0;

                string _wh_kontr = "";

                _cmd.Parameters.AddWithValue("aid", art_id);



                // A kontr_id of 0 means no contractor, so the filter becomes IS NULL and the kid
                // parameter is never bound. The filter text is concatenated into all four queries,
                // each time after a different prefix.
                if (kontr_id == 0)
                {
                    _wh_kontr = "kontr_id is null";

                }
                else
                {
                    _wh_kontr = "kontr_id = :kid";
                    _cmd.Parameters.AddWithValue("kid", kontr_id);
                }

                _cmd.Parameters.AddWithValue("fid", filia_id);


                _cmd.CommandText = @"select sum(ilosc) from POZYCJA poz,DOKUMENT_SP ds 
									where poz.doksp_id = ds.doksp_id 
									and poz.art_id = :aid 
									and ds." + _wh_kontr + @" 
									and ds.filia_id = :fid
									and ds.rodzaj in ('F','G')
									and poz.status <> 'S'";

                // SUM over no matching rows yields NULL, which arrives as DBNull whose ToString is
                // empty. The check therefore treats "no rows" as adding nothing rather than
                // failing in Decimal.Parse.
                object _tmp = _cmd.ExecuteScalar();
                if (_tmp != null && _tmp.ToString() != "")
                {
                    _wynik += Decimal.Parse(_tmp.ToString());

                }

                // Reuses the same command and its bound parameters, only swapping the SQL.
                // Requiring a null doksp_id keeps an item that the first query already counted
                // through its sales document from being added a second time.
                _cmd.CommandText = @"select sum(ilosc) from POZYCJA poz,DOKUMENT_MAG dm  
                                    where poz.dokmag_id = dm.dokmag_id 
                                    and poz.art_id = :aid 
                                    and dm. " + _wh_kontr + @"  
                                    and dm.filia_id = :fid
                                    and POZ.DOKSP_ID is null
                                    and dm.rodzaj = 'W'
                                    and poz.status <> 'S'";


                _tmp = _cmd.ExecuteScalar();
                if (_tmp != null && _tmp.ToString() != "")
                {
                    _wynik += Decimal.Parse(_tmp.ToString());

                }



                // Subtracts items on K/T sales documents, but only those whose item status is O.
                _cmd.CommandText = @"select sum(ilosc) from POZYCJA poz,DOKUMENT_SP ds 
									where poz.doksp_id = ds.doksp_id 
									and poz.art_id = :aid 
									and ds." + _wh_kontr + @" 
									and ds.filia_id = :fid
									and ds.rodzaj in ('K','T')
									and poz.status = 'O'";


                _tmp = _cmd.ExecuteScalar();
                if (_tmp != null && _tmp.ToString() != "")
                {
                    _wynik -= Decimal.Parse(_tmp.ToString());

                }

                // Subtracts quantity already placed on return protocols in status 0, 1 or 2,
                // skipping items with status Z. This lets the result shrink while a protocol is
                // still open.
                _cmd.CommandText = @"select sum(ilosc) from MAGAZYN_ZWROT_POZ poz,MAGAZYN_ZWROT zwr 
									where POZ.ZWROT_ID = ZWR.ZWROT_ID 
									and poz.art_id = :aid 
									and " + _wh_kontr + @" 
									and zwr.filia_id = :fid
									and poz.status <> 'Z'
									and ZWR.STATUS in (0,1,2)";

                _tmp = _cmd.ExecuteScalar();
                if (_tmp != null && _tmp.ToString() != "")
                {
                    _wynik -= Decimal.Parse(_tmp.ToString());

                }

                // Clamps the result so a negative balance is reported as nothing returnable.
                if (_wynik < 0)
                {
                    _wynik = 0;
                }

                return _wynik;

            }
        }

        #endregion

        /// <summary>
        /// Returns the distinct article ids stored for any of the given location ids. A null or
        /// empty input returns an empty array without touching the database. Dapper expands the
        /// array parameter into the IN list. On an error the failure is logged and an empty array
        /// is returned, so "no articles" and "query failed" look the same to the caller.
        /// </summary>
        public int[] GetArticlesForSelectedLocalisation(int[] localisations)
        {
            var articlesIds = new int[0];
            if (localisations == null || localisations.Length == 0)
            {
                return articlesIds;
            }

            const string query = "SELECT DISTINCT(art_id) FROM mag_lokalizacja WHERE lokalizacja_id IN :localisations";
            try
            {
                using (var connection = new SVDBManager().GetConnectionPostG())
                {
                    articlesIds = connection.Query<int>(query, new { localisations }).ToArray();
                }
            }
            catch (Exception e)
            {
                new SVLog().ZapiszBlad("GetArticlesForSelectedLocalisation", "Pobieranie art_id dla lokalizacji", e);
            }

            return articlesIds;
        }

        #region Protokuly

        /// <summary>
        /// Creates a return-protocol header and returns its new id, or 0 on failure, so callers
        /// must treat 0 as an error. The id is drawn from the sequence first because the barcode
        /// and number are built from it before the insert. PostgreSQL sequence values are not given
        /// back on rollback, so a failed insert leaves a gap in the ids.
        /// </summary>
        public int UtworzProtokulZwrotu(int kontr_id, int uzyt_id, int filia_id)
        {

            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlTransaction _t = _conn.BeginTransaction();
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand("select nextval('magazyn_zwrot_zwrot_id_seq')", _conn);
                    int _zwrot_id = int.Parse(_cmd.ExecuteScalar().ToString());

                    _cmd = new PgSqlCommand(@"insert into magazyn_zwrot (zwrot_id,kontr_id,uzyt_id,filia_id,kod, numer) 
										values (:zwid, :kid,:uzid,:fidm,:kod,:nr)", _conn);
                    // A kontr_id of 0 is stored as NULL, which matches the IS NULL branch used by
                    // ZwrocIloscMozliwaDoZwrotu.
                    if (kontr_id == 0)
                    {
                        _cmd.Parameters.AddWithValue("kid", null);
                    }
                    else
                    {
                        _cmd.Parameters.AddWithValue("kid", kontr_id);
                    }
                    _cmd.Parameters.AddWithValue("uzid", uzyt_id);
                    _cmd.Parameters.AddWithValue("fidm", filia_id);
                    _cmd.Parameters.AddWithValue("zwid", _zwrot_id);

                    // Barcode = "23" + id padded to 10 digits + check digit. For example, id 42
                    // gives "230000000042" followed by whatever PrzeliczSumeKontrolna returns for
                    // that string.
                    string _kod = String.Format("2{0}{1}", 3, _zwrot_id.ToString().PadLeft(10, '0'));
                    _kod += PrzeliczSumeKontrolna(_kod);

                    _cmd.Parameters.AddWithValue("kod", _kod);

                    // The human-readable number is id/month/year, with the month not zero-padded.
                    // For example, id 42 created in March gives "42/3/" followed by the year.
                    _cmd.Parameters.AddWithValue("nr", String.Format("{0}/{1}/{2}", _zwrot_id, DateTime.Now.Month, DateTime.Now.Year));

                    _cmd.ExecuteNonQuery();

                    _t.Commit();

                    return _zwrot_id;
                }
                catch (Exception _ex)
                {
                    _t.Rollback();

                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("StworzProtokulZwrotu", "kontr_id = " + kontr_id.ToString() + "; filia_id = " + filia_id.ToString(), _ex);

                    return 0;
                }


            }

        }

        /// <summary>
        /// Inserts one item into a protocol and returns the generated pozzwr_id through RETURNING.
        /// The quantity is stored as given, with no check against ZwrocIloscMozliwaDoZwrotu here.
        /// Exceptions are not caught.
        /// </summary>
        public int DodajPozycjeDoZwrotu(int art_id, int zwrot_id, decimal ilosc)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlCommand _cmd = new PgSqlCommand(@"insert into magazyn_zwrot_poz (zwrot_id, art_id, ilosc)
										values (:zid, :aid, :il)

										returning pozzwr_id ", _conn);
                _cmd.Parameters.AddWithValue("zid", zwrot_id);
                _cmd.Parameters.AddWithValue("aid", art_id);
                _cmd.Parameters.AddWithValue("il", ilosc);

                return _cmd.ExecuteScalar().ToInt();
            }
        }

        /// <summary>
        /// Deletes a protocol's items first and then its header, in one transaction, so either both
        /// disappear or neither does. Returns false after a rollback.
        /// </summary>
        public bool UsunProtokulZwrotu(int zwrot_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlTransaction _t = _conn.BeginTransaction();
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand("delete from magazyn_zwrot_poz where zwrot_id = :zwid", _conn);
                    _cmd.Parameters.AddWithValue("zwid", zwrot_id);
                    _cmd.ExecuteNonQuery();

                    // Keeps the command and its zwid parameter and changes only the SQL text.
                    _cmd.CommandText = "delete from magazyn_zwrot where zwrot_id = :zwid";

                    _cmd.ExecuteNonQuery();

                    _t.Commit();

                    return true;
                }
                catch (Exception _ex)
                {
                    _t.Rollback();

                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("UsunProtokulZwrotu", "zwrot_id = " + zwrot_id.ToString(), _ex);

                    return false;
                }
            }

        }

        /// <summary>
        /// Runs on the caller's connection, so it takes part in any transaction the caller has
        /// open. It reports failure as false rather than throwing, so the caller decides whether to
        /// roll back.
        /// </summary>
        private bool UstawStatusProtokoluZwrotu(int status, int zwrot_id, PgSqlConnection conn)
        {
            try
            {
                PgSqlCommand _cmd = new PgSqlCommand("update magazyn_zwrot set status = :stat where zwrot_id = :zwid", conn);
                _cmd.Parameters.AddWithValue("stat", status);
                _cmd.Parameters.AddWithValue("zwid", zwrot_id);
                _cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception _ex)
            {
                SVLog _log = new SVLog();
                _log.ZapiszBlad("ZmienStatusProtokolu", "zwrot_id = " + zwrot_id.ToString() + "; status = " + status.ToString(), _ex);
                return false;
            }
        }

        /// <summary>
        /// Runs the status update on a connection of its own, outside any caller transaction.
        /// </summary>
        public bool UstawStatusProtokoluZwrotu(int status, int zwrot_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                return UstawStatusProtokoluZwrotu(status, zwrot_id, _conn);
            }
        }


        /// <summary>
        /// Overwrites one item's quantity. Returns true even if no row has that pozzwr_id, and
        /// false only when the statement throws.
        /// </summary>
        public bool EdytujPozycjeZwrotu(int pozzwr_id, decimal ilosc)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand("update magazyn_zwrot_poz set ilosc = :il where pozzwr_id = :pzid", _conn);
                    _cmd.Parameters.AddWithValue("il", ilosc);
                    _cmd.Parameters.AddWithValue("pzid", pozzwr_id);
                    _cmd.ExecuteNonQuery();

                    return true;
                }
                catch (Exception _ex)
                {
                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("EdytujPozycjeZwrotu", "pozzwr_id = " + pozzwr_id.ToString() + "; ilosc = " + ilosc.ToString(), _ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Removes a single protocol item. As with the edit above, a missing id still yields true.
        /// </summary>
        public bool UsunPozycjeZwrotu(int pozzwr_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand("delete from magazyn_zwrot_poz where pozzwr_id = :pzid", _conn);
                    _cmd.Parameters.AddWithValue("pzid", pozzwr_id);
                    _cmd.ExecuteNonQuery();

                    return true;
                }
                catch (Exception _ex)
                {
                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("UsunPozycjeZwrotu", "pozzwr_id = " + pozzwr_id.ToString(), _ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists all protocols of a branch, newest id first. The outer join keeps protocols without
        /// a contractor, which then have a null skrot. Exceptions are not caught.
        /// </summary>
        public DataSet ZwrocDokumentyPrzyjecia(int filia_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                DataSet _zestaw = new DataSet();
                PgSqlCommand _cmd = new PgSqlCommand(@"select zwrot_id, numer, skrot, data_wystawienia, mz.status 
								from magazyn_zwrot mz left outer join kontrahent k on mz.kontr_id = k.kontr_id
								where 
								  mz.filia_id = :fid 
								order by zwrot_id desc", _conn);
                _cmd.Parameters.AddWithValue("fid", filia_id);

                PgSqlDataAdapter _data = new PgSqlDataAdapter(_cmd);
                _data.Fill(_zestaw);
                return _zestaw;

            }
        }

        /// <summary>
        /// Returns a small status array: ["1", stored status, numer] when the protocol exists,
        /// ["0", ""] when it does not, and ["-1", ""] on an error. Only the found case has three
        /// elements, so index 2 may be read only after checking that index 0 is "1". The protocol
        /// is marked as scanned only when its stored status equals the expected status argument.
        /// </summary>
        public string[] PrzyjmijTowarNaMagazyn(int zwrot_id, int status, int uzyt_id)
        {

            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                string[] _wynik = new string[0];
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand("select status,numer from MAGAZYN_ZWROT where zwrot_id = :zwid", _conn);
                    _cmd.Parameters.AddWithValue("zwid", zwrot_id);
                    PgSqlDataReader _dr = _cmd.ExecuteReader();
                    if (_dr.Read())
                    {
                        _wynik = new string[] { "1", _dr.GetValue(_dr.GetOrdinal("status")).ToString(), _dr.GetValue(_dr.GetOrdinal("numer")).ToString() };
                    }
                    else
                    {
                        _wynik = new string[] { "0", "" };
                    }

                    // The reader is closed before the update command runs on the same connection.
                    _dr.Close();

                    // Example: with status argument 2 and a stored status of 2, the protocol is
                    // marked scanned. If the stored status is 3, the array is returned unchanged
                    // and nothing is written, and the caller can compare index 1 itself.
                    if (_wynik[0] == "1" && _wynik[1] == status.ToString())
                    {
                        _cmd = new PgSqlCommand(@"update magazyn_zwrot set skan = 'T',skan_data  = current_date, skan_uzyt = :uzid 
													where zwrot_id = :zwid", _conn);
                        _cmd.Parameters.AddWithValue("zwid", zwrot_id);
                        _cmd.Parameters.AddWithValue("uzid", uzyt_id);
                        _cmd.ExecuteNonQuery();
                    }

                    return _wynik;


                }
                catch (Exception _ex)
                {
                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("PrzyjmijTowarNaMagazyn", "zwrot_id = " + zwrot_id.ToString() + "status = " + status.ToString(), _ex);
                    return new string[] { "-1", "" };
                }


            }
        }

        #endregion

        /// <summary>
        /// Cancels a document and records the cancellation in one transaction. rodzaj_dok 1 targets
        /// a goods-issue record and 3 targets a return protocol; both get status 5. The
        /// cancellation row carries the id in the matching column and NULL in the other one. Only
        /// these two values bind the zwid and wid parameters.
        /// </summary>
        public bool AnulujDokumentMagazynowy(int rodzaj_dok, int dok_id, int uzyt_id, string uwagi)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlTransaction _t = _conn.BeginTransaction();
                try
                {
                    PgSqlCommand _cmd = new PgSqlCommand(@"insert into magazyn_dok_anulowanie (zwrot_id,wydanie_id,uzyt_id,uwagi )
																				values (:zwid,:wid,:uzid,:uwagi)", _conn);

                    if (rodzaj_dok == 1)
                    {
                        // The status helpers log and return false instead of throwing. Throwing
                        // here sends control to the catch block, so the transaction is rolled back
                        // and no cancellation row is written.
                        if (!UstawStatusWydaniaDokumentu(5, dok_id, _conn))
                        {
                            throw new Exception();
                        }

                        _cmd.Parameters.AddWithValue("zwid", null);
                        _cmd.Parameters.AddWithValue("wid", dok_id);

                    }

                    if (rodzaj_dok == 3)
                    {
                        if (!UstawStatusProtokoluZwrotu(5, dok_id, _conn))
                        {
                            throw new Exception();
                        }

                        _cmd.Parameters.AddWithValue("zwid", dok_id);
                        _cmd.Parameters.AddWithValue("wid", null);
                    }


                    _cmd.Parameters.AddWithValue("uzid", uzyt_id);
                    _cmd.Parameters.AddWithValue("uwagi", uwagi);

                    _cmd.ExecuteNonQuery();

                    _t.Commit();
                    return true;
                }
                catch (Exception _ex)
                {
                    _t.Rollback();

                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("AnulujDokumentMagazynowy", "rodzaj_dok = " + rodzaj_dok.ToString() + ";dok_id = " + dok_id.ToString(), _ex);
                    return false;
                }
            }

        }

        /// <summary>
        /// Queues a print of a return protocol in kolejka_wydruku and marks the protocol as printed
        /// with status 2, all in one transaction. The first queue row goes from state N to O. With
        /// kopia set, a second row from O to K is added by the same command with changed values. If
        /// any step fails, neither the queue rows nor the status change stay.
        /// </summary>
        public bool WydrukujDokumentyPrzyjecia(int zwrot_id, int uzyt_id, int filia_id, bool kopia, string pc_id)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlTransaction _t = _conn.BeginTransaction();
                try
                {

                    // A pc_id containing '|' has the pipes removed and forces FILIA_ID to NULL.
                    // For example, "PC1|" is queued as "PC1W" with no branch.
                    if (pc_id.IndexOf('|') != -1)
                    {
                        pc_id = pc_id.Replace("|", "");
                        filia_id = 0;
                    }

                    // When there is no positive branch id, the literal null is put into the SQL
                    // and the FILIAID parameter is never bound, so the two checks on filia_id must
                    // stay in step.
                    var filiaSQL = "null";
                    if (filia_id > 0)
                        filiaSQL = ":FILIAID";
                    PgSqlCommand _cmd = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
										STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
										STATUS, ZNACZNIK, FILIA_ID)
								values
										(
										:DOK_ID, 'D', :PC_ID, :STAN_PRZED, 
										:STAN_PO, :UZYT_ID, :DATA_WPROWADZENIA, 'Z', 
										'N', 'Z'," + filiaSQL + ")", _conn);
                    _cmd.Parameters.AddWithValue("DOK_ID", zwrot_id);
                    _cmd.Parameters.AddWithValue("PC_ID", pc_id + "W");
                    if (filia_id > 0)
                        _cmd.Parameters.AddWithValue("FILIAID", filia_id);
                    _cmd.Parameters.AddWithValue("UZYT_ID", uzyt_id);
                    _cmd.Parameters.AddWithValue("DATA_WPROWADZENIA", DateTime.Now);
                    _cmd.Parameters.AddWithValue("STAN_PRZED", "N");
                    _cmd.Parameters.AddWithValue("STAN_PO", "O");

                    _cmd.ExecuteNonQuery();

                    if (kopia)
                    {
                        _cmd.Parameters["STAN_PRZED"].Value = "O";
                        _cmd.Parameters["STAN_PO"].Value = "K";

                        _cmd.ExecuteNonQuery();

                    }

                    _cmd = new PgSqlCommand(@"update magazyn_zwrot set wydruk = 'T',status = 2,wydruk_data  = current_date, wydruk_uzyt = :uzid 
											where zwrot_id = :zwid", _conn);
                    _cmd.Parameters.AddWithValue("uzid", uzyt_id);
                    _cmd.Parameters.AddWithValue("zwid", zwrot_id);
                    _cmd.ExecuteNonQuery();

                    _t.Commit();
                    return true;
                }
                catch (Exception _ex)
                {
                    _t.Rollback();

                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("WydrukujDokumentyPrzyjecia", "zwrot_id = " + zwrot_id.ToString(), _ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Lists protocols in status 3 or 4 for one branch, newest first. Both sides of the date
        /// filter compare whole days, so the range includes both ends. For example, 1 to 31 still
        /// includes a protocol issued at 23:59 on the 31st. The user table is joined twice, once
        /// for the creator and once for the person who printed.
        /// </summary>
        public DataSet ZwrocZatwierdzonePrzyjecia(DateTime dataOd, DateTime dataDo, int filia_id)
        {


            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                var _zestaw = new DataSet();
                var _cmd = new PgSqlCommand(@"select numer,k.skrot,data_wystawienia,uzm.nazwisko_imie uzyt,mz.wydruk_data, uzw.nazwisko_imie wydruk_uzyt
								from magazyn_zwrot mz left outer join kontrahent k on mz.kontr_id = k.kontr_id
														left outer join uzytkownik uzm on mz.uzyt_id = uzm.uzyt_id
														left outer join uzytkownik uzw on mz.wydruk_uzyt = uzw.uzyt_id
                                        where 
													status  in (3,4)
                                        and date(data_wystawienia) >= :dataOd
                                        and date(data_wystawienia) <= :dataDo
                                        and mz.filia_id = :fid
                                    order by zwrot_id desc", _conn);
                _cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                _cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                _cmd.Parameters.AddWithValue("fid", filia_id);

                var _data = new PgSqlDataAdapter(_cmd);
                _data.Fill(_zestaw);
                return _zestaw;
            }
        }

        /// <summary>
        /// Combines cancelled goods-issue documents (rodzaj 1) and cancelled return protocols
        /// (rodzaj 3), the same codes that AnulujDokumentMagazynowy takes, ordered by cancellation
        /// id. The date range filters on each document's issue date, not on the date it was
        /// cancelled.
        /// </summary>
        public DataSet ZwrocAnulowaneDokumenty(DateTime dataOd, DateTime dataDo, int filia_id)
        {

            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                DataSet _zestaw = new DataSet();
                PgSqlCommand _cmd = new PgSqlCommand(@"select dm.numer, k.skrot, dm.data_wystawienia, 1 as rodzaj, DA.DATA data_anul,UZ.NAZWISKO_IMIE uzyt_anul, DA.UWAGI uwagi_anul, da.anul_id 
                                from magazyn_wydanie mw,  dokument_mag dm left outer join kontrahent k on dm.kontr_id = k.kontr_id, 
												MAGAZYN_DOK_ANULOWANIE da, UZYTKOWNIK uz 
                                        where MW.DOKMAG_ID = DM.DOKMAG_ID
                                        and uz.uzyt_id = DA.UZYT_ID
                                        and mw.status = 5
                                        and DA.WYDANIE_ID = MW.WYDANIE_ID
                                        and date(dm.data_wystawienia) >= :dataOd
                                        and date(dm.data_wystawienia) <= :dataDo
                                        and dm.filia_id = :fid
                                            union
                                select numer,k.skrot,data_wystawienia, 3 as rodzaj,  DA.DATA data_anul,UZ.NAZWISKO_IMIE uzyt_anul, DA.UWAGI uwagi_anul, da.anul_id
                                from magazyn_zwrot mz left outer join kontrahent k on mz.kontr_id = k.kontr_id, 
												MAGAZYN_DOK_ANULOWANIE da ,UZYTKOWNIK uz 
                                        where 
                                        uz.uzyt_id = DA.UZYT_ID 
                                        and status = 5
                                        and DA.ZWROT_ID = mz.zwrot_id
                                        and date(data_wystawienia) >= :dataOd
                                        and date(data_wystawienia) <= :dataDo
                                        and mz.filia_id = :fid

								order by anul_id", _conn);
                _cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                _cmd.Parameters.AddWithValue("dataDo", dataDo.Date);
                _cmd.Parameters.AddWithValue("fid", filia_id);

                PgSqlDataAdapter _data = new PgSqlDataAdapter(_cmd);
                _data.Fill(_zestaw);
                return _zestaw;

            }

        }

        /// <summary>
        /// Queues a reprint of a goods-issue document and creates a new dispatch record for it.
        /// Returns 1 on success. Returns -1 both when a pending record in status 0 already exists
        /// for a non-S document and when any error occurs, so the two cases cannot be told apart.
        /// </summary>
        public int WydrukujPonownieDokumentWydania(int dokmag_id, int priorytet, string rodzaj_wz, int filia_id, string pc_id, int uzyt_id)
        {

            using (PgSqlConnection _conn = GetConnectionPostG())
            {

                PgSqlTransaction _t = _conn.BeginTransaction();
                PgSqlCommand _cmd = new PgSqlCommand();
                try
                {

                    _cmd = new PgSqlCommand(@"select wydanie_id from magazyn_wydanie mw, DOKUMENT_MAG dm 
										where dm.dokmag_id  = mw.dokmag_id 
										and dm.status <> 'S'
										and mw.dokmag_id = :dmid and mw.status = 0", _conn);
                    _cmd.Parameters.AddWithValue("dmid", dokmag_id);

                    // ExecuteScalar returns null when no row matches, so any non-null id means a
                    // pending dispatch record exists. The transaction is then abandoned without
                    // writing anything.
                    if (_cmd.ExecuteScalar() != null)
                    {
                        return -1;
                    }

                    if (pc_id.IndexOf('|') != -1)
                    {
                        pc_id = pc_id.Replace("|", "");
                        filia_id = 0;
                    }

                    string filiaSQL = "null";
                    if (filia_id > 0)
                        filiaSQL = ":FILIAID";

                    _cmd = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
																		STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
																		STATUS, ZNACZNIK, FILIA_ID)
																values
																	(
																	:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
																	:STAN_PO, :UZYT_ID, :DATA_WPROWADZENIA, :RODZAJ_WYDRUKU, 
																	:STATUS, :ZNACZNIK," + filiaSQL + ")", _conn);
                    _cmd.Parameters.AddWithValue("DOK_ID", dokmag_id);

                    // An empty print marker defaults to "B".
                    if (rodzaj_wz == "")
                    {
                        rodzaj_wz = "B";
                    }

                    _cmd.Parameters.AddWithValue("ZNACZNIK", rodzaj_wz);
                    _cmd.Parameters.AddWithValue("RODZAJ_DOKUMENTU", 'W');
                    _cmd.Parameters.AddWithValue("PC_ID", pc_id + "W");
                    _cmd.Parameters.AddWithValue("STAN_PRZED", "N");
                    if (filia_id > 0)
                        _cmd.Parameters.AddWithValue("FILIAID", filia_id);
                    _cmd.Parameters.AddWithValue("STAN_PO", "O");
                    _cmd.Parameters.AddWithValue("UZYT_ID", uzyt_id);
                    _cmd.Parameters.AddWithValue("DATA_WPROWADZENIA", DateTime.Now);
                    _cmd.Parameters.AddWithValue("STATUS", "N");
                    _cmd.Parameters.AddWithValue("RODZAJ_WYDRUKU", "Z");

                    _cmd.ExecuteNonQuery();

                    // This two-argument overload opens its own connection. Its insert therefore
                    // commits on its own and is not undone if this transaction is rolled back.
                    UtworzDokumentDoWydania(dokmag_id, priorytet);

                    _t.Commit();
                    return 1;
                }
                catch (Exception _ex)
                {
                    _t.Rollback();

                    SVLog _log = new SVLog();
                    _log.ZapiszBlad("WydrukujPonownieDokumentWydania", "dokmag_id = " + dokmag_id.ToString(), _ex);

                    return -1;
                }
            }

        }

        /// <summary>
        /// Opens a connection only for the insert and discards the new wydanie_id.
        /// </summary>
        public void UtworzDokumentDoWydania(int dokmag_id, int priorytet)
        {
            using (PgSqlConnection _conn = GetConnectionPostG())
            {
                UtworzDokumentDoWydania(dokmag_id, priorytet, _conn);
            }
        }

        /// <summary>
        /// Puts the goods-issue document on the dispatch desk (status 0) on the caller's connection. The
        /// warehouse and forwarding barcodes are "21"/"22" + the id padded to 10 digits + a check digit.
        /// </summary>
        public int UtworzDokumentDoWydania(int dokmag_id, int priorytet, PgSqlConnection conn)
        {
            // The id is taken from the sequence before the insert because both barcodes are
            // derived from it. This overload has no try/catch, so failures reach the caller.
            int wydanieId = new PgSqlCommand("select nextval('magazyn_wydanie_wydanie_id_seq')", conn).ExecuteScalar().ToInt();
            string kod = wydanieId.ToString().PadLeft(10, '0');
            string kodMag = "21" + kod;
            string kodSp = "22" + kod;
            PgSqlCommand cmd = new PgSqlCommand(@"insert into magazyn_wydanie (wydanie_id, dokmag_id, priorytet, status, kod_mag, kod_sp)
                                        values (:wid, :dmid, :prio, 0, :kodMag, :kodSp)", conn);
            cmd.Parameters.AddWithValue("wid", wydanieId);
            cmd.Parameters.AddWithValue("dmid", dokmag_id);
            cmd.Parameters.AddWithValue("prio", priorytet);
            // For example, id 7 gives "210000000007" and "220000000007", each followed by its own
            // check digit from PrzeliczSumeKontrolna.
            cmd.Parameters.AddWithValue("kodMag", kodMag + PrzeliczSumeKontrolna(kodMag));
            cmd.Parameters.AddWithValue("kodSp", kodSp + PrzeliczSumeKontrolna(kodSp));
            cmd.ExecuteNonQuery();
            return wydanieId;
        }

    }


}
