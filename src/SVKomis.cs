/*
 * Manages consignment stock in the local PostgreSQL database and keeps it in step with a remote
 * WSMotoKlient web service. PrzygotujSprzedane collects sale sources (pozycja_zrodlo rows) that
 * were drawn from consignment receipt documents (rodzaj '(') and records each one in
 * komis_zgloszenia. PrzepiszZrodla later picks up those records while they have status 'N', moves
 * their quantities onto receipt positions flagged KOMIS, marks them 'W' and then recalculates
 * margins and MM prices. Other methods fetch invoice numbers, values and deletion lists from the
 * service, build PZ documents from delivery documents, and reduce consignment stock. Public
 * methods open their own connection through GetConnectionPostG unless a connection is passed in,
 * and the small private classes at the end hold the Dapper query rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Data;
using Devart.Data.PostgreSql;
using System.Linq;
using SelroTro.MotoDB.WSMotoKlientRef;
using Dapper;
using SelroTro.Ogolne;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Extensions;
using SelroTro.MotoDB.PzParamModel;

namespace SelroTro.MotoDB
{
    /// <summary>
    /// Consignment operations. The connections come from GetConnectionPostG, which this class
    /// inherits from SVDBManager.
    /// </summary>
    public class SVKomis : SVDBManager 
    {
        /// <summary>
        /// Certificate callback for the web service calls. It returns true only when
        /// SslPolicyErrors is None, so any name mismatch, chain error or missing certificate
        /// rejects the connection. It is assigned to ServicePointManager, so it also governs later
        /// HTTPS requests in the same process.
        /// </summary>
        private static bool Validator(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslpolicyErrors)
        {
                return sslpolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Przygotuj dokumenty sprzedaż - brakuje pozycji dodanych recznie lub anulowanych dokumentów
        /// </summary>
        /// <returns>tablica stringów, pierwsza część na mocie to numer cyvedor artykułu, druga to ilość</returns>
        public String[] PrzygotujSprzedane(int filia_id, int ileDniWstecz, DateTime naDate)
        {
            List<String> wynik = new List<String>();

            // Reports sale sources from the given branch that were taken from consignment receipts
            // (rodzaj '(') and not reported yet. Returned entries have the form
            // "nr_cyvedor|ilosc".
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
				// Default filter: everything issued on or after the 2010-01-01 floor, compared
				// with ">=".
				DateTime data = new DateTime(2010, 1, 1);
				String wData = ">=";
				// A positive day count moves the lower bound. For example, ileDniWstecz=7 gives
				// "issued on or after the date seven days before now".
				if (ileDniWstecz > 0)
				{
					data = DateTime.Now.AddDays(-ileDniWstecz);
				}
				// A real naDate overrides the day count and switches to an exact-day match. In
				// that case ileDniWstecz has no effect.
				if (naDate != DateTime.MinValue)
				{
					data = naDate;
					wData = "=";
				}
                // The first branch takes sale-document positions in this branch that have status
                // 'W' and are not cancelled. The second takes positions on warehouse documents of
                // rodzaj 'Y' with status 'W'. Both branches keep only sources whose pz position
                // sits on a '(' receipt, whose article is not rodzaj 'K', and that have no
                // komis_zgloszenia row yet. UNION ALL keeps duplicates from the two branches.
                // wData is spliced into the SQL and can only be ">=" or "=".
                PgSqlCommand pc = new PgSqlCommand(@"select * from (
								select a.nr_cyvedor, pzr.ilosc, pzr.pozzr_id
									from pozycja_zrodlo pzr, pozycja pfa, dokument_sp dfa, dokument_mag dpw, 
										pozycja pw, artykul a
									where pzr.poz_id=pfa.poz_id and 
											pzr.pz_id=pw.poz_id and 
											pfa.doksp_id=dfa.doksp_id and 
											dpw.dokmag_id=pw.dokmag_id and 
											pfa.art_id=a.art_id and
											dpw.rodzaj='(' and
											dfa.filia_id=:filiaid and
											dfa.data_wystawienia::date " + wData + @" :data and
											a.rodzaj != 'K'
											AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("dfa.znacznik") + @"
											AND dfa.status='W'
											and not exists (select pozzr_id from komis_zgloszenia pzgl 
																where pzr.pozzr_id=pzgl.pozzr_id)

                                    union all			   

								select a.nr_cyvedor, pzr.ilosc, pzr.pozzr_id
									from pozycja_zrodlo pzr, pozycja pmin, dokument_mag dmin, 
										dokument_mag dpw, pozycja pw, artykul a
									where pzr.poz_id=pmin.poz_id and 
											dmin.rodzaj='Y' and
											dmin.status='W' and
											pzr.pz_id=pw.poz_id and 
											pmin.dokmag_id=dmin.dokmag_id and 
											dpw.dokmag_id=pw.dokmag_id and 
											pmin.art_id=a.art_id and
											dpw.rodzaj='(' and
											dmin.filia_id=:filiaid and
											dmin.data_wystawienia::date " + wData + @" :data and
											a.rodzaj != 'K' and
											dmin.status='W' 
											and not exists (select pozzr_id from komis_zgloszenia pzgl 
																where pzr.pozzr_id=pzgl.pozzr_id)
					) g ", polaczenie);
                pc.Parameters.AddWithValue("filiaid", filia_id);
				// Only the date part is bound, matching the ::date casts in both branches of the
				// query.
				pc.Parameters.AddWithValue("data", data.Date);
                DataSet zbiorZr = new DataSet();

                PgSqlDataAdapter adap = new PgSqlDataAdapter(pc);
                adap.Fill(zbiorZr);
                // With nothing to report, the method returns an empty array and writes nothing to
                // komis_zgloszenia.
                if (zbiorZr.Tables[0].Rows.Count == 0)
                {
                    return new String[0];
                }
                // The command is created once and reused for every row. The value 1 only gives the
                // parameter a type before each row overwrites it.
                pc = new PgSqlCommand("insert into komis_zgloszenia(pozzr_id) values (:zrid)", polaczenie);
                pc.Parameters.AddWithValue("zrid", 1);
                foreach (DataRow wiersz in zbiorZr.Tables[0].Rows)
                {
                    // Column indexes follow the select list: 0 is nr_cyvedor, 1 is ilosc, 2 is
                    // pozzr_id. For example, a row ("X1", 2, 55) inserts pozzr_id 55 and adds
                    // "X1|2". Each insert runs on its own as it goes, so rows inserted before a
                    // failure stay in place.
                    pc.Parameters["zrid"].Value = wiersz[2].ToInt();
                    pc.ExecuteNonQuery();
                    wynik.Add(wiersz[0].ToString() + "|" + wiersz[1].ToString());
                }
            }

            return wynik.ToArray();
        }

        /// <summary>
        /// Step one inserts pozycja_zrodlo rows with no poz_id for the regeneration positions
        /// (p.reg_id) of '(' receipt positions in the branch issued on the given day. Only rows
        /// whose sale side has no reg_id qualify, and the invoice must have status 'W' with bit 32
        /// of znacznik clear. Conflicts are skipped. Step two lowers ilosc_na_stanie on the pz
        /// positions by the quantity of every source that has no poz_id and whose data_pz falls on
        /// the given day. That covers sources from any branch. Because step one stamps data_pz with
        /// current_timestamp, its rows are matched only when data is today.
        /// </summary>
        private void UzupelnijUsunieteRegi(PgSqlConnection polaczenie, int filiaId, DateTime data)
        {
            using (var pc = new PgSqlCommand(@"insert into pozycja_zrodlo (pz_id, ilosc, data_pz)	
            select 
	            p.reg_id, pzr.ilosc, current_timestamp 
            from 
	            pozycja_zrodlo pzr join pozycja p on p.poz_id = pzr.pz_id join artykul a on a.art_id = p.art_id and a.regeneracja_id is not null
	            join pozycja po on po.poz_id = pzr.poz_id
	            join dokument_mag dm on dm.dokmag_id = p.dokmag_id 
                join dokument_sp dfa on dfa.doksp_id = p.doksp_id and dfa.status = 'W' and dfa.znacznik & 32 = 0 
            where 
	            dm.rodzaj = '(' and dm.filia_id = :filiaId and po.reg_id is null and date(dm.data_wystawienia ) = :data 
            on conflict do nothing ", polaczenie))
            {
                pc.Parameters.Add("filiaId", filiaId);
                pc.Parameters.Add("data", data);
                pc.ExecuteNonQuery();
            }

            using (var pc = new PgSqlCommand(@"update 
		        pozycja p 
	        set  
		        ilosc_na_stanie = ilosc_na_stanie - d.ilosc
	        from 
		        (select pz_id, ilosc from pozycja_zrodlo where poz_id is null and date(data_pz) = date(:data)  ) d
	        where 
		        d.pz_id = p.poz_id", polaczenie))
            {
                pc.Parameters.Add("data", data);
                pc.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every source row with no poz_id, together with the pozycja_pz_komis rows that
        /// point to it. The pozycja_pz_komis delete must run first because its subquery finds those
        /// sources through pozycja_zrodlo. This does not restore ilosc_na_stanie.
        /// </summary>
        private void UsunUzupelnioneRegi(PgSqlConnection polaczenie)
        {
            using(var pc = new PgSqlCommand(@"delete from pozycja_pz_komis where pozzr_id in (select pozzr_id from pozycja_zrodlo where poz_id is null)", polaczenie))
            {
                pc.ExecuteNonQuery();
            }

            using (var pc = new PgSqlCommand("delete from pozycja_zrodlo where poz_id is null", polaczenie))
            {
                pc.ExecuteNonQuery();
            }
        }

		/// <summary>
		/// Zbuduj z tablicy nrów cyvedor tablicę nr pozydorg tam gdzie nie ma nr fa to 0. Dopilnuj żeby tablica była byłąspowrotem do cyvedoru
		/// </summary>
		/// <param name="pozidorg_bez_fa">Tablica pozidorg</param>
		/// <returns>Odpowiednie nry cyvedor, w tym puste string</returns>
        public String[] OdczytajNrCyvedor_z_pozidorg(int[] pozidorg_bez_fa)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                // The value 1 is only a placeholder. Each loop pass sets the real id before
                // executing.
                PgSqlCommand pc = new PgSqlCommand(@"select nr_cyvedor from artykul a, pozycja p where p.art_id=a.art_id and p.poz_id_org=:pidorg", polaczenie);
                pc.Parameters.AddWithValue("pidorg", 1);
                List<string> wynik = new List<string>();
                foreach (int pzda in pozidorg_bez_fa)
                {
					pc.Parameters["pidorg"].Value = pzda;
					wynik.Add(Convert.ToString(pc.ExecuteScalar()));
				}
				return wynik.ToArray();
            }
        }

        /// <summary>
		/// Pobiera z serwisu WSMotoKlient informacje o pzk nie pobranych i tworzy DataTable z tabeli
		/// </summary>		
		public DataRow[] PobierzNumeryFA(string fiks, string cyvedor, string pin, string adres)
        {
            SVLog log = new SVLog();
			string[] listaFAKomis = null;
            try
            {
                // Sets the process-wide certificate check before the SOAP client is created, so
                // this call's HTTPS handshake uses Validator.
                ServicePointManager.ServerCertificateValidationCallback = Validator;
                WSMotoKlient wsml = new WSMotoKlient();
                // The service file name is appended directly, so adres must already end with a
                // path separator.
                wsml.Url = adres + "WSMotoKlient.asmx";
				listaFAKomis = wsml.ZwrocNiepobraneFakturyKomisowe(fiks, cyvedor, pin);
            }
            catch (Exception ex)
            {
                string ss = "Błąd połączenia z serwerem: " + adres;
                log.ZapiszBlad("WyslijSprzedane", "", ex);
                return null;
            }

            if (listaFAKomis.Length == 0)
            {
                return new DataRow[0];
            }
            DataTable dt = UtworzTabele();
			foreach (String sst in listaFAKomis)
			{
                // Each entry must have at least two '|' parts, and the second must parse as Int32.
                // For example, "A-7|17" gives NUMER "A-7" and PZK_ID 17. This parsing is outside
                // the try block, so a bad entry throws to the caller.
                string[] odp = sst.Split('|');
                DataRow wiersz = dt.NewRow();
                wiersz["NUMER"] = odp[0];
				wiersz["PZK_ID"] = Convert.ToInt32(odp[1]);
                dt.Rows.Add(wiersz);
			}
            // Select() with no filter returns every row added to the table.
            return dt.Select();

        }
        
        /// <summary>
		/// Tworzy tabele do zbierania is wysłania danych
		/// </summary>
		/// <returns>Tabela</returns>
		private static DataTable UtworzTabele()
		{
			// The table is built with three columns. PobierzNumeryFA fills only NUMER and PZK_ID,
			// and PZD_NUMER stays DBNull there.
			DataTable kolkd = new DataTable()
			{
				Columns = {
								{"NUMER", typeof(string)},
                                {"PZK_ID", typeof(Int32)},
                                {"PZD_NUMER", typeof(string)}
				            }
			};
			return kolkd;
		}

		/// <summary>
		/// Tworzenie dokumentu PZ na mocie, jeżeli nie ma starego zielonego PZ to tworzymy bo jak będzie numeryzacja to to nie przejdzie
		/// </summary>
		public bool UtworzPZ(String numerPzD, out int dokmag_id)
        {
			dokmag_id = 0;
			SVLog log = new SVLog();
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                SVDostawa svd = new SVDostawa();
                SVPozycje svp = new SVPozycje();
                SVArtykul sva = new SVArtykul();
                SVSprzedaz svs = new SVSprzedaz();
				log.ZapiszLogOper("Komis - UtworzPz", numerPzD, RodzajLogOp.INFORMACJA);
                // The join with pozycja and LIMIT 1 give one row that also carries the first
                // position's warehouse. A document without positions therefore yields no row.
                PgSqlCommand pc = new PgSqlCommand("select d.*,p.nr_magazynu_poz from dokument_sp d, pozycja p where numer=:numer and d.doksp_id=p.doksp_id limit 1", polaczenie);
                pc.Parameters.Add("numer", PgSqlType.VarChar);
                PgSqlTransaction pt = polaczenie.BeginTransaction();
                try
                {
                    pc.Parameters["numer"].Value = numerPzD;
                    DataSet dodd = new DataSet();
                    PgSqlDataAdapter pda = new PgSqlDataAdapter(pc);
                    pda.Fill(dodd);
                    // If no row exists for the number, Rows[0] throws. The catch below then rolls
                    // back and returns false.
                    DataRow dr = dodd.Tables[0].Rows[0];
                    int doksp_id = dr["doksp_id"].ToInt();
                    int kontr_id = dr["kontr_id"].ToInt();
                    int nr_waluty = dr["nr_waluty"].ToInt();
                    int nr_magazynu = dr["nr_magazynu_poz"].ToInt();
                    int filia_id = dr["filia_id"].ToInt();
                    decimal kurs = dr["kurs"].ToDecimal();
					decimal wartosc_faktku = dr["wartosc_faktury"].ToDecimal();
					String numer_fakt = dr["nr_fakt_dostawcy"].ToString();
                    String grupa_pz = "";

                    PzParamModel.PzKomisCreationParam pcp = new PzParamModel.PzKomisCreationParam(doksp_id, kurs, kontr_id, nr_waluty, nr_magazynu, 
                        numerPzD, filia_id, numer_fakt);

					log.ZapiszLogOper("Komis - Parametry stwórz PZ", numerPzD, RodzajLogOp.INFORMACJA);
                    dokmag_id = svd.StworzDokumentPZ(pcp, out grupa_pz, polaczenie);
					log.ZapiszLogOper("Komis - StworzDokumentPZ", numerPzD, RodzajLogOp.INFORMACJA);
					// Sets the stock on hand equal to the received quantity for every position of
					// the new PZ.
					PgSqlCommand polPzdDokmagId = new PgSqlCommand("update pozycja set ilosc_na_stanie=ilosc where dokmag_id=:dokmagId", polaczenie);
					polPzdDokmagId.Parameters.Add("dokmagId", dokmag_id);
					polPzdDokmagId.ExecuteNonQuery();
					log.ZapiszLogOper("Komis - Aktualizacja ilość na stanie", numerPzD, RodzajLogOp.INFORMACJA);
					SVWierzytelnosc wierzytelnosc = new SVWierzytelnosc();
                    wierzytelnosc.StworzDokumentRozliczenia(doksp_id, "D", 0, polaczenie);
					log.ZapiszLogOper("Komis - StworzDokumentRozliczenia", numerPzD, RodzajLogOp.INFORMACJA);
					// OR-ing the KOMIS bit keeps the other bits of znacznik_mag. This flag is what
					// PrzepiszZrodla and PrzepiszZrodloKomisu look for when choosing target
					// positions.
					PgSqlCommand polOznCzerwona = new PgSqlCommand(@"update dokument_mag set znacznik_mag=(znacznik_mag | " + ((int)ZnacznikDokMag.KOMIS).ToString() + ") where dokmag_id=:dokmagId", polaczenie);
					polOznCzerwona.Parameters.Add("dokmagId", dokmag_id);
					polOznCzerwona.ExecuteNonQuery();
					log.ZapiszLogOper("Komis - Oznaczenie Pz", numerPzD, RodzajLogOp.INFORMACJA);
					// Also sets status 'W' on every dokument_sp with this number.
					AktualizujPZNumerWartoscFAKomis(polaczenie, dokmag_id, numerPzD, wartosc_faktku, numer_fakt);
                    sva.AktualizujCeny(dokmag_id, nr_magazynu, true, 0, null, polaczenie);
                    // The warehouse document is summarized with true and the sale document with
                    // false. This is the same pairing AktualizujCenyMM uses for warehouse and MM
                    // document ids.
                    svs.PodsumujDokument(dokmag_id, true, (int)CLOgolne.SposobPodsumowania, false, 0, polaczenie);
                    svs.PodsumujDokument(doksp_id, false, (int)CLOgolne.SposobPodsumowania, false, 0, polaczenie);
                    svd.UstawZnacznikSprawdzonejDostawy(doksp_id, 0, "M", "", polaczenie);

                    pt.Commit();
					log.ZapiszLogOper("Komis - UtworzPz - Koniec", numerPzD, RodzajLogOp.INFORMACJA);
				}
				catch (Exception wyjatek)
                {
                    pt.Rollback();
                    SVLog slog = new SVLog();
                    slog.ZapiszBlad("Komis.UtworzPZ", "", wyjatek);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Przepisz użyte zielone PzW do pozycja_zrodlo_komis_arch i pomniejsz lub skasuj zielone PzW
        /// oraz pomniejsz lub skasuj pzd_pz i przepisz źródło coś utworzonej fa z pzd_pz na PzW zielone
		/// nowe kasowanie ilości z komisu
		/// </summary>
        public bool PrzepiszZrodla(int nrMagazynu)
        {
			SVLog slog = new SVLog();
			slog.ZapiszLogOper("Komis - źródła z PzW", "", RodzajLogOp.INFORMACJA);
			using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlTransaction pt = null;
                SVPozycje svp = new SVPozycje();
                try
                {
                    // Upsert into the archive: a new pozzr_id is inserted, and an existing one has
                    // the moved quantity added. For example, 2 already archived plus a move of 3
                    // gives 5.
                    String podIWparmsZr = @"insert into pozycja_zrodlo_komis_arch( pozzr_id, poz_id, pz_id, data_pz, ilosc)
											values(:pozzr_id, :poz_id, :pz_id, :data_pz, :ilosc)
											on conflict (pozzr_id) do update set ilosc = 
																(select ilosc + :ilosc from pozycja_zrodlo_komis_arch pza where pozzr_id=:pozzr_id)";
					// Deletes the source only when its quantity has reached zero. After a partial
					// move the remainder stays in place.
					String skPzr = @"delete from pozycja_zrodlo where pozzr_id=:pozzrid and ilosc=0";
					String pomPzr = @"update pozycja_zrodlo set ilosc=ilosc-:ilosc where pozzr_id=:pozzrid";
					// Sets the report to 'W'. pzrPoz selects only 'N' reports, so a source marked
					// here is never picked up again.
					String podZak = @"update komis_zgloszenia set status_obslugi='W', data_obslugi=current_timestamp where pozzr_id=:pozzrid";
					// Recomputes the sale position's average purchase price as the kurs-weighted
					// mean of its remaining sources, rounded to 2 places. For example, 2 units at
					// 10 and 3 at 20 with kurs 1 give (20+60)/5 = 16.00. With no sources left,
					// both sums are NULL and the column becomes NULL.
					String aktCena = @"update pozycja pfa set srednia_cena_zakupu=(select round(sum(pz.cena*dm.kurs*pzr.ilosc)/sum(pzr.ilosc),2) 
												from pozycja pz join dokument_mag dm on pz.dokmag_id=dm.dokmag_id
													join pozycja_zrodlo pzr on pzr.pz_id=pz.poz_id
												where pzr.poz_id=pfa.poz_id) 
											where pfa.poz_id=:pozfaid";
					// Finds the source row that links the regeneration position of the pz
					// (pw.reg_id) with the regeneration position of the sale (pfa.reg_id). This is
					// the parallel source that must move along with the main one.
					String pozRegre = @"select pzrreg.pozzr_id, pzrreg.pz_id from pozycja_zrodlo pzrreg join pozycja pwreg on pzrreg.pz_id=pwreg.poz_id 
												join pozycja pfareg on pzrreg.poz_id=pfareg.poz_id
												join (select pw.reg_id as regpz_id, pfa.reg_id as regfa_id 
															from pozycja_zrodlo pzr join pozycja pw on pzr.pz_id=pw.poz_id 
															join pozycja pfa on pzr.poz_id=pfa.poz_id
														where pozzr_id=:pozzrid) g 
													on g.regpz_id=pwreg.poz_id and g.regfa_id=pfareg.poz_id";

					// Pending reports in this warehouse, kept only when some KOMIS-flagged
					// position of the same article in the warehouse has free stock (stock on hand
					// minus blocked). The flag value is formatted into the SQL as a number.
					String pzrPoz = string.Format(@"select pzr.pozzr_id, pzr.ilosc, pzr.pz_id, pzw.art_id, pzr.data_pz, pzr.poz_id, pfa.reg_id
										from komis_zgloszenia kzgl
										join pozycja_zrodlo pzr on pzr.pozzr_id=kzgl.pozzr_id
										join pozycja pzw on pzr.pz_id=pzw.poz_id
										join pozycja pfa on pzr.poz_id=pfa.poz_id
										where 
										kzgl.status_obslugi='N'
										and pzw.nr_magazynu_poz=:nrmag
										and exists (select 1 from
											pozycja pz join dokument_mag dpz on pz.dokmag_id=dpz.dokmag_id
											  where 
												pz.art_id=pzw.art_id and
												pz.nr_magazynu_poz=:nrmag and
												(dpz.znacznik_mag & {0})>0 and
												pz.ilosc_na_stanie - pz.ilosc_na_stanie_blokada > 0)", (int)ZnacznikDokMag.KOMIS);
					var zrDb = polaczenie.Query<ZrodloDB>(pzrPoz, new { nrmag = nrMagazynu });
					// Template for the target position. "[0]" is replaced either by an
					// exact-quantity condition or by a blank. The column aliased ilosc_na_stanie
					// is the free stock, not the raw stock.
					String pozPz = string.Format(@"select poz_id, reg_id, art_id, p.ilosc_na_stanie - p.ilosc_na_stanie_blokada as ilosc_na_stanie, data_wystawienia 
								from pozycja p join dokument_mag d on p.dokmag_id=d.dokmag_id 
								where (d.znacznik_mag & {0})>0
									and d.rodzaj='P'
									and d.nr_magazynu=:nrmag
									and p.ilosc_na_stanie - p.ilosc_na_stanie_blokada > 0
									[0]		
										and p.art_id=:artid", (int)ZnacznikDokMag.KOMIS);
					List<int> pozidkt = new List<int>();
					foreach (var zrDbp in zrDb)
					{
						// First pass: only a position whose free stock equals the source quantity
						// exactly, oldest issue date first. For example, with a source of 3 and
						// positions holding 5 and 3 free, the one with 3 is chosen and the whole
						// source moves in one step.
						var pozPzb = pozPz.Replace("[0]", " and p.ilosc_na_stanie - p.ilosc_na_stanie_blokada = :ilosc ");
						var pdznb = polaczenie.Query<PozPzDB>(pozPzb, new { artid = zrDbp.art_id, ilosc = zrDbp.ilosc, nrmag = nrMagazynu }).OrderBy(x => x.data_wystawienia).FirstOrDefault();
						if (pdznb != null)
						{
							// A new transaction is opened for this source alone and is committed
							// before the next source.
							pt = polaczenie.BeginTransaction();
							var pozReg = polaczenie.QueryFirstOrDefault<PozRegDB>(pozRegre, new { pozzrid = zrDbp.pozzr_id }, pt);
							svp.ZapiszZrodloSprzedazy(zrDbp.poz_id, pdznb.poz_id, pdznb.data_wystawienia, zrDbp.ilosc, polaczenie);
							// Order matters. The source is archived, then reduced, then deleted
							// once it reaches zero, then its report is closed. The price is
							// recalculated last so it sees the source rows as the earlier
							// statements left them.
							polaczenie.Execute(podIWparmsZr, new { pozzr_id = zrDbp.pozzr_id, poz_id = zrDbp.poz_id, pz_id = zrDbp.pz_id, data_pz = zrDbp.data_pz, ilosc = zrDbp.ilosc }, pt);
							polaczenie.Execute(pomPzr, new { pozzrid = zrDbp.pozzr_id, ilosc = zrDbp.ilosc }, pt);
							polaczenie.Execute(skPzr, new { pozzrid = zrDbp.pozzr_id }, pt);
							polaczenie.Execute(podZak, new { pozzrid = zrDbp.pozzr_id }, pt);
							polaczenie.Execute(aktCena, new { pozfaid = zrDbp.poz_id }, pt);
							// The regeneration pair is moved with the same quantity only when the
							// sale position has a reg_id and the parallel source was found. Its
							// report row is not touched.
							if (zrDbp.reg_id > 0)
							{
								if (pozReg != null)
								{
									svp.ZapiszZrodloSprzedazy(zrDbp.reg_id, pdznb.reg_id, pdznb.data_wystawienia, zrDbp.ilosc, polaczenie);
									polaczenie.Execute(podIWparmsZr, new { pozzr_id = pozReg.pozzr_id, poz_id = zrDbp.reg_id, pz_id = pozReg.pz_id, data_pz = zrDbp.data_pz, ilosc = zrDbp.ilosc }, pt);
									polaczenie.Execute(pomPzr, new { pozzrid = pozReg.pozzr_id, ilosc = zrDbp.ilosc }, pt);
									polaczenie.Execute(skPzr, new { pozzrid = pozReg.pozzr_id }, pt);
									polaczenie.Execute(aktCena, new { pozfaid = zrDbp.reg_id }, pt);
								}
							}
							pt.Commit();
							pt.Dispose();
							pt = null;
							// Collects sale position ids for the margin and price recalculation
							// after both passes.
							pozidkt.Add(zrDbp.poz_id);
						}
					}
					// Second pass: repeats until a full sweep moves nothing. Each sweep re-reads
					// the pending sources because the earlier moves changed their quantities.
					var pzrDbl = true;
					while (pzrDbl)
					{
						pzrDbl = false;
						var zrDbl = polaczenie.Query<ZrodloDB>(pzrPoz, new { nrmag = nrMagazynu });
						foreach (var z in zrDbl)
						{
							var pozPzp = pozPz.Replace("[0]", " ");
							// Takes the oldest KOMIS position with any free stock, with no
							// quantity match required.
							var pdznp = polaczenie.Query<PozPzDB>(pozPzp, new { artid = z.art_id, nrmag = nrMagazynu }).OrderBy(x => x.data_wystawienia).FirstOrDefault();
							if(pdznp!=null)
                            {
								pzrDbl = true;
								pt = polaczenie.BeginTransaction();
								var pozReg = polaczenie.QueryFirstOrDefault<PozRegDB>(pozRegre, new { pozzrid = z.pozzr_id }, pt);
								decimal ilosc = z.ilosc;
								// Moves the smaller of the source quantity and the free stock. For
								// example, a source of 5 against 2 free moves 2, and the remaining
								// 3 stays pending for the next sweep. Against 7 free, all 5 move.
								if(pdznp.ilosc_na_stanie<z.ilosc)
                                {
									ilosc = pdznp.ilosc_na_stanie;
                                }
								svp.ZapiszZrodloSprzedazy(z.poz_id, pdznp.poz_id, pdznp.data_wystawienia, ilosc, polaczenie);
								polaczenie.Execute(podIWparmsZr, new { pozzr_id = z.pozzr_id, poz_id = z.poz_id, pz_id = z.pz_id, data_pz = z.data_pz, ilosc = ilosc }, pt);
								polaczenie.Execute(pomPzr, new { pozzrid = z.pozzr_id, ilosc = ilosc }, pt);
								// The report is closed only when the delete removed the source,
								// meaning the whole quantity has moved. A partial move leaves it
								// at 'N'.
								if (polaczenie.Execute(skPzr, new { pozzrid = z.pozzr_id }, pt) > 0)
								{
									polaczenie.Execute(podZak, new { pozzrid = z.pozzr_id }, pt);
								}
								polaczenie.Execute(aktCena, new { pozfaid = z.poz_id }, pt);
								if (z.reg_id > 0)
								{
									if (pozReg != null)
									{
										svp.ZapiszZrodloSprzedazy(z.reg_id, pdznp.reg_id, pdznp.data_wystawienia, ilosc, polaczenie);
										polaczenie.Execute(podIWparmsZr, new { pozzr_id = pozReg.pozzr_id, poz_id = z.reg_id, pz_id = pozReg.pz_id, data_pz = z.data_pz, ilosc = ilosc }, pt);
										polaczenie.Execute(pomPzr, new { pozzrid = pozReg.pozzr_id, ilosc = ilosc }, pt);
										polaczenie.Execute(skPzr, new { pozzrid = pozReg.pozzr_id }, pt);
										polaczenie.Execute(aktCena, new { pozfaid = z.reg_id }, pt);
									}
								}
								pt.Commit();
								pt.Dispose();
								pt = null;
								pozidkt.Add(z.poz_id);
							}
						}
					}
					// Builds a comma-separated IN list from distinct integer ids, so it contains
					// only digits and commas. For example, [12, 12, 40] gives "12,40".
					List<int> pozids = pozidkt.Distinct().ToList();
					String pozidIn = "";
					foreach(int p in pozids)
                    {
						pozidIn += p.ToString();
						pozidIn += ",";
                    }
					if(pozidIn.Length>0)
                    {
						pozidIn = pozidIn.Substring(0, pozidIn.Length - 1);
					}
					// When nothing moved, the list is empty and all recalculation is skipped.
					if(pozidIn.Length>0)
                    {
						var dmdspr = @"select dokmag_id, doksp_id
								from pozycja where poz_id in (" + pozidIn + ")";
						var dmdsp = polaczenie.Query<DmDspDB>(dmdspr);
						SVSprzedaz svsp = new SVSprzedaz();
						// Margins are recalculated with "F" for each distinct sale document id,
						// then with "W" for each distinct warehouse document id.
						foreach(int d in dmdsp.Select(x => x.doksp_id).Distinct())
                        {
							svsp.ObliczMarzeDokumentu(d, 0, "F", polaczenie);
						}
						foreach (int d in dmdsp.Select(x => x.dokmag_id).Distinct())
						{
							svsp.ObliczMarzeDokumentu(d, 0, "W", polaczenie);
						}
						slog.ZapiszLogOper("Komis - marża na dokumentach", "", RodzajLogOp.INFORMACJA);
						// MM prices are updated only after the margins, per warehouse document.
						foreach (int d in dmdsp.Select(x => x.dokmag_id).Distinct())
						{
							AktualizujCenyMM(svsp, d, polaczenie);
						}
						slog.ZapiszLogOper("Komis - ceny na MM", "", RodzajLogOp.INFORMACJA);
					}
                }
                catch (Exception wyjatek)
                {
					// Only the transaction of the source being processed is rolled back. Sources
					// committed earlier stay moved.
					if (pt != null)
					{
						pt.Rollback();
					}

					SVLog slog2 = new SVLog();
                    slog2.ZapiszBlad("Komis.PrzepiszZrodla", "", wyjatek);
                    return false;
                }

				return true;
			}
        }
		/// <summary>
		/// Awaryjna akcja zajmująca się przepinaniem komisu na zielone PzW
		/// </summary>
		public void AwaryjnePrzepinanieKomisuNaZielonePZ(int nrMagazynu)
        {
			var pozzrbrPerMag = @"SELECT pzr.pozzr_id, dm.nr_magazynu 
								FROM pozycja_zrodlo pzr JOIN pozycja pz ON pz.poz_id=pzr.pz_id
								JOIN dokument_mag dm ON pz.dokmag_id=dm.dokmag_id
								JOIN artykul a ON pz.art_id=a.art_id
							WHERE dm.rodzaj='(' AND a.rodzaj != 'K'
							ORDER BY dm.data_wystawienia";
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{
				var pzrPoz = polaczenie.Query<PozZrMagDB>(pozzrbrPerMag);
				foreach (var p in pzrPoz)
				{
					PrzepiszZrodloKomisu(p.nr_magazynu, p.pozzr_id, polaczenie);
				}
			}
		}

		/// <summary>
		/// Same as the method above, but limited to the sources of one sale position and run on the
		/// caller's connection.
		/// </summary>
		public void PrzepnijKomisNaZielonePzJeżeliMozna(int pozId, PgSqlConnection conn)
        {
			var pozzrbrPerMag = @"SELECT pzr.pozzr_id, dm.nr_magazynu 
								FROM pozycja_zrodlo pzr JOIN pozycja pz ON pz.poz_id=pzr.pz_id
								JOIN dokument_mag dm ON pz.dokmag_id=dm.dokmag_id
								JOIN artykul a ON pz.art_id=a.art_id
							WHERE dm.rodzaj='(' AND a.rodzaj != 'K'
                                and pzr.poz_id=:pozidfa
							ORDER BY dm.data_wystawienia";
			var pzrPoz = conn.Query<PozZrMagDB>(pozzrbrPerMag, new {pozidfa=pozId });
			foreach (var p in pzrPoz)
			{
				PrzepiszZrodloKomisu(p.nr_magazynu, p.pozzr_id, conn);
			}
		}

		/// <summary>
		/// Moves a single source onto KOMIS receipt positions in the given warehouse that were
		/// issued before today. It first tries an exact-quantity match, then moves partial
		/// quantities until the source is used up or no free stock remains. komis_zgloszenia is not
		/// touched. Returns false after logging any exception.
		/// </summary>
		public bool PrzepiszZrodloKomisu(int nrMagazynu, int pozzrIdOrg, PgSqlConnection conn)
        {
			SVLog slog = new SVLog();
			PgSqlTransaction pt = null;
			SVPozycje svp = new SVPozycje();
			try
			{
				String podIWparmsZr = @"insert into pozycja_zrodlo_komis_arch( pozzr_id, poz_id, pz_id, data_pz, ilosc)
											values(:pozzr_id, :poz_id, :pz_id, :data_pz, :ilosc)
											on conflict (pozzr_id) do update set ilosc = 
																(select ilosc + :ilosc from pozycja_zrodlo_komis_arch pza where pozzr_id=:pozzr_id)";
				String skPzr = @"delete from pozycja_zrodlo where pozzr_id=:pozzrid and ilosc=0";
				String pomPzr = @"update pozycja_zrodlo set ilosc=ilosc-:ilosc where pozzr_id=:pozzrid";
				String aktCena = @"update pozycja pfa set srednia_cena_zakupu=(select round(sum(pz.cena*dm.kurs*pzr.ilosc)/sum(pzr.ilosc),2) 
												from pozycja pz join dokument_mag dm on pz.dokmag_id=dm.dokmag_id
													join pozycja_zrodlo pzr on pzr.pz_id=pz.poz_id
												where pzr.poz_id=pfa.poz_id) 
											where pfa.poz_id=:pozfaid";
				String pozRegre = @"select pzrreg.pozzr_id, pzrreg.pz_id from pozycja_zrodlo pzrreg join pozycja pwreg on pzrreg.pz_id=pwreg.poz_id 
												join pozycja pfareg on pzrreg.poz_id=pfareg.poz_id
												join (select pw.reg_id as regpz_id, pfa.reg_id as regfa_id 
															from pozycja_zrodlo pzr join pozycja pw on pzr.pz_id=pw.poz_id 
															join pozycja pfa on pzr.poz_id=pfa.poz_id
														where pozzr_id=:pozzrid) g 
													on g.regpz_id=pwreg.poz_id and g.regfa_id=pfareg.poz_id";

				String pzrPoz = @"select pzr.pozzr_id, pzr.ilosc, pzr.pz_id, pzw.art_id, pzr.data_pz, pzr.poz_id, pfa.reg_id
										from pozycja_zrodlo pzr 
											join pozycja pzw on pzr.pz_id=pzw.poz_id
											join pozycja pfa on pzr.poz_id=pfa.poz_id
										where 
											pzr.pozzr_id=:pozzrid
											and pzw.nr_magazynu_poz=:nrmag";
				// Returns null when the source does not exist or its pz position is not in
				// nrMagazynu. The access to zrDbp.art_id below then throws, and the catch returns
				// false.
				var zrDbp = conn.QueryFirstOrDefault<ZrodloDB>(pzrPoz, new { nrmag = nrMagazynu, pozzrid = pozzrIdOrg });

				// Same template as in PrzepiszZrodla, plus a condition that the target receipt was
				// issued before the current day.
				String pozPz = String.Format(@"select poz_id, reg_id, art_id, p.ilosc_na_stanie - p.ilosc_na_stanie_blokada as ilosc_na_stanie, data_wystawienia 
								from pozycja p join dokument_mag d on p.dokmag_id=d.dokmag_id 
								where (d.znacznik_mag & {0})>0
									and d.rodzaj='P'
									and d.nr_magazynu=:nrmag
									and p.ilosc_na_stanie - p.ilosc_na_stanie_blokada > 0
									[0]		
										and p.art_id=:artid
									and d.data_wystawienia::date < current_timestamp::date"
									, (int)ZnacznikDokMag.KOMIS);
				List<int> pozidkt = new List<int>();
				{
					// The exact-quantity pass runs only once, since there is only one source.
					var pozPzb = pozPz.Replace("[0]", " and p.ilosc_na_stanie - p.ilosc_na_stanie_blokada = :ilosc ");
					var pdznb = conn.Query<PozPzDB>(pozPzb, new { artid = zrDbp.art_id, ilosc = zrDbp.ilosc, nrmag = nrMagazynu }).OrderBy(x => x.data_wystawienia).FirstOrDefault();
					if (pdznb != null)
					{
						slog.ZapiszLogOper("Komis - awaryjne źródło z PzW", string.Format("źródło PzW pozzr_id={0}", pozzrIdOrg), RodzajLogOp.INFORMACJA);
						pt = conn.BeginTransaction();
						var pozReg = conn.QueryFirstOrDefault<PozRegDB>(pozRegre, new { pozzrid = zrDbp.pozzr_id }, pt);
						svp.ZapiszZrodloSprzedazy(zrDbp.poz_id, pdznb.poz_id, pdznb.data_wystawienia, zrDbp.ilosc, conn);
						conn.Execute(podIWparmsZr, new { pozzr_id = zrDbp.pozzr_id, poz_id = zrDbp.poz_id, pz_id = zrDbp.pz_id, data_pz = zrDbp.data_pz, ilosc = zrDbp.ilosc }, pt);
						conn.Execute(pomPzr, new { pozzrid = zrDbp.pozzr_id, ilosc = zrDbp.ilosc }, pt);
						conn.Execute(skPzr, new { pozzrid = zrDbp.pozzr_id }, pt);
						conn.Execute(aktCena, new { pozfaid = zrDbp.poz_id }, pt);
						if (zrDbp.reg_id > 0)
						{
							if (pozReg != null)
							{
								svp.ZapiszZrodloSprzedazy(zrDbp.reg_id, pdznb.reg_id, pdznb.data_wystawienia, zrDbp.ilosc, conn);
								conn.Execute(podIWparmsZr, new { pozzr_id = pozReg.pozzr_id, poz_id = zrDbp.reg_id, pz_id = pozReg.pz_id, data_pz = zrDbp.data_pz, ilosc = zrDbp.ilosc }, pt);
								conn.Execute(pomPzr, new { pozzrid = pozReg.pozzr_id, ilosc = zrDbp.ilosc }, pt);
								conn.Execute(skPzr, new { pozzrid = pozReg.pozzr_id }, pt);
								conn.Execute(aktCena, new { pozfaid = zrDbp.reg_id }, pt);
							}
						}
						pt.Commit();
						pt.Dispose();
						pt = null;
						pozidkt.Add(zrDbp.poz_id);
					}
				}
				var pzrDbl = true;
				// Each sweep re-reads the same source. After a full move the source is deleted, z
				// becomes null and the loop ends. After a partial move the loop runs again to find
				// the next position with free stock.
				while (pzrDbl)
				{
					pzrDbl = false;
					var z = conn.QueryFirstOrDefault<ZrodloDB>(pzrPoz, new { nrmag = nrMagazynu, pozzrid = pozzrIdOrg });
					if (z != null)
					{
						var pozPzp = pozPz.Replace("[0]", " ");
						var pdznp = conn.Query<PozPzDB>(pozPzp, new { artid = z.art_id, nrmag = nrMagazynu }).OrderBy(x => x.data_wystawienia).FirstOrDefault();
						if (pdznp != null)
						{
							slog.ZapiszLogOper("Komis - awaryjne źródło z PzW", string.Format("źródło PzW pozzr_id={0}", pozzrIdOrg), RodzajLogOp.INFORMACJA);
							pzrDbl = true;
							pt = conn.BeginTransaction();
							var pozReg = conn.QueryFirstOrDefault<PozRegDB>(pozRegre, new { pozzrid = z.pozzr_id }, pt);
							decimal ilosc = z.ilosc;
							// Moves the smaller of the remaining source quantity and the target's
							// free stock.
							if (pdznp.ilosc_na_stanie < z.ilosc)
							{
								ilosc = pdznp.ilosc_na_stanie;
							}
							svp.ZapiszZrodloSprzedazy(z.poz_id, pdznp.poz_id, pdznp.data_wystawienia, ilosc, conn);
							conn.Execute(podIWparmsZr, new { pozzr_id = z.pozzr_id, poz_id = z.poz_id, pz_id = z.pz_id, data_pz = z.data_pz, ilosc = ilosc }, pt);
							conn.Execute(pomPzr, new { pozzrid = z.pozzr_id, ilosc = ilosc }, pt);
							conn.Execute(skPzr, new { pozzrid = z.pozzr_id }, pt);
							conn.Execute(aktCena, new { pozfaid = z.poz_id }, pt);
							if (z.reg_id > 0)
							{
								if (pozReg != null)
								{
									svp.ZapiszZrodloSprzedazy(z.reg_id, pdznp.reg_id, pdznp.data_wystawienia, ilosc, conn);
									conn.Execute(podIWparmsZr, new { pozzr_id = pozReg.pozzr_id, poz_id = z.reg_id, pz_id = pozReg.pz_id, data_pz = z.data_pz, ilosc = ilosc }, pt);
									conn.Execute(pomPzr, new { pozzrid = pozReg.pozzr_id, ilosc = ilosc }, pt);
									conn.Execute(skPzr, new { pozzrid = pozReg.pozzr_id }, pt);
									conn.Execute(aktCena, new { pozfaid = z.reg_id }, pt);
								}
							}
							pt.Commit();
							pt.Dispose();
							pt = null;
							pozidkt.Add(z.poz_id);
						}
					}
				}
				List<int> pozids = pozidkt.Distinct().ToList();
				String pozidIn = "";
				foreach (int p in pozids)
				{
					pozidIn += p.ToString();
					pozidIn += ",";
				}
				if (pozidIn.Length > 0)
				{
					pozidIn = pozidIn.Substring(0, pozidIn.Length - 1);
				}
				if (pozidIn.Length > 0)
				{
					var dmdspr = @"select dokmag_id, doksp_id
								from pozycja where poz_id in (" + pozidIn + ")";
					var dmdsp = conn.Query<DmDspDB>(dmdspr);
					SVSprzedaz svsp = new SVSprzedaz();
					foreach (int d in dmdsp.Select(x => x.doksp_id).Distinct())
					{
						svsp.ObliczMarzeDokumentu(d, 0, "F", conn);
					}
					foreach (int d in dmdsp.Select(x => x.dokmag_id).Distinct())
					{
						svsp.ObliczMarzeDokumentu(d, 0, "W", conn);
					}
					slog.ZapiszLogOper("Komis - marża na dokumentach", "", RodzajLogOp.INFORMACJA);
					foreach (int d in dmdsp.Select(x => x.dokmag_id).Distinct())
					{
						AktualizujCenyMM(svsp, d, conn);
					}
					slog.ZapiszLogOper("Komis - ceny na MM", "", RodzajLogOp.INFORMACJA);
				}
			}
			catch (Exception wyjatek)
			{
				// The rollback has its own try block so that an error in the rollback itself does
				// not escape. The original exception is still logged.
				try
				{
					if (pt != null)
					{
						pt.Rollback();
					}
				}
				catch
				{
				}
				SVLog slog2 = new SVLog();
				// Logged under the same label as PrzepiszZrodla.
				slog2.ZapiszBlad("Komis.PrzepiszZrodla", "", wyjatek);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Załaduj raport komisowy na podstawie filtru, puste kasujemy w inny sposób
		/// </summary>
		public DataTable ZaladujRaportKomisowy(int filtr, int filia_id)
        {
            using(var conn = GetConnectionPostG())
            {
                PgSqlCommand pSelectKomis = new PgSqlCommand(@"select a.art_id, 
											a.prefiks, 
											a.indeks, 
											a.nazwa, 
											p.ilosc_na_stanie, 
											p.ilosc as ilosc_na_wz,
											p.poz_id, 
											dsp.nr_fakt_dostawcy as numer_wz, 
											dm.data_wystawienia as data_przyjecia_na_stan, 
											p.cena, 
											u.nazwisko_imie,
											'' as lokalizacja
											from dokument_sp dsp, dokument_mag dm, pozycja p, artykul a, uzytkownik u
											where dsp.doksp_id=p.doksp_id and dm.dokmag_id=p.dokmag_id and dm.rodzaj='(' and dsp.filia_id=:filiaid
												and p.art_id=a.art_id and u.uzyt_id=dsp.uzyt_id ", conn);
                pSelectKomis.Parameters.AddWithValue("filiaid", filia_id);
                PgSqlDataAdapter da = new PgSqlDataAdapter(pSelectKomis);
                DataSet dtKomis = new DataSet();
                da.Fill(dtKomis);

                // Groups rows by art_id so that filtr 1 can drop an article's rows together.
                var slownikByArtId = new Dictionary<int, List<DataRow>>();
                foreach(DataRow r in dtKomis.Tables[0].Rows)
                {
                    var artId = r["art_id"].ToInt();
                    if (!slownikByArtId.ContainsKey(artId))
                    {
                        slownikByArtId.Add(artId, new List<DataRow> { r });
                    }
                    else
                    {
                        slownikByArtId[artId].Add(r);
                    }
                }
                foreach (KeyValuePair<int, List<DataRow>> para in slownikByArtId)
                {
                    foreach(var row in para.Value)
                    {
                        var iloscNaStanie = row["ilosc_na_stanie"].ToInt();
                        // For example, an article with rows at stock 0 and 2: filtr 1 removes both
                        // rows, and filtr 2 removes only the row at 0.
                        if (filtr == 1 && iloscNaStanie > 0)
                        {
                            foreach(var rowD in para.Value)
                            {
                                // Rows are removed from the table by position. The loop then
                                // breaks because every row of this article is already gone and
                                // must not be examined again.
                                var index = dtKomis.Tables[0].Rows.IndexOf(rowD);
                                dtKomis.Tables[0].Rows.RemoveAt(index);
                            }
                            break;
                        }
                        else if(filtr==2 && iloscNaStanie == 0)
                        {
                            var index = dtKomis.Tables[0].Rows.IndexOf(row);
                            dtKomis.Tables[0].Rows.RemoveAt(index);
                        }
                    }
                }

                return dtKomis.Tables[0];
            }
        }


		/// <summary>
		/// Pobiera z serwisu WSMotoKlient informacje o różnicy wart w pzdpz
		/// </summary>		
		public string ZwrocWartoscKomisu(string fiks, string cyvedor, string pin, string adres)
        {
            string wartKomisu = "";
            SVLog log = new SVLog();
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = Validator;
                WSMotoKlient wsml = new WSMotoKlient();
                wsml.Url = adres + "WSMotoKlient.asmx";
                // Timeout is in milliseconds: 3,600,000 ms is one hour for this call.
                wsml.Timeout = 3600000;
                wartKomisu = wsml.ZwrocWartoscKomisu(fiks, cyvedor, pin);

            }
            catch (Exception ex)
            {
                string ss = "Błąd połączenia z serwerem: " + adres;
                log.ZapiszBlad("PobierzWZ", ss, ex);
                return "";
            }
            return wartKomisu;
        }

        /// <summary>
        /// For a branch whose s_filia.komis is 'T', sets the stock on hand of every '(' receipt
        /// position to zero and lowers magazyn.stan_calkowity by the same amount. Each position
        /// runs in its own transaction. A failure is logged and the loop continues, and the method
        /// returns false if any position failed.
        /// </summary>
        public Boolean PrzygotoawnieKomisu(int filiaID)
        {
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                PgSqlCommand pc = new PgSqlCommand(@"select p.poz_id, p.art_id, d.nr_magazynu, p.ilosc_na_stanie from pozycja p, dokument_mag d, s_filia sf where p.dokmag_id=d.dokmag_id and d.rodzaj='(' 
														and d.filia_id= :filiaid
														and sf.filia_id=d.filia_id
														and sf.komis='T'
														and p.ilosc_na_stanie>0", polaczenie);
                pc.Parameters.Add("filiaid", filiaID);
                DataSet dtPewd = new DataSet();
                PgSqlDataAdapter pda = new PgSqlDataAdapter(pc);
                pda.Fill(dtPewd);
                pc = new PgSqlCommand("update pozycja set ilosc_na_stanie=0 where poz_id=:pozid", polaczenie);
                pc.Parameters.Add("pozid", 1);
                // The total is clamped at zero. For example, a total of 3 reduced by 5 becomes 0
                // instead of -2.
                PgSqlCommand pomMag = new PgSqlCommand(@"update magazyn set stan_calkowity=
										case when stan_calkowity-:ilosc >= 0 then stan_calkowity-:ilosc else 0 end
									where art_id=:aid and nr_magazynu=:nrmag", polaczenie);
                pomMag.Parameters.Add("ilosc", PgSqlType.Double);
                pomMag.Parameters.Add("aid", 1);
                pomMag.Parameters.Add("nrmag", 1);
                Boolean wczesniej_wyjatek = false;
                foreach (DataRow pozycja in dtPewd.Tables[0].Rows)
                {
                    PgSqlTransaction pt = polaczenie.BeginTransaction();
                    int arid = pozycja["art_id"].ToInt();
                    try
                    {
                        pc.Parameters["pozid"].Value = pozycja["poz_id"];
                        pc.ExecuteNonQuery();
                        pomMag.Parameters["ilosc"].Value = pozycja["ilosc_na_stanie"];
                        pomMag.Parameters["aid"].Value = pozycja["art_id"];
                        pomMag.Parameters["nrmag"].Value = pozycja["nr_magazynu"];
                        pomMag.ExecuteNonQuery();
                        pt.Commit();
                    }
                    catch (Exception wyjatek)
                    {
                        pt.Rollback();
                        SVLog slog = new SVLog();
                        slog.ZapiszBlad("PrzygotoawnieKomisu", "art_id=" + arid.ToString(), wyjatek);
                        wczesniej_wyjatek = true;
                    }
                }
                if (wczesniej_wyjatek)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Accepts today's consignment deliveries. It finds 'D' sale documents with the PZD_KOMIS
        /// flag and status 'P' issued after current_date - 1. For each one it copies ilosc into
        /// ilosc_w_dostawie, marks it checked, and builds a receipt of kind '(' from all its
        /// positions through UtworzCzesciowePZ. Returns true when there is nothing to do. There is
        /// no transaction, so documents handled before an exception stay handled.
        /// </summary>
        public Boolean PrzyjmijDostawyKomisoweAdmin()
        {
			SVDostawa svd = new SVDostawa();
			try
			{
				using (PgSqlConnection polaczenie = GetConnectionPostG())
				{
					PgSqlCommand pc = new PgSqlCommand("select doksp_id, filia_id from dokument_sp where rodzaj='D' and data_wystawienia > current_date - 1 and (znacznik & " + ((int)ZnacznikDokSp.PZD_KOMIS).ToString() + ")>0 and status='P'", polaczenie);
					DataSet dtDane = new DataSet();
					PgSqlDataAdapter pda = new PgSqlDataAdapter(pc);
					pda.Fill(dtDane);
					if (dtDane.Tables[0].Rows.Count == 0)
					{
						return true;
					}
					// The main active warehouse is looked up for the branch of the first document
					// only, and that warehouse number is used for every document in the loop.
					PgSqlCommand pcMag = new PgSqlCommand(@"select nr_magazynu from s_filia sf, s_magazyn sm where sf.filia_id=sm.filia_id and sf.komis='T' and sm.aktywny = 'T' and sm.glowny_dla_filii = 'T' and sf.filia_id=:filiaid", polaczenie);
					pcMag.Parameters.Add("filiaid", dtDane.Tables[0].Rows[0]["filia_id"].ToInt());
					int nr_mag = pcMag.ExecuteScalar().ToInt();
					pc = new PgSqlCommand("update pozycja set ilosc_w_dostawie=ilosc where doksp_id=:dsid", polaczenie);
					pc.Parameters.Add("dsid", 1);
					PgSqlCommand pcj = new PgSqlCommand("select poz_id, nr_magazynu_poz from pozycja where doksp_id=:dsid", polaczenie);
					pcj.Parameters.Add("dsid", 1);
					foreach (DataRow d in dtDane.Tables[0].Rows)
					{
						int doksp_id = d["doksp_id"].ToInt();
						pc.Parameters["dsid"].Value = doksp_id;
						int wynik = pc.ExecuteNonQuery();
						svd.UstawZnacznikSprawdzonejDostawy(doksp_id, 0, "M", "");
						DataSet dane = new DataSet();
						pcj.Parameters["dsid"].Value = doksp_id;
						pda = new PgSqlDataAdapter(pcj);
						pda.Fill(dane);
						List<int> pozid = new List<int>();
						foreach (DataRow rdan in dane.Tables[0].Rows)
						{
							pozid.Add(rdan["poz_id"].ToInt());
						}
						int dm;
						svd.UtworzCzesciowePZ(pozid.ToArray(), doksp_id, 0, 1, false, 'N', "KOMIS", 'T', nr_mag, true, '(', true, false, out dm, false);
					}
				}
				return true;
			}
			catch(Exception ex)
            {
				SVLog svl = new SVLog();
				svl.ZapiszBlad("PrzyjmijDostawyKomisoweAdmin", "", ex);
				return false;
            }
        }

		/// <summary>
		/// For sources whose pz position is on warehouse document dokmagId and whose consuming
		/// position is on an 'M' sale document, writes the pz position's price onto the consuming
		/// position and onto the position linked to it through id_powiazanej. The affected
		/// documents are then summarized. The summaries run after the reader is closed, and each
		/// document is summarized once thanks to the Contains checks.
		/// </summary>
		private void AktualizujCenyMM(SVSprzedaz svs, int dokmagId, PgSqlConnection polaczenie)
		{
			List<int> przepisaneFa = new List<int>();
			List<int> przepisaneRw = new List<int>();
			List<int> przepisaneDspIdMM = new List<int>();

			// The IN list receives a single integer parameter, so it acts as an equality on one
			// poz_id.
			using (var pc = new PgSqlCommand("update pozycja set cena = :cena where poz_id in (:pozId)", polaczenie))
			{
				pc.Parameters.Add("pozId", PgSqlType.Int);
				pc.Parameters.Add("cena", PgSqlType.Numeric);
			
				using (var pcS = new PgSqlCommand(@"
				select
					prw.doksp_id dokspIdMM, prw.dokmag_id dokmagWz, pz.poz_id as PozIdWz, p.cena,
						pzm.poz_id pozIdPzm, pzm.dokmag_id dokmagIdPzm
				from
					pozycja_zrodlo pz join pozycja p on pz.pz_id = p.poz_id
					join pozycja prw on prw.poz_id = pz.poz_id
					join dokument_sp dsp on dsp.doksp_id = prw.doksp_id and dsp.rodzaj in ('M')
					join pozycja pzm on pzm.id_powiazanej = prw.poz_id
				where
					p.dokmag_id = :dokmagId", polaczenie))
				{
					pcS.Parameters.Add("dokmagId", dokmagId);

					using (var d = pcS.ExecuteReader())
					{
						while(d.Read())
                        {
							// Ordinals follow the select list: MM doksp id, consuming position's
							// dokmag id, consuming position id, pz price, linked position id,
							// linked position's dokmag id.
							var dokspIdMM = d.GetInt(0);
							var dokmagWz = d.GetInt(1);
							var pozIdWz = d.GetInt(2);
							var cena = d.GetDecimal(3);
							var pozIdPzm = d.GetInt(4);
							var dokmagIdPzm = d.GetInt(5);
							if (przepisaneDspIdMM.Contains(dokspIdMM) == false)
							{
								przepisaneDspIdMM.Add(dokspIdMM);
							}
							if (przepisaneFa.Contains(dokmagWz) == false)
							{
								przepisaneFa.Add(dokmagWz);
							}
							if (przepisaneRw.Contains(dokmagIdPzm) == false)
							{
								przepisaneRw.Add(dokmagIdPzm);
							}
							// The same price goes to the consuming position and then to its linked
							// position.
							pc.Parameters["pozId"].Value = pozIdWz;
							pc.Parameters["cena"].Value = cena;
							pc.ExecuteNonQuery();
							pc.Parameters["pozId"].Value = pozIdPzm;
							pc.Parameters["cena"].Value = cena;
							pc.ExecuteNonQuery();
						}
					}
				}
			}

			foreach (var rw in przepisaneRw)
			{
				svs.PodsumujDokument(rw, true, (int)CLOgolne.SposobPodsumowania, false, 0, polaczenie);
			}

			foreach (var rw in przepisaneFa)
			{
				svs.PodsumujDokument(rw, true, (int)CLOgolne.SposobPodsumowania, false, 0, polaczenie);
			}

			// MM sale documents are summarized with false, and the warehouse documents above with
			// true.
			foreach (var dm in przepisaneDspIdMM)
			{
				svs.PodsumujDokument(dm, false, (int)CLOgolne.SposobPodsumowania, false, 0, polaczenie);
			}
		}

		/// <summary>
		/// Returns the doksp_id of the first sale document with this number. When none exists, Read
		/// returns false and GetInt throws.
		/// </summary>
		private int ZwrocDokspIdPzd(PgSqlConnection polaczenie, string nrDok)
		{
			using (var pc = new PgSqlCommand("SELECT doksp_id from dokument_sp where numer = :nr", polaczenie))
			{
				pc.Parameters.Add(":nr", nrDok);
				using (var rd = pc.ExecuteReader())
				{
					rd.Read();
					return rd.GetInt(0);
				}
			}
		}

		/// <summary>
		/// Writes the supplier invoice number onto the warehouse document. It then writes value,
		/// number and status 'W' onto every sale document with numerPzD. It runs on the caller's
		/// connection, so it belongs to any transaction the caller has open on it.
		/// </summary>
		public void AktualizujPZNumerWartoscFAKomis(PgSqlConnection polaczenie, int dokmagId, string numerPzD, decimal wartoscFa, string numerFa)
		{
			using(var pc = new PgSqlCommand("update dokument_mag set NR_FAKT_DOSTAWCY = :nrFaktury where dokmag_id = :dokmagId", polaczenie))
			{
				pc.Parameters.Add("nrFaktury", numerFa);
				pc.Parameters.Add("dokmagId", dokmagId);
				pc.ExecuteNonQuery();
			}

			using (var pc = new PgSqlCommand("update dokument_sp set WARTOSC_FAKTURY = :wartosc, NR_FAKT_DOSTAWCY = :nrFaktury, status = 'W' where numer = :numer", polaczenie))
			{
				pc.Parameters.Add("wartosc", wartoscFa);
				pc.Parameters.Add("nrFaktury", numerFa);
				pc.Parameters.Add("numer", numerPzD);
				pc.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Marks the sale document with this number as checked and sets its status to 'W'. These
		/// are separate statements with no transaction.
		/// </summary>
		public void OznaczPzDKomisZakonczona(string numerPzD)
        {
			var svd = new SVDostawa();
			using (PgSqlConnection polaczenie = GetConnectionPostG())
			{
				var dspId = ZwrocDokspIdPzd(polaczenie, numerPzD);
				svd.UstawZnacznikSprawdzonejDostawy(dspId, 0, "M", "", polaczenie);
				using (var pc = new PgSqlCommand("update dokument_sp set status = 'W' where numer = :numer", polaczenie))
				{
					pc.Parameters.Add("numer", numerPzD);
					pc.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Tworzenie dokumentu PZ na mocie
		/// </summary>
		public bool UtworzPZMotoFactory(int dokspId, string numerPzD, DateTime terminPlatnosci, out int dokmag_id)
        {
            dokmag_id = 0;
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                SVDostawa svd = new SVDostawa();
                PgSqlCommand pc = new PgSqlCommand("select d.*,p.nr_magazynu_poz from dokument_sp d, pozycja p where d.doksp_id =:dokspId and d.doksp_id=p.doksp_id limit 1", polaczenie);
                pc.Parameters.Add("dokspId", PgSqlType.Int);
                PgSqlTransaction pt = polaczenie.BeginTransaction();
                try
                {
                    pc.Parameters["dokspId"].Value = dokspId;
                    DataSet dodd = new DataSet();
                    PgSqlDataAdapter pda = new PgSqlDataAdapter(pc);
                    pda.Fill(dodd);
                    DataRow dr = dodd.Tables[0].Rows[0];
                    int doksp_id = dr["doksp_id"].ToInt();
                    int kontr_id = dr["kontr_id"].ToInt();
                    int nr_waluty = dr["nr_waluty"].ToInt();
                    int nr_magazynu = dr["nr_magazynu_poz"].ToInt();
                    int filia_id = dr["filia_id"].ToInt();
                    decimal kurs = dr["kurs"].ToDecimal();
                    string numer_fakt = dr["nr_fakt_dostawcy"].ToString();
                    string grupa_pz = "";

                    // Each pair in the Parameters initializer adds a named parameter with its
                    // value.
                    new PgSqlCommand("update dokument_sp set termin_platnosci=:termin where doksp_id= :dokspId", polaczenie) 
                    {  Parameters = { { "termin", terminPlatnosci}, {"dokspId", dokspId} }
                    }.ExecuteNonQuery();

                    PzParamModel.PzKomisMotoFactoryCreationParam pkmf = new PzParamModel.PzKomisMotoFactoryCreationParam(doksp_id, kurs, kontr_id, nr_waluty, nr_magazynu,
                        numerPzD, filia_id, numer_fakt);
                    
                    dokmag_id = svd.StworzDokumentPZ(pkmf, out grupa_pz, polaczenie);

                    // Moves every position of the sale document onto the new warehouse document.
                    // Their previous '(' documents may be left empty, and the next step removes
                    // them.
                    new PgSqlCommand("update pozycja set dokmag_id=:dokmagId where doksp_id= :dokspId", polaczenie)
                    { Parameters = { { "dokmagId", dokmag_id }, { "dokspId", dokspId } }
                    }.ExecuteNonQuery();

                    SVWierzytelnosc wierzytelnosc = new SVWierzytelnosc();
                    wierzytelnosc.StworzDokumentRozliczenia(doksp_id, "D", 0, polaczenie);

                    UsunPustePzw(polaczenie, filia_id);

                    pt.Commit();
                }
                catch (Exception wyjatek)
                {
                    pt.Rollback();
                    SVLog slog = new SVLog();
                    slog.ZapiszBlad("Komis.UtworzPZ", "", wyjatek);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Deletes every '(' document of the branch that has no positions at all, not only the ones
        /// emptied by the caller.
        /// </summary>
        private void UsunPustePzw(PgSqlConnection polaczenie, int filiaId)
        {
            using (var pc = new PgSqlCommand(@"DELETE FROM dokument_mag d where d.rodzaj = '(' and not exists 
                                                (select 1 from pozycja p where p.dokmag_id = d.dokmag_id ) and d.filia_id = :filiaId", polaczenie))
            {
                pc.Parameters.Add("filiaId", filiaId);
                pc.ExecuteNonQuery();
            }
        }

		/// <summary>
		/// Pobiera informację o odpowiedzi z serwera i ewentualnych błędach o przepinaniu zielonych PzW do pewien
		/// </summary>
		public String[] SprawdzSkasowanePozycje(string adres, int filiaId, string fiks, string cyvedor, string pin,
            out Boolean sukces)
        {
            SVLog log = new SVLog();
            string blad = "";
            string[] listaDoSkas = null;
            sukces = false;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = Validator;
                WSMotoKlient wsml = new WSMotoKlient();
                wsml.Url = adres + "WSMotoKlient.asmx";
				listaDoSkas = wsml.ZwrocSkasowanePozycjeKomis(fiks, cyvedor, pin);
            }
            catch (Exception ex)
            {
                blad = "Błąd połączenia z serwerem: " + adres;
                log.ZapiszBlad("SprawdzSkasowaniePozycje", blad, ex);
                return new String[] { blad };
            }
            if (listaDoSkas == null)
            {
                blad = "Błędna odpowiedź z WS";
                log.ZapiszBlad("SprawdzSkasowaniePozycje", blad, null);
                return new String[] { blad };
            }
            if (listaDoSkas.Length == 0)
            {
                sukces = true;
                return null;
            }
            return SkasujPozycjeZKomisu(filiaId, listaDoSkas, out sukces);
        }

		/// <summary>
		/// Kasuj pozycje z komisu
		/// </summary>
		/// <param name="filiaId">Filia dla której kasujemy</param>
		/// <param name="listaDoSkas">Lista artykułów do skasowania, numer_motonnet|ilosc</param>
		/// <param name="sukces">Informacja czy sukces</param>
		public String[] SkasujPozycjeZKomisu(int filiaId, String[] listaDoSkas, out Boolean sukces)
        {
			SVSprzedaz svs = new SVSprzedaz();
			sukces = true;
            using (PgSqlConnection polaczenie = GetConnectionPostG())
            {
                List<string> komunikatyBledow = new List<string>();
                // First branch: free stock on '(' receipt positions of the branch. Second branch:
                // full quantities on 'C' warehouse positions with no sale document whose sources
                // come from '(' receipts. These second-branch rows carry their document id in
                // dokmag_brak, while first-branch rows carry 0. Both branches match the article by
                // prefiks_indeks.
                var sqlPozZrodla = @"select 
							p.poz_id,
							p.ilosc_na_stanie - p.ilosc_na_stanie_blokada as ilosc_na_stanie,
							p.art_id, 
							d.nr_magazynu, 
							coalesce(p.reg_id,0) as reg_id,
							coalesce(a.regeneracja_id,0) as regeneracja_id, 
							d.data_wystawienia,
							0 as dokmag_brak
						from 
							pozycja p join dokument_mag d on 
								d.dokmag_id = p.dokmag_id and d.rodzaj='(' and d.filia_id = :filiaid 
							join artykul a on  
								a.art_id = p.art_id
						where
							p.ilosc_na_stanie - p.ilosc_na_stanie_blokada > 0  and a.prefiks_indeks=:prefind
						union all
						select 
							p.poz_id,
							p.ilosc as ilosc_na_stanie,
							p.art_id, 
							d.nr_magazynu, 
							coalesce(p.reg_id,0) as reg_id,
							coalesce(a.regeneracja_id,0) as regeneracja_id, 
							d.data_wystawienia,
							d.dokmag_id as dokmag_brak
						from 
							pozycja p join dokument_mag d on 
								d.dokmag_id = p.dokmag_id and d.rodzaj='C' and d.filia_id = :filiaid 
							join artykul a on a.art_id = p.art_id
							join pozycja_zrodlo pzr on pzr.poz_id=p.poz_id
							join pozycja ppz on pzr.pz_id=ppz.poz_id
							join dokument_mag dpz on ppz.dokmag_id=dpz.dokmag_id and dpz.rodzaj='('
						where
							p.doksp_id is null and a.prefiks_indeks=:prefind ";
				PgSqlCommand poslKas = new PgSqlCommand(@"update pozycja set ilosc_na_stanie=ilosc_na_stanie-:ilosc where poz_id=:pozid", polaczenie);
                poslKas.Parameters.Add("ilosc", PgSqlType.Double);
                poslKas.Parameters.Add("pozid", PgSqlType.Int);
                PgSqlCommand poslKasMag = new PgSqlCommand(@"update magazyn set stan_calkowity=stan_calkowity-:ilosc where art_id=:artid and nr_magazynu=:nrmag", polaczenie);
                poslKasMag.Parameters.Add("ilosc", PgSqlType.Double);
                poslKasMag.Parameters.Add("artid", PgSqlType.Int);
                poslKasMag.Parameters.Add("nrmag", PgSqlType.Int);

                PgSqlCommand poslKasMagReg = new PgSqlCommand(@"update magazyn set stan_calkowity=stan_calkowity-:ilosc, stan_wz=stan_wz-:ilosc where art_id=:artid and nr_magazynu=:nrmag", polaczenie);
                poslKasMagReg.Parameters.Add("ilosc", PgSqlType.Double);
                poslKasMagReg.Parameters.Add("artid", PgSqlType.Int);
                poslKasMagReg.Parameters.Add("nrmag", PgSqlType.Int);

                PgSqlCommand poslKasDok = new PgSqlCommand(@"update pozycja set ilosc=ilosc-:ilosc where poz_id=:pozid", polaczenie);
                poslKasDok.Parameters.Add("ilosc", PgSqlType.Double);
                poslKasDok.Parameters.Add("pozid", PgSqlType.Int);

                // Reduces the pz position that supplies the given position. The subquery must
                // return at most one source row.
                PgSqlCommand poslKasGrup = new PgSqlCommand(@"update pozycja p set ilosc=ilosc-:ilosc where p.poz_id=
							(select pz_id from pozycja_zrodlo pzr where pzr.poz_id=:pozid)", polaczenie);
                poslKasGrup.Parameters.Add("ilosc", PgSqlType.Double);
                poslKasGrup.Parameters.Add("pozid", PgSqlType.Int);

                PgSqlCommand poslKasGrupZrod = new PgSqlCommand(@"update pozycja_zrodlo set ilosc=ilosc-:ilosc where poz_id=:pozid", polaczenie);
                poslKasGrupZrod.Parameters.Add("ilosc", PgSqlType.Double);
                poslKasGrupZrod.Parameters.Add("pozid", PgSqlType.Int);

                PgSqlCommand poslKasUs = new PgSqlCommand(@"delete from pozycja where ilosc=0 and poz_id=:pozid", polaczenie);
                poslKasUs.Parameters.Add("pozid", PgSqlType.Int);//Wyrażenie delete
                PgSqlCommand poslKasGrUs = new PgSqlCommand(@"delete from pozycja_zrodlo where ilosc=0 and poz_id=:pozid", polaczenie);    //Pozycja Zrodlo
                poslKasGrUs.Parameters.Add("pozid", PgSqlType.Int);    //Wyrażenie delete
				// Free quantity in the branch's main warehouse: total minus issued minus reserved.
				String sqlMogaSkas = @"select stan_calkowity-stan_wz-stan_rezerwacji 
						from magazyn where art_id=(select art_id from artykul where prefiks_indeks=:prefind)
						and nr_magazynu=
							(select nr_magazynu from s_magazyn sm join s_filia sf on sf.filia_id=sm.filia_id 
									where sm.glowny_dla_filii='T' and sf.filia_id=:filiaid)";
				PgSqlTransaction pt = null;
				try
				{
					foreach (String pozzlik in listaDoSkas)
					{
						String[] pozArray = pozzlik.Split('|');
						String kluczArtykulu = pozArray[0];
						decimal iloscKas = pozArray[1].ToDecimal(); //NR _artbyłu i ilość

						var pozyjaDokumenty = polaczenie.Query<PozDoSkasDB>(sqlPozZrodla, new { prefind = kluczArtykulu, filiaid = filiaId });
						// With no magazyn row the value is 0.
						decimal wm = polaczenie.QueryFirstOrDefault<decimal>(sqlMogaSkas, new { prefind = kluczArtykulu, filiaid = filiaId });

						// The shortage quantities are added to the warehouse limit, and the
						// deletable amount is capped at the sources' total. For example, with 7
						// free on receipts and 3 on shortage (sum 10), and a warehouse free
						// quantity of 8, the limit is 11 and the cap is 10. A remote quantity of 4
						// then means 6 to delete.
						var iloscBrakowDokMag = pozyjaDokumenty.Where(k => k.dokmag_brak > 0).Sum(x => x.ilosc_na_stanie);
						wm += iloscBrakowDokMag;
						decimal iloscMoznaSkasZrodel = pozyjaDokumenty.Sum(x => x.ilosc_na_stanie);
						if (iloscMoznaSkasZrodel > wm)
							iloscMoznaSkasZrodel = wm;

						decimal iloscDoSkas = iloscMoznaSkasZrodel - iloscKas;
						// When the local amount does not exceed the remote quantity, nothing is
						// deleted for this article. The message reports both figures.
						if (iloscDoSkas <= 0)
						{
							komunikatyBledow.Add(String.Format("Artykuł {0} nie został skasowany. Stan w MP: {1}, stan na PzW/PzD/Braki: {2}", kluczArtykulu, iloscKas, iloscMoznaSkasZrodel));
							sukces = false;
						}
						else
						{
							//To co wynika z braków i tak będzie brane najpierw a potem ogólna kolejność
							var pozycjeBezBraku = pozyjaDokumenty.Where(x => x.dokmag_brak == 0).OrderBy(x => x.data_wystawienia);
							// The shortage document positions (dokmag_brak > 0) are consumed first, oldest first.
							var pozycjeZBraku = pozyjaDokumenty.Where(x => x.dokmag_brak > 0).OrderBy(x => x.data_wystawienia);
							pt = polaczenie.BeginTransaction();
							foreach (var pozycja in pozycjeZBraku)
							{
								// Either the position covers all that is left to delete, or it
								// gives up its whole quantity and the rest carries on to the next
								// position.
								if (pozycja.ilosc_na_stanie >= iloscDoSkas)
								{
									poslKasDok.Parameters["ilosc"].Value = iloscDoSkas;
									poslKasDok.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasDok.ExecuteNonQuery();
									poslKasGrupZrod.Parameters["ilosc"].Value = iloscDoSkas;
									poslKasGrupZrod.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasGrupZrod.ExecuteNonQuery();
									poslKasGrup.Parameters["ilosc"].Value = iloscDoSkas;
									poslKasGrup.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasGrup.ExecuteNonQuery();
									// Shortage deletions also lower stan_wz along with the total,
									// unlike the receipt positions below.
									poslKasMagReg.Parameters["ilosc"].Value = iloscDoSkas;
									poslKasMagReg.Parameters["artid"].Value = pozycja.art_id;
									poslKasMagReg.Parameters["nrmag"].Value = pozycja.nr_magazynu;
									poslKasMagReg.ExecuteNonQuery();
									// The regeneration position gets the same quantity, and the
									// magazyn update is repeated for the regeneration article in
									// the same warehouse.
									if (pozycja.reg_id > 0)
									{
										poslKasDok.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasDok.ExecuteNonQuery();
										poslKasGrupZrod.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasGrupZrod.ExecuteNonQuery();
										poslKasGrup.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasGrup.ExecuteNonQuery();
										poslKasMagReg.Parameters["artid"].Value = pozycja.regeneracja_id;
										poslKasMagReg.ExecuteNonQuery();
									}
									iloscDoSkas = 0;
								}
								else
								{
									poslKasDok.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
									poslKasDok.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasDok.ExecuteNonQuery();
									poslKasGrupZrod.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
									poslKasGrupZrod.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasGrupZrod.ExecuteNonQuery();
									poslKasGrup.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
									poslKasGrup.Parameters["pozid"].Value = pozycja.poz_id;
									poslKasGrup.ExecuteNonQuery();
									poslKasMagReg.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
									poslKasMagReg.Parameters["artid"].Value = pozycja.art_id;
									poslKasMagReg.Parameters["nrmag"].Value = pozycja.nr_magazynu;
									poslKasMagReg.ExecuteNonQuery();
									if (pozycja.reg_id > 0)
									{
										poslKasDok.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasDok.ExecuteNonQuery();
										poslKasGrupZrod.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasGrupZrod.ExecuteNonQuery();
										poslKasGrup.Parameters["pozid"].Value = pozycja.reg_id;
										poslKasGrup.ExecuteNonQuery();
										poslKasMagReg.Parameters["artid"].Value = pozycja.regeneracja_id;
										poslKasMagReg.ExecuteNonQuery();
									}
									iloscDoSkas -= pozycja.ilosc_na_stanie;
								}
								// Zero-quantity source rows are deleted before the positions they
								// point to, first for the position and then for its regeneration
								// position. A reg_id of 0 comes from the coalesce.
								poslKasGrUs.Parameters["pozid"].Value = pozycja.poz_id;
								poslKasGrUs.ExecuteNonQuery();
								poslKasUs.Parameters["pozid"].Value = pozycja.poz_id;
								poslKasUs.ExecuteNonQuery();
								poslKasGrUs.Parameters["pozid"].Value = pozycja.reg_id;
								poslKasGrUs.ExecuteNonQuery();
								poslKasUs.Parameters["pozid"].Value = pozycja.reg_id;
								poslKasUs.ExecuteNonQuery();
								// The shortage document is summarized after each of its positions
								// is processed.
								svs.PodsumujDokument(pozycja.dokmag_brak, true, (int)CLOgolne.SposobPodsumowania, 0, polaczenie);
								if (iloscDoSkas <= 0)
									break;
							}
							// Receipt positions are touched only when the shortages did not cover
							// the excess. Here only stock on hand and the magazyn total change,
							// and positions are not deleted.
							if (iloscDoSkas > 0)
							{
								foreach (var pozycja in pozycjeBezBraku)
								{
									if (pozycja.ilosc_na_stanie >= iloscDoSkas)
									{
										poslKas.Parameters["ilosc"].Value = iloscDoSkas;
										poslKas.Parameters["pozid"].Value = pozycja.poz_id;
										poslKas.ExecuteNonQuery();
										poslKasMag.Parameters["ilosc"].Value = iloscDoSkas;
										poslKasMag.Parameters["artid"].Value = pozycja.art_id;
										poslKasMag.Parameters["nrmag"].Value = pozycja.nr_magazynu;
										poslKasMag.ExecuteNonQuery();
										if (pozycja.reg_id > 0)
										{
											poslKas.Parameters["pozid"].Value = pozycja.reg_id;
											poslKas.ExecuteNonQuery();
											poslKasMag.Parameters["artid"].Value = pozycja.regeneracja_id;
											poslKasMag.ExecuteNonQuery();
										}
										iloscDoSkas = 0;
									}
									else
									{
										poslKas.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
										poslKas.Parameters["pozid"].Value = pozycja.poz_id;
										poslKas.ExecuteNonQuery();
										poslKasMag.Parameters["ilosc"].Value = pozycja.ilosc_na_stanie;
										poslKasMag.Parameters["artid"].Value = pozycja.art_id;
										poslKasMag.Parameters["nrmag"].Value = pozycja.nr_magazynu;
										poslKasMag.ExecuteNonQuery();
										if (pozycja.reg_id > 0)
										{
											poslKas.Parameters["pozid"].Value = pozycja.reg_id;
											poslKas.ExecuteNonQuery();
											poslKasMag.Parameters["artid"].Value = pozycja.regeneracja_id;
											poslKasMag.ExecuteNonQuery();
										}
										iloscDoSkas -= pozycja.ilosc_na_stanie;
									}
									if (iloscDoSkas <= 0)
										break;
								}
							}
							// Each article commits on its own, so a later failure does not undo
							// articles already committed.
							pt.Commit();
							pt.Dispose();
							pt = null;
						}
					}
				}
				catch (Exception ex)
				{
					// The loop over entries is inside this try block, so an exception abandons the
					// remaining entries.
					sukces = false;
					if (pt != null)
					{
						pt.Rollback();
					}
					SVLog slog = new SVLog();
					slog.ZapiszBlad("SprawdzSkasowanePozycje", "", ex);
					komunikatyBledow.Add("Podczas kasowania ilości z komisu wystąpił wyjątek " + ex.Message);
				}
				return komunikatyBledow.ToArray();
            }
        }

		#region helpery
		/// <summary>
		/// Row shape for the pending-source queries. Field names match the selected columns so
		/// Dapper can map them. reg_id is the sale position's regeneration id.
		/// </summary>
		private class ZrodloDB
		{
			public int pozzr_id;
			public int art_id;
			public int pz_id;
			public int poz_id;
			public int reg_id;
			public decimal ilosc;
			public DateTime data_pz;
		}
		/// <summary>
		/// Candidate KOMIS receipt position. ilosc_na_stanie holds free stock, meaning stock on
		/// hand minus the blocked quantity.
		/// </summary>
		private class PozPzDB
		{
			public int art_id;
			public int poz_id;
			public int reg_id;
			public decimal ilosc_na_stanie;
			public DateTime data_wystawienia;
		}
		/// <summary>
		/// Warehouse and sale document ids of a moved sale position, used to pick which documents
		/// get their margins recalculated.
		/// </summary>
		private class DmDspDB
		{
			public int dokmag_id;
			public int doksp_id;
		}
		/// <summary>
		/// The parallel source linking the regeneration positions of a pz and of a sale.
		/// </summary>
		private class PozRegDB
		{
			public int pozzr_id;
			public int pz_id;
		}
		/// <summary>
		/// A source id and the warehouse of the receipt document it came from.
		/// </summary>
		private class PozZrMagDB
        {
			public int pozzr_id;
			public int nr_magazynu;
		}
		/// <summary>
		/// A position that can be reduced for an article. dokmag_brak is 0 for '(' receipt rows and
		/// the shortage document id for 'C' rows. reg_id and regeneracja_id are 0 when absent.
		/// </summary>
		private class PozDoSkasDB
        {
			public int poz_id;
			public decimal ilosc_na_stanie;
			public int art_id;
			public int nr_magazynu;
			public int reg_id;
			public int regeneracja_id;
			public DateTime data_wystawienia;
			public int dokmag_brak;
		}
        #endregion
    }
}
