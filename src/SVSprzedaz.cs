/*
 * Database operations on PostgreSQL for warehouse documents and their lines (dokument_mag,
 * pozycja) and sales documents (dokument_sp), run through the Devart driver. Most public methods
 * open their own connection and transaction, call an overload that takes a PgSqlConnection, and
 * commit only when that call succeeds. The overloads that take a connection start no transaction
 * of their own, so several steps can share one commit. Reservations are built in a chain: the
 * public overload calls the connection overload, which adds an edit lock, which calls the overload
 * with uwagi that takes a number and inserts the document. Errors are logged through SVLog and
 * then either rethrown or turned into false, 0 or null, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls;
using System.Data.Common;
using SelroTro.Ogolne;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;

namespace SelroTro.MotoDB
{
	/// <summary>
	/// metody związane z live.dokument_sp i live.dokument_mag
	/// </summary>
	public partial class SVSprzedaz : SVDBManager
	{
		/// <summary>
		/// Sets poz_id_oczek on line pozIdMM to pozIdOczek on the caller's connection, so any
		/// transaction around it belongs to the caller.
		/// </summary>
		internal void PolaczPozycjeMMOczek(PgSqlConnection polaczenie, Int32 pozIdOczek, Int32 pozIdMM)
		{
			var t = "update pozycja set poz_id_oczek = :pozIdOczek where poz_id=:pozIdMM";
			using (var cmd = new PgSqlCommand(t, polaczenie))
			{
				cmd.Parameters.Add(":pozIdOczek", pozIdOczek);
				cmd.Parameters.Add(":pozIdMM", pozIdMM);
				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// tworzenie specyficznej rezerwacji dla oczekujących, aby można było zapisać numeracje
        /// </summary>
        /// <param name="oczekujace"></param>
        /// <returns></returns>
        public bool ZalozRezerwacjeOczekujace(List<CLZamowienie> oczekujace, DataRow dr_kontr, bool odblok_gotowka, string uwagiMco, bool odbiorOsobisty, int login_id)
        {
            SVLog slog = new SVLog();
            // Joins each order's WierszPytanie with spaces; the text is used only in the log entry
            // below.
            string wiersze = "";
            foreach (CLZamowienie zam in oczekujace)
                wiersze += zam.WierszPytanie + " ";
            // Stays int.MinValue unless the out overload assigns the created document id; either
            // way the value is logged.
            int dokMagIdOczek = int.MinValue;
            bool wynik = ZalozRezerwacjeOczekujace(oczekujace, dr_kontr, odblok_gotowka, uwagiMco, odbiorOsobisty, login_id, out dokMagIdOczek);
            // Writes the call's parameters on every call, not only on failure, by passing a new
            // Exception to the error log; dr_kontr is read at indexes 23 and 29, so the row needs
            // at least 30 columns.
            slog.ZapiszBlad("ZalozRezerwacjeOczekujace - logws", String.Format(@"wiersze oczekujace = {0}, kontrahent = {1} {2}, odblok_gotowka = {3}, 
                uwagiMco = {4}, odbiorOsobisty = {5}, dokMagIdOczek = {6}", wiersze, dr_kontr[23], dr_kontr[29], odblok_gotowka, uwagiMco, odbiorOsobisty, dokMagIdOczek), new Exception());
            return wynik;
        }

		public bool ZamknijRezerwacjeInternetowa(int dokmag_id, int uzyt_id)
		{
			using (var conn = GetConnectionPostG())
			using (var ts = conn.BeginTransaction())
			{
				try
				{
					// Runs the update and the history write inside this transaction, so both are
					// committed together.
					var wynik = ZamknijRezerwacjeInternetowa(dokmag_id, uzyt_id, conn);

					ts.Commit();

					return wynik;
				}
				catch (Exception ex)
				{
					var s_log = new SVLog();
					s_log.ZapiszBlad("ZamknijRezerwacjeInternetowa", "bezpośrednie połączenie  dokmag_id=" + dokmag_id.ToString(), ex);
					// The wrapper has an empty message, so callers find the real cause in
					// InnerException.
					throw new Exception("", ex);
				}
			}
		}
		/// <summary>
		/// Closes a reservation by setting status 'Z', stamping the database's current date and the
		/// user, then writes a "status=Z|I" history entry on the same connection; it returns true
		/// or throws, never false.
		/// </summary>
		public bool ZamknijRezerwacjeInternetowa(int dokmag_id, int uzyt_id, PgSqlConnection conn)
		{
			try
			{
				var cmd = new PgSqlCommand(
							@"update dokument_mag set status='Z', data_modyfikacji=current_date, uzyt_id=:uzid
								where dokmag_id=:dmid", conn);

				cmd.Parameters.AddWithValue("uzid", uzyt_id);
				cmd.Parameters.AddWithValue("dmid", dokmag_id);

				cmd.ExecuteNonQuery();

				List<string> s_logi = new List<string>();
				s_logi.Add("status=Z|I");

				var s_historia = new SVHistoria();
				s_historia.ZapiszWHistorii(
						uzyt_id, "DOKUMENT_MAG", dokmag_id, s_logi, conn);

				return true;
			}
			catch (Exception ex)
			{
				var s_log = new SVLog();
				// Logged here and again by the wrapper overload when called through it, so one
				// failure can produce two log entries.
				s_log.ZapiszBlad("ZamknijRezerwacjeInternetowa", "dokmag_id=" + dokmag_id.ToString(), ex);
				throw new Exception("", ex);
			}
		}
		/// <summary>
		/// Recomputes bit 2 of znacznik on waiting lines (rodzaj 'O') of a branch: it builds a pool
		/// of open order quantity per article, then walks the lines oldest first and marks each one
		/// that the remaining pool still covers.
		/// </summary>
		public bool AnalizujStatusOczekujacych(int filia_id)
		{
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();

				try
				{
					// Lines whose znacznik has the bit of value 4 set are left out of both
					// queries.
					string zz = " and  (p.znacznik & " + 4 + ")=0 ";

					var da = new PgSqlDataAdapter(
									@"select distinct art_id, filia_id from dokument_mag dm, pozycja p
									where dm.dokmag_id=p.dokmag_id
									and rodzaj='O' " + zz, conn);

					var ds = new DataSet();

					da.Fill(ds);
					// The pool is the open quantity (ordered minus realized) of status '0' order
					// lines plus the full quantity of status '1' lines whose order status is 0, 1
					// or 2, for this branch only, excluding orders of user id 2000.
					var cmdZam = new PgSqlCommand(
									@"select sum(p.suma) from
								(select sum(ilosc_zamowiona - ilosc_zrealizowana) as suma from pozycja_zamowienia zp, zamowienie z
										where art_id=:artid and status='0' and zp.zam_id=z.zam_id and z.filia_id=:filiaid and z.uzyt_id <> 2000
							union all
								select sum(ilosc) as suma from pozycja_zamowienia zp, zamowienie z
										where art_id=:artid and status='1' and zp.zam_id=z.zam_id and z.status_zamowienia in (0, 1, 2) and z.filia_id=:filiaid and z.uzyt_id <> 2000) p",
									conn);

					cmdZam.Parameters.Add("artid", PgSqlType.Int);
					cmdZam.Parameters.Add("filiaid", filia_id);
					var liczniki = new Dictionary<int, decimal>();

					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						var artid = int.Parse(dr["art_id"].ToString());
						var wynik = Decimal.Zero;

						cmdZam.Parameters["artid"].Value = artid;
						var spr = cmdZam.ExecuteScalar();

						// A sum over no rows comes back as DBNull, whose ToString is empty, so
						// such articles get a pool of zero.
						if (spr != null && spr.ToString() != "")
						{
							wynik = decimal.Parse(spr.ToString());
						}

						// Every article found gets an entry, even with zero, so its lines are
						// still processed below.
						liczniki[artid] = wynik;
					}
					// Ordering by modification time lets older waiting lines take the pool before
					// newer ones.
					var da2 = new PgSqlDataAdapter(
						                   @"select poz_id, art_id, ilosc, znacznik from dokument_mag dm, pozycja p
									where dm.dokmag_id=p.dokmag_id and dm.filia_id=:filiaid
									and rodzaj='O' " + zz + " order by p.data_modyfikacji", conn);
					da2.SelectCommand.Parameters.Add("filiaid", filia_id);
					var ds2 = new DataSet();
					da2.Fill(ds2);

					var cmd = new PgSqlCommand("update pozycja set znacznik=:znacz where poz_id=:pid", conn);
					cmd.Parameters.Add("pid", PgSqlType.Int);
					cmd.Parameters.Add("znacz", PgSqlType.Int);

					foreach (DataRow dr2 in ds2.Tables[0].Rows)
					{
						var artid = int.Parse(dr2["art_id"].ToString());
						var pozid = int.Parse(dr2["poz_id"].ToString());
						var znacznik = int.Parse(dr2["znacznik"].ToString());
						var ilosc_r = decimal.Parse(dr2["ilosc"].ToString());
						var w_magaz = Decimal.Zero;

						// Articles with no entry are left untouched; lines whose pool is used
						// up are still updated and get bit 2 cleared.
						if (liczniki.TryGetValue(artid, out w_magaz))
						{
							// Example: pool 10 with lines of 4 then 8; the first gets bit 2 set
							// and leaves 6, the second has 6 − 8 < 0, so bit 2 is cleared and the
							// pool drops to zero.
							if (w_magaz - ilosc_r < 0)
							{
								// 0xFFFD clears only the bit of value 2 among the low 16 bits.
								znacznik = (znacznik & 0xFFFD);
							}
							else
							{
								znacznik = (znacznik | 2);
							}

							cmd.Parameters["pid"].Value = pozid;
							cmd.Parameters["znacz"].Value = znacznik;
							cmd.ExecuteNonQuery();

							var wynik2 = w_magaz - ilosc_r;

							// A line that uses the pool exactly is still marked as covered above,
							// but it leaves zero for the next line.
							if (wynik2 > 0)
							{
								liczniki[artid] = wynik2;
							}
							else
							{
								// Once the pool reaches zero or below it is kept at zero, so
								// later waiting lines for it get their coverable flag cleared.
								liczniki[artid] = Decimal.Zero;
							}
						}
					}

					// All flag updates commit at once; on any error they are rolled back and the
					// method reports false instead of throwing.
					ts.Commit();

					return true;
				}
				catch (Exception ex)
				{
					ts.Rollback();
					var s_log = new SVLog();
					s_log.ZapiszBlad("AnalizujStatusOczekujacych", "", ex);
					return false;
				}
			}
		}
		/// <summary>
		/// To ma służyć aby weryfikować czy wystawić korektę w stosunku do
		/// faktury w formacie PDF
		/// oraz by ProformaMBS nie miała korekty
		/// </summary>
		/// <param name="doksp_id"></param>
		/// <param name="doksp_id_koryg"></param>
		/// <returns></returns>
		public bool SprawdzCzyMoznaWystawicKorekte(int doksp_id, int doksp_id_koryg)
		{
			// A correction is allowed only when doksp_id is the earliest-issued unprinted
			// (stan_wydrukowania 'N') document of kind K, T or '{' linked to doksp_id_koryg;
			// ExecuteScalar takes the first row of that order.
			using (var conn = GetConnectionPostG())
			{
				var cmd = new PgSqlCommand(
								@"select doksp_id from dokument_sp where rodzaj in ('K','T','{') and
								 id_powiazanego=:koryg" +
								@" and stan_wydrukowania='N' order by data_wystawienia", conn);
				cmd.Parameters.Add("koryg", doksp_id_koryg);

				var wynik = cmd.ExecuteScalar();

				// Example: with unprinted corrections 101 (issued first) and 105, asking for 105
				// returns false; with no linked rows the result is null or empty and also false.
				if (wynik != null && wynik.ToString() != ""
					&& int.Parse(wynik.ToString()) == doksp_id)
				{
					return true;
				}
					return false;

			}
		}
		/// <summary>
		/// jak podpowiada - dokument rezerwacji
		/// </summary>
		/// <param name="filia_id">filia id</param>
		/// <param name="kontr_id">kontrahent</param>
		/// <param name="drukowanie_uwag">drukowanie uwag C, R lub N</param>
		/// <param name="uzyt_id">login id</param>
		/// <param name="kurs">kurs</param>
		/// <param name="nr_waluty">numer waluty</param>
		/// <param name="nr_magazynu">numer magazynu</param>
		/// <param name="id_tabeli_kursu">id tabeli kursu</param>
		/// <param name="docelowo">docelowe</param>
		/// <returns></returns>
		private int UtworzNowaRezerwacje(int filia_id, int kontr_id, char drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo)
		{
			// On failure it rolls back and returns 0 without logging here; the innermost overload
			// has already logged before rethrowing.
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();

				try
				{
					var wynik = UtworzNowaRezerwacje(filia_id, kontr_id, drukowanie_uwag, uzyt_id, kurs, nr_waluty, nr_magazynu, id_tabeli_kursu, docelowo, conn);
					ts.Commit();
					return wynik;
				}
				catch (Exception)
				{
					ts.Rollback();
					return 0;
				}
			}
		}
		/// <summary>
		/// jak podpowiada - dokument rezerwacji
		/// </summary>
		/// <param name="filia_id">filia id</param>
		/// <param name="kontr_id">kontrahent</param>
		/// <param name="drukowanie_uwag">drukowanie uwag C, R lub N</param>
		/// <param name="uzyt_id">login id</param>
		/// <param name="kurs">kurs</param>
		/// <param name="nr_waluty">numer waluty</param>
		/// <param name="nr_magazynu">numer magazynu</param>
		/// <param name="id_tabeli_kursu">id tabeli kursu</param>
		/// <param name="docelowo">docelowe</param>
		/// <returns></returns>
		public int UtworzNowaRezerwacje(int filia_id, int kontr_id, char drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo, bool odbiorOsobisty)
		{
			// Creates the reservation, then records personal pickup through
			// DokumentMagazynowyService on the same connection, so both changes commit together or
			// not at all; 0 tells callers it failed.
			using (var conn = GetConnectionPostG())
			using (var ts = conn.BeginTransaction())
			{
				try
				{
					var wynik = UtworzNowaRezerwacje(filia_id, kontr_id, drukowanie_uwag, uzyt_id, kurs, nr_waluty, nr_magazynu, id_tabeli_kursu, docelowo, conn);

					var srv = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
					srv.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(wynik, odbiorOsobisty);

					ts.Commit();
					return wynik;
				}
				catch (Exception ex)
				{
					var log = new SVLog();
					log.ZapiszBlad("UtworzNowaRezerwacje", "", ex);
					return 0;
				}
			}
		}
		/// <summary>
		/// Creates the reservation with empty remarks and locks it for editing as kind 'X' for the
		/// user; exceptions from either step reach the caller, which owns the transaction.
		/// </summary>
		internal int UtworzNowaRezerwacje(int filia_id, int kontr_id, char drukowanie_uwag, int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo, PgSqlConnection connection)
		{
            var wynik = UtworzNowaRezerwacje(filia_id, kontr_id, drukowanie_uwag, uzyt_id, kurs, nr_waluty, nr_magazynu, id_tabeli_kursu, docelowo, string.Empty, connection);
            new SVDokument().ZablokujDokumentDoEdycji(wynik, 'X'.ToString(), uzyt_id, connection);
            return wynik;
		}

        /// <summary>
        /// Rezerwacja do której dostaną się wszyscy (nie posiadająca szczegółów klienta).
        /// </summary>
        /// <param name="filia_id"></param>
        /// <param name="kontr_id"></param>
        /// <param name="drukowanie_uwag"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="kurs"></param>
        /// <param name="nr_waluty"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="id_tabeli_kursu"></param>
        /// <param name="docelowo"></param>
        /// <returns></returns>
        internal int UtworzNowaRezerwacje(int filia_id, int kontr_id, char drukowanie_uwag,
			int uzyt_id, decimal kurs, int nr_waluty, int nr_magazynu, int id_tabeli_kursu, char docelowo, string uwagi,
			PgSqlConnection conn)
		{
			try
			{
				// The number is drawn from the 'X' sequence of the branch on the caller's
				// connection.
				var numer = PobierzNumer('X', filia_id, conn);

				var svDokument = new SVDokument();

				// Inserts a kind 'X' warehouse document with status 'Z', zero amounts and
				// ZnacznikDokMag.BRAK, and returns the new id.
				return svDokument.UtworzNowyDokumentMag('X', 'Z', numer, uwagi, drukowanie_uwag, uzyt_id, kurs, kontr_id,
					Decimal.Zero, Decimal.Zero, nr_waluty, nr_magazynu, "", id_tabeli_kursu, "", docelowo, 'N',
				    Decimal.Zero, filia_id, "", (ZnacznikDokMag.BRAK), 'N', conn);
			}
			catch (Exception errwo)
			{
				var log = new SVLog();
				log.ZapiszBlad("UtworzNowaRezerwacje", "", errwo);
				// Rethrows the original exception with its stack, leaving rollback to whoever
				// opened the transaction.
				throw;
			}
		}
		/// <summary>
		/// Creates a kind '6' sales document with a placeholder number, sets a payment method and
		/// locks it for the user, all in one transaction; it returns the new id, or 0 after
		/// rollback.
		/// </summary>
		public int UtworzNowaProforme(int filia_id, int kontr_id, int uzyt_id, decimal kurs, int nr_waluty, int id_tabeli_kursu)
		{
			using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();
				try
				{
					var numer = PobierzFormatNumeru('6', filia_id, conn);

					// Keeps the text before the first space and appends " PRZYGOTOWANIE", for
					// example "ABC XYZ" becomes "ABC PRZYGOTOWANIE"; a format with no space makes
					// IndexOf return -1, Substring throw, and the method return 0.
					numer = numer.Substring(0, numer.IndexOf(' ')) + " PRZYGOTOWANIE";

					var svDokument = new SVDokument();

					var s_kontrahent = new SVKontrahent();
					// The contractor must exist, because an empty table makes Rows[0] throw; a
					// null nr_faktora leaves the factor number at 0.
					var dr_kontrahent = s_kontrahent.ZaladujKontrahenta(kontr_id, "", "", conn).Rows[0];
					var nrFaktora = 0;
					if (!dr_kontrahent.IsNull("nr_faktora"))
					{
						nrFaktora = dr_kontrahent["nr_faktora"].ToInt();
					}

					var dokSp = svDokument.UtworzNowyDokumentSp(kontr_id, numer, '6', -1,
										DateTime.Now, nr_waluty, kurs, Decimal.Zero, Decimal.Zero, Decimal.Zero,
										-1, DateTime.Now, 'N', "", 'N', uzyt_id, nrFaktora,
										'Z', "", id_tabeli_kursu,
										-1, Decimal.Zero, "", filia_id, conn);

					// With no ORDER BY, the payment method is whichever row of s_sposob_platnosci
					// the query returns first.
					var cmd = new PgSqlCommand("update dokument_sp set nr_sposobu_platnosci=(select nr_sposobu_platnosci from s_sposob_platnosci limit 1) where doksp_id=:dokspid", conn);
					cmd.Parameters.Add("dokspid", dokSp);
					cmd.ExecuteNonQuery();
					//zablokuj dokument
					var svd = new SVDokument();
					svd.ZablokujDokumentDoEdycji(dokSp, '6'.ToString(), uzyt_id, conn);

					ts.Commit();

					return dokSp;
				}
				catch (Exception errwo)
				{
					ts.Rollback();
					var log = new SVLog();
					log.ZapiszBlad("UtworzNowaProforme", "", errwo);
					return 0;
				}
			}
		}
		/// <summary>
		/// dodawanie pozycji proforma MBS
		/// </summary>
		/// <param name="doksp_id">dokument sprzedaży id</param>
		/// <param name="art_id">artykuł id</param>
		/// <param name="kontr_id">kontrahent id</param>
		/// <param name="uzyt_id">login id</param>
		/// <param name="ilosc">ilość</param>
		/// <param name="cena">cena</param>
		/// <param name="rabat">rabat</param>
		/// <param name="nr_stawki_vat">numer stawki vat</param>
		/// <param name="nr_waluty">numer waluty</param>
		/// <param name="nr_magazynu">numer magazynu</param>
		/// <param name="zmieniona_nazwa">zmieniona nazwa</param>
		/// <param name="sposob_podsumowania">sposób podsumowania</param>
		/// <param name="sztywna_cena">sztywna cena T|N</param>
		/// <param name="proforma">czy jest "proforma"</param>
		/// <param name="docelowo">docelowo</param>
		public int NowaPozycjaProformyPlus(int doksp_id, int art_id, int kontr_id, int uzyt_id, decimal ilosc, decimal cena,
            decimal rabat, int nr_stawki_vat, int nr_waluty, int nr_magazynu, string zmieniona_nazwa, int sposob_podsumowania,
											char sztywna_cena, bool proforma, char docelowo)
		{
            // Adds one line to the sales document; when proforma is set and the article's
            // regeneracja_id points to an existing article, it also adds a line for that article
            // and links the two.
            using (var conn = GetConnectionPostG())
            {
                var ts = conn.BeginTransaction();
                try
                {
                    var svPozycja = new SVPozycje();
                    var poz_id = svPozycja.UtworzNowaPozycje(-1, art_id, -1, ilosc, Decimal.Zero, cena, nr_stawki_vat, rabat, sztywna_cena, Decimal.Zero, DateTime.MinValue, -1, uzyt_id, doksp_id, 'O', docelowo, zmieniona_nazwa, 'F', nr_magazynu, Decimal.Zero, conn);

                    if (proforma)
                    {
                        var db = new PgSqlDataAdapter(
                                              @"select * from artykul a where art_id=(select regeneracja_id from artykul where art_id=:artid)", conn);
                        db.SelectCommand.Parameters.Add("artid", art_id);
                        var ds = new DataSet();
                        db.Fill(ds);

                        // A null regeneracja_id makes the subquery null and returns no rows, so
                        // only the first line is added.
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            var dr = ds.Tables[0].Rows[0];

                            var sa = new SVArtykul();
                            // The price is the 15th '|'-separated field of ZwrocArtykul's result;
                            // a shorter string throws and the whole addition is rolled back.
                            var cenaReg = (sa.ZwrocArtykul(dr["art_id"].ToInt(), kontr_id, nr_waluty, true, nr_magazynu, false).Split('|')[14]).ToDecimal();

                            // The linked line uses the same quantity, zero discount and the linked
                            // article's own name.
                            var poz_id2 = svPozycja.UtworzNowaPozycje(-1, dr["art_id"].ToInt(), -1, ilosc, Decimal.Zero, cenaReg, nr_stawki_vat,
                                                      Decimal.Zero, sztywna_cena, Decimal.Zero, DateTime.MinValue, -1, uzyt_id, doksp_id, 'O', 'F',
                                                      dr["nazwa"].ToString(), 'F', nr_magazynu, Decimal.Zero, conn);

                            OznaczRegIdNaPozycji(poz_id, poz_id2, conn);
                        }
                    }

                    // The totals are recomputed after both lines exist and before commit, so they
                    // include the linked line.
                    PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);

                    ts.Commit();
                    // Only the first line's id is returned, even when a linked line was added.
                    return poz_id;
                }
                catch (Exception errwo)
                {
                    ts.Rollback();
                    var log = new SVLog();
                    log.ZapiszBlad("NowaPozycjaProformyPlus", "", errwo);
                    return 0;
                }
            }
		}

        /// <summary>
        /// anulowanie faktury
        /// </summary>
        /// <param name="doksp_id_anul"></param>
        /// <param name="numer"></param>
        /// <param name="kontr_id"></param>
        /// <param name="uwagi"></param>
        /// <param name="sposob_podsumowania"></param>
        /// <param name="filia_id"></param>
        /// <param name="uzyt_id"></param>
        /// <param name="utworz_rezerwacje"></param>
        /// <param name="faktura_paragonowa"></param>
        /// <param name="lokalizacjaZwroty"></param>
        /// <returns></returns>
		public int[] AnulujDokumentSp(int doksp_id_anul, string numer, int kontr_id, string uwagi, int sposob_podsumowania, int filia_id,
		                              int uzyt_id, bool utworz_rezerwacje, bool faktura_paragonowa, out LokalizacjaZwroty[] lokalizacjaZwroty)
		{
            // Assigned first so that a failure before the locations are written leaves the out
            // value null.
            lokalizacjaZwroty = null;
            using (var conn = GetConnectionPostG())
			{
				var ts = conn.BeginTransaction();

				try
				{
					// Cancels the document, records return locations, then removes the receivable,
					// all in one transaction.
					var result = AnulujDokumentSp(doksp_id_anul, numer, kontr_id, uwagi, sposob_podsumowania, filia_id,
					                              uzyt_id, utworz_rezerwacje, faktura_paragonowa, conn);

                    ZapiszAnulowaneNaLokalizacjeZwroty(doksp_id_anul, uzyt_id, conn, out lokalizacjaZwroty);

					SVWierzytelnosc s_wierz = new SVWierzytelnosc();
					s_wierz.UsunWierzytelnosc(doksp_id_anul, 0, conn);

					ts.Commit();

					return result;
				}
				catch (Exception ex)
				{
					ts.Rollback();
					var s_log = new SVLog();
					s_log.ZapiszBlad("AnulujDokumentSp", "doksp_id_anul=" + doksp_id_anul.ToString(), ex);
					// If the failure comes after the locations were written, lokalizacjaZwroty can
					// be non-null while the returned array is null.
					return null;
				}
			}
		}
	}
}
