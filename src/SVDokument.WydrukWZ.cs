/*
 * Creates and prints warehouse (dokument_mag) and sales (dokument_sp) documents on PostgreSQL.
 * UtworzNowyDokumentSp inserts a dokument_sp row whose id comes from a sequence. WystawWZ turns an
 * existing dokument_mag row into a new WZ-type document by moving its positions onto it, then runs
 * summarising, reservation, margin and deposit steps through other services. Print-state changes
 * go through the eleven-parameter ZmienStanWydrukuDok, which locks the document row, computes the
 * next stan_wydrukowania, writes history and inserts rows into kolejka_wydruku. WydrukujUtworzWZ,
 * AktualizujNumerPrzewozowy and the nine-argument ZmienStanWydrukuDok open their own connection
 * and transaction; overloads that take a connection leave commit and rollback to the caller.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;
using SelroTro.MotoDB.WMSSettings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SelroTro.MotoDB
{
    public partial class SVDokument : SVDBManager
	{
		/// <summary>
		/// Inserts one dokument_sp row on the caller's connection and returns its new doksp_id.
		/// Optional values (id_powiazanego, both dates, tytul_korekty_id, nr_sposobu_platnosci,
		/// kontr_id) become SQL null by splicing the literal null into the VALUES list instead of a
		/// placeholder when they are zero or less or DateTime.MinValue. The shared parameters are
		/// bound by UstawParametryWZapytaniuSQL. Any exception is logged and rethrown, so the
		/// caller's transaction can roll back.
		/// </summary>
		internal int UtworzNowyDokumentSp(int kontr_id, string numer, char rodzaj, int id_powiazanego, 
			DateTime data_transakcji, int nr_waluty, decimal kurs, decimal skonto, decimal netto,
            decimal vat, int nr_sposobu_platnosci, DateTime termin_platnosci, char elektroniczny, string uwagi,
            char drukowanie_uwag, int uzyt_id, int nr_faktora, char status, string nr_dok_powiazanego,
            int id_tabeli_kursu, int tytul_korekty_id, decimal wartosc_faktury,
            string nr_fakt_dostawcy, int filia_id, bool czy_dopisać_id_gdy_Z, int znacznik, bool logowac_utworzenie, char typ, PgSqlConnection conn, string numer_przewozowy = null)
		{
			try
			{
				// pobranie z sekwencji id dla nowego dokumentu.
				int dokSp_id = int.Parse(new PgSqlCommand("select nextval('dokument_sp_doksp_id_seq')", conn).ExecuteScalar().ToString());
			
				// tzreba ustawic wlasciwa składnię dla dat: NULL. string zamiast parametrów
				string id_powiazanego_string = id_powiazanego <= 0 ? "null" : ":ID_POWIAZANEGO";
				// Example: data_transakcji equal to DateTime.MinValue yields the text null, so the
				// SQL has no :DATA_TRANSAKCJI placeholder for that column.
				string dataTransakcji_string = data_transakcji==DateTime.MinValue?"null":":DATA_TRANSAKCJI";
				string terminPlatnosci_string = termin_platnosci == DateTime.MinValue ? "null" : ":TERMIN_PLATNOSCI";
				string tytul_korekty_id_string = tytul_korekty_id <= 0 ? "null" : ":TYTUL_KOREKTY_ID";
		        string numer_platnosci_string = nr_sposobu_platnosci <= 0 ? "null" : ":NR_SPOSOBU_PLATNOSCI";

				string kontr_skrot_string = "null";
				string kontr_skrot = null;
                if (kontr_id > 0)
				{
                    // The contractor's skrot is copied onto the document. A missing row or an
                    // empty skrot throws InvalidOperationException, which the catch below logs and
                    // rethrows.
                    kontr_skrot = conn.QuerySingleOrDefault<string>("select skrot from kontrahent where kontr_id=:contractorId",
						new
						{
							contractorId = kontr_id
						});

                    if (string.IsNullOrEmpty(kontr_skrot))
                    {
                        throw new InvalidOperationException(string.Format("Contractor with Id [{0}] was not found!", kontr_id));
                    }

					kontr_skrot_string = ":KONTR_SKROT";
				}

                // Same rule as for kontr_skrot: a kontr_id of zero or less stores null in both
                // KONTR_ID and KONTR_SKROT.
                string kontr_id_string = "null";
                if (kontr_id > 0)
				{
                    kontr_id_string = ":KONTR_ID";
				}

				PgSqlCommand cmd = new PgSqlCommand(@"insert into dokument_sp(DOKSP_ID, KONTR_ID, NUMER, RODZAJ, ID_POWIAZANEGO, DATA_WYSTAWIENIA, 
															DATA_TRANSAKCJI, NR_WALUTY, KURS, SKONTO, NETTO, VAT, NR_SPOSOBU_PLATNOSCI, TERMIN_PLATNOSCI,
															ELEKTRONICZNY, UWAGI, DRUKOWANIE_UWAG, UZYT_ID, UTWORZYL_ID, NR_FAKTORA, STATUS, NR_DOK_POWIAZANEGO,
															ID_TABELI_KURSU, TYTUL_KOREKTY_ID, WARTOSC_FAKTURY, NR_FAKT_DOSTAWCY, ZNACZNIK ,FILIA_ID, KONTR_SKROT, PODTYP, numer_przewozowy)
															values
														(:DOKSP_ID, " + kontr_id_string + @", :NUMER, :RODZAJ, " + id_powiazanego_string + @", current_timestamp," + dataTransakcji_string + @", :NR_WALUTY, :KURS, :SKONTO, :NETTO, :VAT, " + numer_platnosci_string + @", " + terminPlatnosci_string + @",
														:ELEKTRONICZNY, :UWAGI, :DRUKOWANIE_UWAG, :UZYT_ID, :UTWORZYL_ID, :NR_FAKTORA, :STATUS, :NR_DOK_POWIAZANEGO,
														:ID_TABELI_KURSU, " + tytul_korekty_id_string + @", :WARTOSC_FAKTURY, :NR_FAKT_DOSTAWCY, :ZNACZNIK, :FILIA_ID," + kontr_skrot_string + @", :TYP, :numerprzewozowy )", conn);
                // Binds the parameters common to the insert onto cmd, receiving dokSp_id and a
                // final argument of 0; its result is assigned back to uwagi.
                uwagi = UstawParametryWZapytaniuSQL(kontr_id, numer, rodzaj, id_powiazanego, data_transakcji, nr_waluty, kurs, skonto, netto,
                    vat, nr_sposobu_platnosci, termin_platnosci, elektroniczny, uwagi, drukowanie_uwag, uzyt_id, nr_faktora, status,
                    nr_dok_powiazanego, id_tabeli_kursu, 
                    tytul_korekty_id, wartosc_faktury, nr_fakt_dostawcy, filia_id, czy_dopisać_id_gdy_Z, typ, numer_przewozowy, 
                    dokSp_id, cmd, 0);

				// KONTR_SKROT is bound only when the SQL text contains the :KONTR_SKROT
				// placeholder, which is exactly when kontr_id > 0.
				if (kontr_id > 0)
				{
					cmd.Parameters.AddWithValue("KONTR_SKROT", kontr_skrot);
				}
				cmd.Parameters.AddWithValue("ZNACZNIK", znacznik);
				cmd.ExecuteNonQuery();

				// History entries use the form column=new|previous; here uzyt_id and the current
				// local time are logged with previous value 0 under DOKUMENT_SP and the new id.
				if (logowac_utworzenie)
				{
					SVHistoria historia = new SVHistoria();
					List<string> zmiany = new List<string>();
					zmiany.Add("uzyt_id=" + uzyt_id.ToString() + "|0");
					zmiany.Add("data_modyfikacji=" + DateTime.Now.ToString() + "|0");
					historia.ZapiszWHistorii(uzyt_id, "DOKUMENT_SP", dokSp_id, zmiany, conn);
				}

                return dokSp_id;
			}
			catch (Exception e)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("UtworzNowyDokumentSp", "", e);
				throw;
			}
		}

        /// <summary>
        /// Runs WystawWZ inside its own connection and transaction. WystawWZ reports failure by
        /// returning "" (an exception was logged) or "BRAK" (no source row or no positions moved)
        /// rather than throwing, so the returned string alone decides between rollback and commit.
        /// dokmag_new can already hold an id when the result is "BRAK" and the work is rolled back.
        /// </summary>
        public string WydrukujUtworzWZ(int dokmag_id, int uzyt_id, string stacja, int filia_id, 
            bool drukuj_fizycznie_wz, string rodzaj_wydruku, int sposob_podsumowania,
            out int dokmag_new)
        {
            dokmag_new = 0;
			
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                PgSqlTransaction tran = conn.BeginTransaction();

                string numer_wz = WystawWZ(dokmag_id, uzyt_id, stacja, filia_id, drukuj_fizycznie_wz, rodzaj_wydruku, sposob_podsumowania, out dokmag_new, conn);

                if ((numer_wz == "") || (numer_wz == "BRAK"))
                {
                    tran.Rollback();
                }
                else
                {
                    tran.Commit();
                }
				return numer_wz;
			}
        }

        /// <summary>
        /// Variant on the caller's connection: it neither commits nor rolls back, so the caller
        /// must check for "" or "BRAK" itself.
        /// </summary>
        public string WydrukujUtworzWZ(int dokmag_id, int uzyt_id, string stacja, int filia_id,
            bool drukuj_fizycznie_wz, string rodzaj_wydruku, int sposob_podsumowania,
            out int dokmag_new, PgSqlConnection conn)
        {
            return WystawWZ(dokmag_id, uzyt_id, stacja, filia_id, drukuj_fizycznie_wz, rodzaj_wydruku, sposob_podsumowania, out dokmag_new, conn);
        }

        /// <summary>
        /// Builds a new WZ-type dokument_mag from the row dokmag_id: it creates the header from the
        /// source values, moves every pozycja onto it, and deletes the old header when nothing
        /// still references it. Returns the composed number text, "BRAK" when the source row is
        /// missing or owns no positions, or "" when any step inside the try throws. The steps open
        /// no transaction of their own, so undoing a failed run depends on the caller's transaction
        /// on conn.
        /// </summary>
        internal string WystawWZ(int dokmag_id, int uzyt_id, string stacja, int filia_id, 
            bool drukuj_fizycznie_wz, string rodzaj_wydruku, int sposob_podsumowania, out int dokmag_new, 
            PgSqlConnection conn)
        {
            dokmag_new = 0;
			// The source row is read before the try, so a database error here propagates to the
			// caller instead of becoming "".
			PgSqlDataAdapter da = new PgSqlDataAdapter("select * from dokument_mag where dokmag_id=" + dokmag_id.ToString(), conn);
			DataSet ds = new DataSet();
			da.Fill(ds);
			if (ds.Tables[0].Rows.Count == 0)
				return "BRAK";
			DataRow drRZ = ds.Tables[0].Rows[0];

			try
			{
				//wyznacz numer dla WZ
				string numer = "";
				char rodzaj = 'W';
				// docelowo equal to "5" switches both the numbering series and the new document's
				// kind to '3'; in every other case both are 'W'.
				if (drRZ["docelowo"].ToString() == "5")
				{
					numer = PobierzNumer('3', filia_id, conn);
					rodzaj = '3';
				}
				else
				{
					numer = PobierzNumer('W', filia_id, conn);
				}

				int uzyt_id_orig = int.Parse(drRZ["uzyt_id"].ToString());
				// numer is then extended: with a new number N, source number R, dokmag_id 120 and
				// uzyt_id 7 it becomes "N|R, dokmag_id=120, uzyt_id=7". This whole text is passed
				// as the new document's number and is also the method's return value.
				DateTime data_modyfikacji = DateTime.Parse(drRZ["data_modyfikacji"].ToString());
				//zrob nowy dokument magazynowy o rodzaju WZ
				numer = numer + "|" + drRZ["numer"].ToString() + ", dokmag_id=" + dokmag_id.ToString() +
					", uzyt_id=" + uzyt_id_orig.ToString();
				int kontr_id = 0;
				if (!drRZ.IsNull("kontr_id"))
					kontr_id = int.Parse(drRZ["kontr_id"].ToString());

				// Nullable columns map to neutral values: trasa_odbior to empty text,
				// id_tabeli_kursu to 0, external_id to null. The other columns are parsed
				// directly, so a null in kurs, netto or similar makes Parse throw and ends in the
				// catch.
				var trasa = drRZ.IsNull("trasa_odbior") ? string.Empty : (string)drRZ["trasa_odbior"];
				string pz_symbol = "K";
				int tabela_kurs_id = drRZ.IsNull("id_tabeli_kursu") ? 0 : int.Parse(drRZ["id_tabeli_kursu"].ToString());
                string external_id = drRZ.IsNull("external_id") ? null : (string)drRZ["external_id"];
				{
					// The new header gets kind '3' or 'W' and 'Z' as the next argument; its values
					// come from the source row, while uzyt_id and filia_id come from the caller.
					// znacznik_mag is parsed into ZnacznikDokMag by name or number, and only the
					// first character of drukowanie_uwag, docelowo and zbiorcze_wydanie is taken,
					// so an empty text in any of them throws.
					dokmag_new = UtworzNowyDokumentMag(rodzaj, 'Z', numer, drRZ["uwagi"].ToString(), drRZ["drukowanie_uwag"].ToString()[0], uzyt_id,
						decimal.Parse(drRZ["kurs"].ToString()), kontr_id, decimal.Parse(drRZ["netto"].ToString()),
						decimal.Parse(drRZ["vat"].ToString()), int.Parse(drRZ["nr_waluty"].ToString()), int.Parse(drRZ["nr_magazynu"].ToString()),
						"", tabela_kurs_id, drRZ["nr_zlecenia"].ToString(), drRZ["docelowo"].ToString()[0], 'N', decimal.Parse(drRZ["skonto"].ToString()), filia_id, "",
						(ZnacznikDokMag)Enum.Parse(typeof(ZnacznikDokMag), drRZ["znacznik_mag"].ToString()), drRZ["zbiorcze_wydanie"].ToString()[0],
						drRZ["sposob_przelicz"].ToString(), trasa, conn, external_id);
				}

                Console.WriteLine("SVDokument.WystawWZ... " + numer);

				//zaktualizuj w tym celu datę tworzenia
				PgSqlCommand cmdd = new PgSqlCommand("update dokument_mag set data_modyfikacji=:datamod where dokmag_id=:dmid", conn);
				// The new document takes over the source's data_modyfikacji rather than keeping
				// its own creation time.
				cmdd.Parameters.AddWithValue("datamod", data_modyfikacji);
				cmdd.Parameters.AddWithValue("dmid", dokmag_new);
				cmdd.ExecuteNonQuery();

				// utworzyl_id is copied from the source as well, so the new document shows the
				// same creator as the source.
				AktualizujUtworzylID(false, dokmag_new, int.Parse(drRZ["utworzyl_id"].ToString()), conn);

				//podepnij pozycje dokumentu RZ pod ten dokument WZ
				PgSqlCommand cmd11 = new PgSqlCommand("update pozycja set dokmag_id=:dmnew where dokmag_id=:dmold", conn);
				cmd11.Parameters.AddWithValue("dmnew", dokmag_new);
				cmd11.Parameters.AddWithValue("dmold", dokmag_id);
				// Moving the positions is the core step: when no pozycja belonged to the source,
				// "BRAK" is returned without an exception and the new header stays on the
				// connection until the caller rolls back.
				if (cmd11.ExecuteNonQuery() == 0)
					return "BRAK";

                //dodaj nowa dostawe dla nowego wz na podstawie nowej dostawy dla rezerwacji
                var repo = new WarehouseDocumentRepository(conn);
                var timeProvider = new DatabaseTimeProvider(conn);
                var docService = new DokumentMagazynowyService(repo, timeProvider);
                // Receives both ids and runs only after the positions already point at dokmag_new.
                docService.StworzDostaweDlaWzNaPodstawieRz(dokmag_id, dokmag_new);

				//Znajdź jakieś niezpodpięte pozycje
				SVPozycje svPoz = new SVPozycje();
				// Bit 8 of znacznik_mag controls two steps: here it runs AnalizujPodpieciePozycji
				// on the new document, and further down it skips marking the new document as
				// printed.
				if ((int.Parse(drRZ["znacznik_mag"].ToString()) & 8) == 8)
				{
					svPoz.AnalizujPodpieciePozycji(dokmag_new, 0, true, uzyt_id, conn);
				}

				if (pz_symbol != "K")
				{
					//dla pozycji z niemacierzystych magazynow do PZ ustaw symbol F
					PgSqlCommand cmd11ab = new PgSqlCommand("update pozycja set docelowo='F' where dokmag_id=:dmnew and docelowo='G'", conn);
					cmd11ab.Parameters.AddWithValue("dmnew", dokmag_new);
					if (cmd11ab.ExecuteNonQuery() > 0)
						svPoz.AnalizujPodpieciePozycji(dokmag_new, 0, conn);
				}

                //usun stary dokument rozchodowy jesli nie posiada zadnych pozycji 
                string query = string.Format("delete from dokument_mag where dokmag_id = {0} and not exists (select 1 from pozycja p join dokument_mag d on p.dokmag_id = d.dokmag_id and d.rodzaj = 'O' where id_powiazanej = {1})", dokmag_id, dokmag_id);
                PgSqlCommand cmdDelete = new PgSqlCommand(query, conn);
                // The source header is deleted only when no pozycja of a rodzaj 'O' dokument_mag
                // has id_powiazanej equal to it. The affected row count, 0 or 1, selects the next
                // branch.
                int affectedRows = cmdDelete.ExecuteNonQuery();

				SVSprzedaz sp = new SVSprzedaz();

                // When the source header survives, it is summarised with PodsumujDokument and then
                // released for editing; when it was deleted, both calls are skipped.
                if (0 == affectedRows)
				{
					//na jego podstawie WZ utworz fakture
					sp.PodsumujDokument(dokmag_id, true, sposob_podsumowania, true, uzyt_id, conn);
					//zwolnij RZ
					ZwolnijDokumentDoEdycji(dokmag_id, "", false, uzyt_id, conn);
				}

				//zarezerwuj nowe pozycje w RZ
                sp.PrzeniesStanRezNaStanWZ(dokmag_new, uzyt_id, sposob_podsumowania, filia_id, conn);

				// Bit 4 of znacznik_mag together with a true result from SprawdzOdblokZablokCzas
				// for the contractor and branch applies UstawOdblokCzasoweNaRezerwacji to the new
				// document.
				if ((int.Parse(drRZ["znacznik_mag"].ToString()) & 4) == 4 && (new SVKontrahent().SprawdzOdblokZablokCzas(kontr_id, filia_id, conn)))
				{
					sp.UstawOdblokCzasoweNaRezerwacji(dokmag_new, conn);
				}
                

				// This text becomes wydruk_fizyczny in ZmienStanWydrukuDok: "Z" queues a 'Z'
				// print, while "" only updates the state and history, because that method inserts
				// queue rows only for text containing 'F' or 'Z'.
				string wydruk_niewydruk = "Z";
				//wg WMS mozna wprowadzic, zeby na dokumenty z fizyczną datą nie byla drukowana wersja na normalnej drukarce
				if (!drukuj_fizycznie_wz)
				{
					wydruk_niewydruk = "";
				}

				var wmsSettings = new WMSBranchSettings();

				bool czyObslugaWMS = wmsSettings.CzyObslugaMagazynowa(filia_id);

				//ustaw że wydrukowany
				if ((int.Parse(drRZ["znacznik_mag"].ToString()) & 8) != 8)
				{
					// mag_sp and wydruk_niewydruk are both true, so the new dokument_mag moves
					// from "N" to "O", or from any other state to "K".
					ZmienStanWydrukuDok(dokmag_new, true, true, uzyt_id, stacja,
						wydruk_niewydruk, rodzaj_wydruku, filia_id, conn);
				}

				//gdy jest wydrukowany fizycznie, to trzeba to wpisac odpowiednio do kolejki w WMSA
                if (drukuj_fizycznie_wz & czyObslugaWMS)
				{
					SVMagazyn magSv= new SVMagazyn();
					// Only when a physical print was requested and the branch has WMS handling is
					// the new document registered through UtworzDokumentDoWydania.
					magSv.UtworzDokumentDoWydania(dokmag_new, 1, conn);
				}

				//oblicz marze dla dokumentu RZ - w razie czego moglo sie nie skalkulowac przy tworzeniu
				sp.ObliczMarzeDokumentu(dokmag_new, 0, "W", conn);
				//jesli wymagane posprawdzaj czy trzeba wystawic noty kaucy to i je utworz
				sp.UtworzPozycjeNotyKaucyjnej(dokmag_new, conn);

				SVHistoria historia = new SVHistoria();
				// ZmienID_WHistorii receives DOKUMENT_MAG with the old and new ids; it is the last
				// step before the number text is returned.
				historia.ZmienID_WHistorii("DOKUMENT_MAG", dokmag_id, dokmag_new, conn);

                return numer;
			}
			catch (Exception e)
			{
				SVLog log = new SVLog();
				log.ZapiszBlad("WydrukujUtworzWZ", "dokmag_id="+dokmag_id.ToString(), e);
				// Returning "" instead of rethrowing is what makes WydrukujUtworzWZ roll back; any
				// partial changes stay on the connection until then.
				return "";
			}
        }

        /// <summary>
        /// Sets numer_przewozowy on one dokument_sp row in its own transaction and returns true
        /// after commit, or false after rollback and logging. The affected row count is not
        /// checked, so an id with no matching row still returns true.
        /// </summary>
        public bool AktualizujNumerPrzewozowy(int idDok, string numer_przewozowy)
        {
            using (PgSqlConnection conn = GetConnectionPostG())
            {
                PgSqlTransaction tran = conn.BeginTransaction();
                try
                {
                    PgSqlCommand cmdUpdate = new PgSqlCommand(@"UPDATE dokument_sp SET numer_przewozowy=:numer_przewozowy where doksp_id=:dokId", conn);
                    cmdUpdate.Parameters.AddWithValue("dokId", idDok);
                    cmdUpdate.Parameters.AddWithValue("numer_przewozowy", numer_przewozowy);
                    cmdUpdate.ExecuteNonQuery();
                    tran.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    SVLog log = new SVLog();
                    log.ZapiszBlad("AktualizujNumerPrzewozowy", "", e);
                    return false;
                }
            }
        }

		//sprawdzi, czy klient jest zarejestrowany jako KRAJOWY dostawca dzienny, dla ustalania mapy drukowania dokumentów
		internal bool CzyDziennaDostawa(int kontr_id, PgSqlConnection conn)
		{
			bool wynik = false;
            // True when any kontr_dostawy row of the contractor joins to an s_dostawa row with
            // dzien 31 and symbol 'D'; ExecuteScalar returns null when nothing matches.
            if (new PgSqlCommand(@"select sd.symbol from kontr_dostawy kd, s_dostawa sd
										where kd.kontr_id=" + kontr_id.ToString() + @" and kd.dost_id=sd.dost_id 
										and dzien=31 and symbol='D'", conn).ExecuteScalar() != null)
				wynik = true;
			return wynik;
		}
		
		//ustawi, czy zapisująca się faktura sprzedaży byla walutowa
		private bool czyFakturaWalutowaRynek(int doksp_id, PgSqlConnection conn)
		{
			bool wynik = false;

			// Returns true only when the dokument_sp row exists and its nr_waluty differs from
			// ZwrocWaluteDomyslna(); a missing row gives false.
			PgSqlCommand cmd = new PgSqlCommand("select nr_waluty from dokument_sp where doksp_id = :doksp_id", conn);

			cmd.Parameters.AddWithValue("doksp_id", doksp_id);

			object scalar = cmd.ExecuteScalar();
			// Magazyn może nie mieć transakcji na sobie. Wtedy waluta jest zawsze rynkowa (tutaj 1), nie sprawdzamy jeszcze dodatkowo tego.
			if (scalar != null)
			{
				int waluta = int.Parse(scalar.ToString());
				SVKursyWalut svk = new SVKursyWalut();

				if (svk.ZwrocWaluteDomyslna() != waluta)
				{
					wynik = true;
				}
			}
			return wynik;
		}

        public string ZmienStanWydrukuDok(int dok_id, bool mag_sp, bool wydruk_niewydruk, int uzyt_id, string stacja,
            string wydruk_fizyczny, string rodzaj_wz, int filia_id)
        {
            return ZmienStanWydrukuDok(dok_id, mag_sp, wydruk_niewydruk, uzyt_id, stacja,
                wydruk_fizyczny, rodzaj_wz, filia_id, "");
        }

		/// <summary>
		/// Runs the full overload in its own connection and transaction with no forced state. On
		/// any exception it rolls back, logs and returns "" in place of the new state.
		/// </summary>
		public string ZmienStanWydrukuDok(int dok_id, bool mag_sp, bool wydruk_niewydruk, int uzyt_id, string stacja,
			string wydruk_fizyczny, string rodzaj_wz, int filia_id, string drukPdf)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction tran = conn.BeginTransaction();
				

				try
				{				
					string wynik = ZmienStanWydrukuDok(dok_id, mag_sp, wydruk_niewydruk, uzyt_id, stacja,
						wydruk_fizyczny, rodzaj_wz, filia_id, drukPdf, "", conn);
					
					tran.Commit();

					return wynik;
				}
				catch (Exception e)
				{
					tran.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZmienStatusWydrukuDok", "dok_id=" + dok_id.ToString(), e);
					return "";
				}
			}
		}

        /// <summary>
        /// Caller-connection variant with an empty drukPDF and no forced state; exceptions
        /// propagate to the caller.
        /// </summary>
        internal string ZmienStanWydrukuDok(int dok_id, bool mag_sp, bool wydruk_niewydruk, int uzyt_id, string stacja,
            string wydruk_fizyczny, string rodzaj_wz, int filia_id, PgSqlConnection conn)
        {
            return ZmienStanWydrukuDok(dok_id, mag_sp, wydruk_niewydruk, uzyt_id, stacja,
                wydruk_fizyczny, rodzaj_wz, filia_id, "", "", conn);
        }

        //zmienia stan wydrukowania dokumentu, kiedy potwierdzi sie defacto wydrukowanie zarowno
        //na ekran (jako wysłano wiadomość) jak i na papier
        internal string ZmienStanWydrukuDok(int dok_id, bool mag_sp, bool wydruk_niewydruk, int uzyt_id, string stacja,
			string wydruk_fizyczny, string rodzaj_wz, int filia_id, string drukPDF, string wymus_stan, PgSqlConnection conn)
		{
			// mag_sp selects the table and id column. The extra select columns let both tables
			// return both znacznik and znacznik_mag, with the column a table lacks selected as the
			// constant 0.
			string tabela = "DOKUMENT_SP";
			string pole_id = "doksp_id";
			string oddzielenie = ", znacznik, 0 as znacznik_mag ";
			string oddzielenie1 = string.Empty;
			if (mag_sp)
			{
				tabela = "DOKUMENT_MAG";
				pole_id = "dokmag_id";
				oddzielenie = ", 0 as znacznik ";
				oddzielenie1 = ", znacznik_mag ";
			}

			//gdy stacja wydruk koczy sie znakiem | to wiemy, ze ten sam dokument 
			//musi trafic na kazde stanowisko kasowe
			//jeżeli odnajdziemy znak | to resetujemy filia_id do 0
            if (stacja.IndexOf('|')!=-1)
            {
                // Example: stacja "KASA1|" becomes "KASA1" and filia_id becomes 0, so the queue
                // row later gets FILIA_ID null.
                stacja=stacja.Replace("|","");
				filia_id = 0;
            }


            // for update locks the document row until the surrounding transaction ends, so
            // concurrent state changes on the same document wait. A dok_id with no row makes the
            // GetValue calls that follow throw.
            PgSqlCommand cmd = new PgSqlCommand(@"select stan_wydrukowania, rodzaj, nr_waluty, filia_id " + oddzielenie+oddzielenie1+@" from " + tabela + " where " + pole_id + "=:did for update", conn);
			cmd.Parameters.AddWithValue("did", dok_id);
			DbDataReader read = cmd.ExecuteReader();
			read.Read();
			string stan_wydrukowania = read.GetValue(read.GetOrdinal("stan_wydrukowania")).ToString();
			string rodzaj_doku = read.GetValue(read.GetOrdinal("rodzaj")).ToString();
			int znacznik = int.Parse(read.GetValue(read.GetOrdinal("znacznik")).ToString());
			int znacznik_dok = int.Parse(read.GetValue(read.GetOrdinal("znacznik_mag")).ToString());
			
			string stan_prev = stan_wydrukowania;
			int nr_waluty = (int)read.GetDecimal(read.GetOrdinal("nr_waluty"));
			int filia_id_faktura = (int)read.GetDecimal(read.GetOrdinal("filia_id"));
			read.Close();

			// stan_update holds the SET fragment; once emptied, stan_wydrukowania in the table
			// stays unchanged and the :stan parameter is not bound.
			string stan_update = ", stan_wydrukowania=:stan ";

			string dodatkowo = "";
			if (wydruk_fizyczny.IndexOf('F') != -1)
			{
				//zaplanuj ustawienie numeracji fiskalnej wydruk tylko na właściwym drukarkowym dokumencie
				dodatkowo += ", zafiskalizowany='T' ";
			}
			//jedna korekta podpowiadajaca ustawienie wydrukowania fiskalnie w miejsce ustawienia
			//wydruku nie fiskalnego
			if (wydruk_fizyczny == "F")
			{
				// Only when wydruk_fizyczny is exactly "F": the table state is left alone for kind
				// "G" unless the previous state is "N", and for kind "F" when it is "N". Example:
				// kind "F" with previous state "N" gets only zafiskalizowany='T'.
				if ((rodzaj_doku == "G" && stan_prev != "N") || (rodzaj_doku == "F" && stan_prev == "N"))
				{
					stan_update = "";
				}
			}

			//to jest istotne tylko gdy nie zmieniamy bezposrednio na danej stacji
			if (stan_update != "")
			{
				// When stan_update remains, printing turns "N" into "O" and any other state into
				// "K"; un-printing turns every state except "N" into "A", and "N" stays "N".
				if (wydruk_niewydruk)
				{
					//ustaw jako wydrukowane, ale z możliwoscia ponowngo
					if (stan_wydrukowania == "N")
					{
						stan_wydrukowania = "O";
					}
					else
					{	//zostaw tylko oznaczenie, ze wydrukowano
						stan_wydrukowania = "K";
					}
				}
				else
				{
					//ustaw, ze nie wydrukowano
					if (stan_wydrukowania != "N")
					{
						stan_wydrukowania = "A";
					}
				}
			}

			//faktycznie zmień na parametrii
			if (wymus_stan != "")
			{
				// wymus_stan overrides the computed state. When stan_update is empty it reaches
				// only the history entry and the queue row, not the table.
				stan_wydrukowania = wymus_stan;
			}

			// uzyt_id=uzyt_id changes nothing but keeps the SET clause valid when both dodatkowo
			// and stan_update are empty.
			cmd = new PgSqlCommand("update " + tabela + " set uzyt_id=uzyt_id " + dodatkowo + stan_update + " where " + pole_id + "=:did", conn);
			if (stan_update != "")
			{
				cmd.Parameters.AddWithValue("stan", stan_wydrukowania);
			}
			cmd.Parameters.AddWithValue("did", dok_id);
			cmd.ExecuteNonQuery();

			//zapisz w historii

			SVHistoria hist = new SVHistoria();
			List<string> zmiany = new List<string>();
			// Example history entry for a first print: "stan_wydrukowania=O|N".
			zmiany.Add("stan_wydrukowania=" + stan_wydrukowania + "|" + stan_prev);
			if (wydruk_fizyczny.IndexOf('F') != -1)
			{
				zmiany.Add("zafiskalizowany=T|N");
			}
			hist.ZapiszWHistorii(uzyt_id, tabela, dok_id, zmiany, conn);

            //dodaj takze wydruk na furtce
			string filiaString = "null";
			if (filia_id > 0)
			{
				filiaString = ":FILIAID";
			}

            cmd = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
																STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
																STATUS, ZNACZNIK, FILIA_ID, DRUK_PDF)
																values
																(
																:DOK_ID, :RODZAJ_DOKUMENTU, :PC_ID, :STAN_PRZED, 
																:STAN_PO, :UZYT_ID, :DATA_WPROWADZENIA, :RODZAJ_WYDRUKU, 
																:STATUS, :ZNACZNIK," + filiaString + ",:DRUK_PDF)", conn);
            // ZNACZNIK is filled by rules where later ones overwrite earlier ones. An F kind with
            // bit 2 of znacznik gives 'P', a W kind gives rodzaj_wz (default "B"), and anything
            // else gives null. Then 'X' applies when bit 2 is clear on an F kind and
            // WYDRUK_FA_BEZ_PODZIALU_DOST is "T". A '3' kind gives 'B'. An F kind in a non-default
            // currency gives 'R', and a K kind in a non-default currency gives 'W'.
            cmd.Parameters.Add("ZNACZNIK", PgSqlType.Char);
            cmd.Parameters.AddWithValue("DOK_ID", dok_id);
			if (rodzaj_wz == "")
				rodzaj_wz = "B";
			if (((znacznik & 2) == 2) && (rodzaj_doku.IndexOf('F') != -1)) //wersja kasy fiskalnej
			{
				cmd.Parameters["ZNACZNIK"].Value = 'P';
			}
			else if (rodzaj_doku.IndexOfAny(new[] { 'W' }) != -1)
			{
			    cmd.Parameters["ZNACZNIK"].Value = rodzaj_wz;
			} 
			else
			{
				cmd.Parameters["ZNACZNIK"].Value = DBNull.Value;
			}
			
            if (((znacznik & 2) != 2) && (rodzaj_doku.IndexOf('F') != -1) && (new SVInne().OdczytajWartoscUstawienia("WYDRUK_FA_BEZ_PODZIALU_DOST", conn) == "T"))
			{
				cmd.Parameters["ZNACZNIK"].Value = 'X';
			}


            cmd.Parameters.AddWithValue("RODZAJ_DOKUMENTU", rodzaj_doku);
			// DRUK_PDF is filled only when drukPDF is non-empty and wydruk_fizyczny contains 'Z';
			// otherwise it is null. The same value is used for every row this command inserts.
			if (string.IsNullOrEmpty(drukPDF))
			{
				cmd.Parameters.AddWithValue("DRUK_PDF", DBNull.Value);
			}
			else
			{
                if (wydruk_fizyczny.IndexOf('Z') != -1)
                {
					cmd.Parameters.AddWithValue("DRUK_PDF", drukPDF);
                }
                else
                {
                    cmd.Parameters.AddWithValue("DRUK_PDF", DBNull.Value);
                }
			}

            // For W and 3 kinds, PC_ID is the station plus "O" when bit 512 of znacznik_mag is
            // set, or plus "W" otherwise. The bare station is used instead when the document's
            // branch has both WMS handling and split WZ, and the previous state was "N" or the
            // state is forced to "O". These branch settings read the document's filia_id, not the
            // caller's.
            if (rodzaj_doku.IndexOfAny(new[] { 'W', '3' }) != -1)
			{                
                Boolean wArchiwum = ((znacznik_dok & 512) == 512);

                string stanowisko = string.Format("{0}{1}", stacja, wArchiwum ? "O" : "W");

                var wmsSettings = new WMSBranchSettings();

					bool czyRozdzielenieWZ = wmsSettings.CzyRozdzielenieWZ(filia_id_faktura);

					bool czyObslugaWMS = wmsSettings.CzyObslugaMagazynowa(filia_id_faktura);

                if (((stan_prev == "N" && czyObslugaWMS) || (wymus_stan == "O" && czyObslugaWMS)) && czyRozdzielenieWZ)
				{
					cmd.Parameters.AddWithValue("PC_ID", stacja);
				}
				else
				{
                    cmd.Parameters.AddWithValue("PC_ID", stanowisko);
				}
			}
			else
			{
				cmd.Parameters.AddWithValue("PC_ID", stacja);
			}
			if (rodzaj_doku.IndexOf('3') != -1)  
			{
				cmd.Parameters["ZNACZNIK"].Value = 'B';
			}
			// Example: an F invoice with bit 2 clear, the setting "T" and a foreign currency ends
			// with 'R', because the currency rule runs after the 'X' rule.
			if (rodzaj_doku.IndexOf('F') != -1)
			{
				SVKursyWalut svk = new SVKursyWalut();
				if (svk.ZwrocWaluteDomyslna() != nr_waluty)
				{
					cmd.Parameters["ZNACZNIK"].Value = 'R';
				}
			}

			if (rodzaj_doku.IndexOf('K') != -1)
			{
				SVKursyWalut svk = new SVKursyWalut();
				if (svk.ZwrocWaluteDomyslna() != nr_waluty)
				{
					cmd.Parameters["ZNACZNIK"].Value = 'W';
				}
			}

            cmd.Parameters.AddWithValue("STAN_PRZED", stan_prev);
            if (filia_id > 0)
            {
            	cmd.Parameters.AddWithValue("FILIAID", filia_id);
            }

            cmd.Parameters.AddWithValue("STAN_PO", stan_wydrukowania);
            cmd.Parameters.AddWithValue("UZYT_ID", uzyt_id);
            cmd.Parameters.AddWithValue("DATA_WPROWADZENIA", DateTime.Now);
            cmd.Parameters.AddWithValue("STATUS", 'N');


			cmd.Parameters.AddWithValue("RODZAJ_WYDRUKU", PgSqlType.Char);
			// Nothing is queued for an empty stacja. Text containing both 'F' and 'Z' inserts two
			// rows, one per RODZAJ_WYDRUKU, reusing the same parameters.
			if (stacja != "")
			{
				if (wydruk_fizyczny.IndexOf('F') != -1)
				{
					cmd.Parameters["RODZAJ_WYDRUKU"].Value = 'F';
					cmd.ExecuteNonQuery();
				}

				if (wydruk_fizyczny.IndexOf('Z') != -1)
				{
					cmd.Parameters["RODZAJ_WYDRUKU"].Value = 'Z';
					
					if (rodzaj_doku.Contains("W"))
					{
						// For a W document with rodzaj_wz "A", two 'Z' rows are inserted: the
						// first with ZNACZNIK 'R' and the computed states, the second with
						// ZNACZNIK 'D' and states "O" to "K".
						if (rodzaj_wz == "A")
						{
							cmd.Parameters["ZNACZNIK"].Value = 'R';
							cmd.ExecuteNonQuery();
							cmd.Parameters["ZNACZNIK"].Value = 'D';
							cmd.Parameters["STAN_PRZED"].Value = 'O';
							cmd.Parameters["STAN_PO"].Value = 'K';
							cmd.ExecuteNonQuery();
						}
						else
						{
							cmd.ExecuteNonQuery();
						}
					}
					else
					{
						cmd.ExecuteNonQuery();
					}
				}
			}
			// Returns the state written to history and the queue, which differs from the table
			// value when stan_update was emptied.
			return stan_wydrukowania;
		}

		/// <summary>
		/// Queues a reprint on its own connection without a transaction. The caller passes znacz
		/// and rodzaj, which the stateful path would otherwise read from the document row.
		/// </summary>
		public void WydrukujOryginal(int dok_id, string stacja, int filia_id, int znacz, string rodzaj, string rodzaj_wz, int uzyt_id, string drukPDF)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				// A 'W' reprint goes through the state logic with the state forced to "O". Other
				// kinds are queued directly as an original copy, with state O→O and kind 'Z'.
				if (rodzaj == "W")
				{
					// Because wydruk_fizyczny is "Z", stan_update stays set, so the forced "O" is
					// written to the document row as well as to history and the queue.
					ZmienStanWydrukuDok(dok_id, true, true, uzyt_id, stacja, "Z", rodzaj_wz, filia_id, drukPDF, "O", conn);
				}
				else
				{
					// ZNACZNIK is spliced in as an SQL literal: 'P' for bit 2 of znacz, and for F
					// kinds 'R' when the invoice currency is not the default, or else 'X' when bit
					// 2 is clear and WYDRUK_FA_BEZ_PODZIALU_DOST is "T".
					string znacznik = "null";
					if ((znacz & 2) == 2)
					{
						znacznik = "'P'";
					}
					if (rodzaj.IndexOf('F') != -1)
					{
						if (czyFakturaWalutowaRynek(dok_id, conn))
						{
							znacznik = "'R'";
						}
						else if ((znacz & 2) != 2)
						{
							if (new SVInne().OdczytajWartoscUstawienia("WYDRUK_FA_BEZ_PODZIALU_DOST", conn) == "T")
							{
								znacznik = "'X'";
							}
						}
					}
                    if (stacja.IndexOf('|') != -1)
                    {
                        stacja = stacja.Replace("|", "");
						filia_id = 0;
                    }

					string filiaString = "null";
					
					if (filia_id > 0)
					{
						
						filiaString = ":FILIAID";
					}

					// Unlike the stateful path, DATA_WPROWADZENIA is current_date, no history
					// entry is written, stacja gets no "W" or "O" suffix, and the insert runs even
					// when stacja is empty.
					PgSqlCommand cmd = new PgSqlCommand(@"insert into kolejka_wydruku(DOK_ID, RODZAJ_DOKUMENTU, PC_ID, STAN_PRZED, 
																STAN_PO, UZYT_ID, DATA_WPROWADZENIA, RODZAJ_WYDRUKU, 
																STATUS, FILIA_ID,ZNACZNIK,DRUK_PDF)
																values
																(
																:DOK_ID, :rodzaj, :PC_ID, 'O', 
																'O', :UZYT_ID, current_date, 'Z', 
																'N'," + filiaString + "," + znacznik + ",:DRUK_PDF)", conn);
					cmd.Parameters.AddWithValue("DOK_ID", dok_id);
					cmd.Parameters.AddWithValue("UZYT_ID", uzyt_id);
					cmd.Parameters.AddWithValue("PC_ID", stacja);
					cmd.Parameters.AddWithValue("rodzaj", rodzaj);
					if (filia_id > 0)
					{
						cmd.Parameters.AddWithValue("FILIAID", filia_id);
					}
					
					if (string.IsNullOrEmpty(drukPDF))
					{
						cmd.Parameters.AddWithValue("DRUK_PDF", null);
					}
					else
					{
						cmd.Parameters.AddWithValue("DRUK_PDF", drukPDF);
					}
					
					cmd.ExecuteNonQuery();
				}
			}
		}

        /// <summary>
        /// Sets who created a document (utworzyl_id) on dokument_sp (sprzedaz) or dokument_mag, on the caller's connection.
        /// </summary>
        internal void AktualizujUtworzylID(bool sprzedaz, int dok_id, int utworzyl_id, PgSqlConnection conn)
        {
            string sql = sprzedaz ? "update dokument_sp set utworzyl_id=:uid where doksp_id=:did" : "update dokument_mag set utworzyl_id=:uid where dokmag_id=:did";
            PgSqlCommand cmd = new PgSqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("uid", utworzyl_id);
            cmd.Parameters.AddWithValue("did", dok_id);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores the KSeF number of a (purchase) invoice on dokument_sp, on the caller's connection.
        /// </summary>
        internal void ZapiszNumerKsefNaDoksp(int doksp_id, string numer_ksef, PgSqlConnection conn)
        {
            PgSqlCommand cmd = new PgSqlCommand("update dokument_sp set numerksef=:nk where doksp_id=:did", conn);
            cmd.Parameters.AddWithValue("nk", numer_ksef);
            cmd.Parameters.AddWithValue("did", doksp_id);
            cmd.ExecuteNonQuery();
        }
    }
}
