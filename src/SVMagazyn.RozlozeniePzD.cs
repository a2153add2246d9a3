/*
 * Reads and records the collective scanning of delivery documents against PostgreSQL. One query
 * lists open delivery lines still awaiting scan for a warehouse number, and two others find a
 * delivery header from a barcode or an article id. A scan is spread over the matching lines in one
 * transaction: each line gets a scan record and a higher received quantity, linked shortage lines
 * are reduced or deleted through AktualizujDokumentBrakow, and the full scanned quantity is added
 * to a storage location by ZapiszDostaweArtykuluDoLokalizacji. Another method clears the shortage
 * warehouse document tied to a delivery. Helpers that take a connection run their commands on the
 * caller's connection, so their writes belong to the caller's transaction.
 */
namespace SelroTro.MotoDB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;
	using Dapper;
	using MotoCls;
	using MotoCls.Terminal;
	using Devart.Data.PostgreSql;
	using SelroTro.Ogolne;

    public partial class SVMagazyn : SVDBManager
	{
		/// <summary>
		/// Zwraca pozycje PZD dla trybu rozkladania zbiorczo szczegolowo.
		/// Funkcja zwraca wszystkie pozycje mozliwe do zeskanowania z calego dokumentu.
		/// </summary>
		/// <param name="nrMagazynu"></param>
		/// <returns></returns>
		public ClDokumentPzDPozycja[] ZwrocPozycjePzDdoRozlozeniaTrybZbiorczySzczegolowo(int nrMagazynu)
		{
			// The transaction spans only this read and is committed after the reader finishes; on
			// an exception the error is logged and null is returned instead of an array.
			using (PgSqlConnection polaczenie = GetConnectionPostG()) {
				var pozycje = new List<ClDokumentPzDPozycja>();
				PgSqlTransaction transakcja = polaczenie.BeginTransaction();
				try {
					// Selects lines of rodzaj D deliveries in status P or C with no warehouse
					// document yet, quantity still to receive and line status O, for articles of
					// kind T or R that have a stock record in the given warehouse number; the
					// delivery must be registered for collective scanning, not yet marked scanned
					// and absent from dostawa_sprawdzona. Grouping includes poz_id, so each record
					// carries a single line id rather than a total per article.
					using (
						var zapytanie = new PgSqlCommand(@"select 
					p.art_id, a.prefiks, a.indeks, sum(p.ilosc) ilosc, sum(p.ilosc_w_dostawie) ilosc_w_dostawie , sum(p.ilosc - p.ilosc_w_dostawie) ilosc_do_zebrania, m.mag_id, p.poz_id, ds.doksp_id
				from 
					dokument_sp ds join pozycja p on
						p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj = 'D' and ds.status in ('P','C') and p.ilosc - p.ilosc_w_dostawie > 0  and p.status = 'O' 
						join artykul a on a.art_id = p.art_id
						join magazyn m on m.art_id = a.art_id and m.nr_magazynu = :nrMagazynu
                        join zbiorcze_skanowanie_dostaw zd on zd.dostid = ds.doksp_id and czyzeskanowana = 'N' 
				where 
					a.rodzaj in ('T','R') and ds.doksp_id not in  (select doksp_id from dostawa_sprawdzona)
                    
				group by 
					p.art_id, a.prefiks, a.indeks, m.mag_id,p.poz_id, ds.doksp_id ", polaczenie)) {

						zapytanie.Parameters.Add("nrMagazynu", nrMagazynu);
						using (var czyt = zapytanie.ExecuteReader()) {
							while (czyt.Read()) {
								// Column order follows the select list: 3 is the line quantity, 4
								// the part already received and 5 their difference.
								var artId = czyt.GetInt(0);
								var prefiks = czyt.GetString(1);
								var indeks = czyt.GetString(2);
								var ilPzd = czyt.GetDecimal(3);
								var ilZeskanowana = czyt.GetDecimal(4);
								var ilDoZeskanowania = czyt.GetDecimal(5);
								var magId = czyt.GetInt(6);
								var pozId = czyt.GetInt(7);
								var dokId = czyt.GetInt(8);

								// IloscDostawy holds the line quantity, IloscZeskanowana the
								// received part and IloscDoZebrania what remains, e.g. 10, 4 and
								// 6.
								pozycje.Add(new ClDokumentPzDPozycja {
									ArtId = artId,
									MagId = magId,
									Prefiks = prefiks,
									Indeks = indeks,
									IloscDoZebrania = ilDoZeskanowania,
									IloscDostawy = ilPzd,
									IloscZeskanowana = ilZeskanowana,
									Id = pozId,
									DokspId = dokId
								});
							}
						}
					}

					transakcja.Commit();
					return pozycje.ToArray();
				} catch (Exception ex) {
					var log = new SVLog();
					log.ZapiszBlad("ZwrocPozycjePzDdoRozlozeniaTrybZbiorczySzczegolowo", "", ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Funkcja zapisuje zeskanowane produkty.
		/// </summary>
		/// <param name="dokspId">Id dokumentu dostawy</param>
		/// <param name="artId">Id artykulu</param>
		/// <param name="iloscZeskanowana">ilosc zeskanowana</param>
		/// <returns></returns>
		public bool ZapiszSkanPozycjiDostawy(int dokspId, int artId, decimal iloscZeskanowana,
			int uzytId, int lokalizacjaId, int magId, int nrMagazynu)
		{
			var sbDostawa = new SVDostawa();
			var pozIdDosow = 0;
			using (PgSqlConnection polaczenie = GetConnectionPostG()) {
				PgSqlTransaction transakcja = polaczenie.BeginTransaction();
				// ilDoZeskanowania is the part of the scan not yet assigned to a line;
				// iloscZeskanowana stays the full amount for the location update at the end.
				var ilDoZeskanowania = iloscZeskanowana;
				try {
					// The first branch returns ordinary delivery lines of this document and
					// article with null shortage columns; the second returns lines of a rodzaj Q
					// document that feed a shortage line (pbrak with docelowo Z), supplying that
					// line's id and its warehouse document id for AktualizujDokumentBrakow.
					using (
						var zapytanie = new PgSqlCommand(@"
                WITH cte AS 
                (
	                (select 
		                p.poz_id, p.ilosc, p.ilosc_w_dostawie, null as pozBr_id, null as dokBrId, ds.filia_id 
	                from 
		                dokument_sp	ds join pozycja p on
		                p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj in ('D','*')  and ds.status in ('P','C') 
		                and ds.doksp_id = :dokspId and p.art_id = :artId order by p.poz_id)
		                UNION
	                (
					select 
		                p.poz_id, p.ilosc, p.ilosc_w_dostawie, pzr.poz_id pozBr_id, pbrak.dokmag_id dokBrId, ds.filia_id
	                from 
		                dokument_sp	ds join pozycja p on
			                p.doksp_id = ds.doksp_id 
                		join mbiz.pozycja_zrodlo pzr on pzr.pz_id = p.poz_id 
                		join mbiz.pozycja pbrak on pbrak.poz_id = pzr.poz_id and pbrak.docelowo = 'Z'
	
		                and ds.rodzaj ='Q'  and ds.status in ('P','C','W') 
	                and ds.doksp_id = :dokspId and p.art_id = :artId order by p.poz_id)
                )
                SELECT * FROM cte FOR UPDATE;", polaczenie)) {

						zapytanie.Parameters.Add("dokspId", dokspId);
						zapytanie.Parameters.Add("artId", artId);

						// Read once, so every scan record written by this call carries the same
						// time.
						DateTime aktualnaData = ZwrocAktualnaDate(polaczenie);

						using (
							var zapytanieZapisPozycji =
								new PgSqlCommand(
									@"INSERT INTO dostawa_poz_skanowanie(poz_id, ilosc, data, uzyt_mag_id, znacznik_skan,lokalizacja_id)
				 values(:pozId, :ilosc, :data, :uzytId, 'K', :lokalizacjaId)",
									polaczenie)) {

							// pozId and ilosc are declared typed but left empty because they are
							// set per row in the loop; user, time and location stay fixed for the
							// whole scan.
							zapytanieZapisPozycji.Parameters.Add("pozId", PgSqlType.Int);
							zapytanieZapisPozycji.Parameters.Add("ilosc", PgSqlType.Numeric);
							zapytanieZapisPozycji.Parameters.Add("uzytId", uzytId);
							zapytanieZapisPozycji.Parameters.Add("data", aktualnaData);
							zapytanieZapisPozycji.Parameters.Add("lokalizacjaId", lokalizacjaId);

							using (var aktualizujPozycje = new PgSqlCommand("update pozycja set ilosc_w_dostawie = ilosc_w_dostawie + :ilosc where poz_id = :pozId", polaczenie)) {
								aktualizujPozycje.Parameters.Add("pozId", PgSqlType.Int);
								aktualizujPozycje.Parameters.Add("ilosc", PgSqlType.Numeric);

								// Raises the received quantity of the line named by the scanned
								// line's reg_id; when reg_id is null the subquery yields null and
								// no row is updated.
								using (var aktualizujPozycjeBrakow = new PgSqlCommand("update pozycja set ilosc_w_dostawie = ilosc_w_dostawie + :ilosc where poz_id = (SELECT REG_ID FROM POZYCJA WHERE POZ_ID = :pozId)", polaczenie)) {
									aktualizujPozycjeBrakow.Parameters.Add("pozId", PgSqlType.Int);
									aktualizujPozycjeBrakow.Parameters.Add("ilosc", PgSqlType.Numeric);

									pozIdDosow = 0;
									var ilosc = 0.0M;
									using (var czyt = zapytanie.ExecuteReader()) {
										// Rows are used in the order the reader returns them until
										// the scan is used up, each taking at most its outstanding
										// quantity. Example: a scan of 5 over rows with 3 and 4
										// outstanding assigns 3 to the first and 2 to the second,
										// and the loop then ends.
										while (czyt.Read() && ilDoZeskanowania != 0) {
											pozIdDosow = czyt.GetInt(0);
											var ilZam = czyt.GetDecimal(1);
											var ilDostarczone = czyt.GetDecimal(2);
											var ilDoRozlozenia = ilZam - ilDostarczone;

											// A row that is already fully or over delivered takes
											// nothing, so no scan record or update is written for it.
											if (ilDoRozlozenia <= 0)
												continue;
											if (ilDoZeskanowania >= ilDoRozlozenia) {
												ilosc = ilDoRozlozenia;
												ilDoZeskanowania -= ilDoRozlozenia;
											} else {
												ilosc = ilDoZeskanowania;
												ilDoZeskanowania = 0;
											}

											// Each assigned amount is written twice: as a scan
											// record marked K and as an increase of
											// ilosc_w_dostawie on the same line.
											zapytanieZapisPozycji.Parameters["pozId"].Value = pozIdDosow;
											zapytanieZapisPozycji.Parameters["ilosc"].Value = ilosc;
											zapytanieZapisPozycji.ExecuteNonQuery();

											aktualizujPozycje.Parameters["pozId"].Value = pozIdDosow;
											aktualizujPozycje.Parameters["ilosc"].Value = ilosc;
											aktualizujPozycje.ExecuteNonQuery();

											// Only rows from the rodzaj Q branch carry a shortage
											// line id; for them the shortage document is reduced
											// by the same amount before the reg_id line is
											// updated.
											if (!czyt.IsDBNull("pozBr_id"))
											{
												AktualizujDokumentBrakow(czyt.GetInt32("pozBr_id"), czyt.GetInt32("dokBrId"), ilosc, uzytId, czyt.GetInt32("filia_id"), polaczenie);
											}


											aktualizujPozycjeBrakow.Parameters["pozId"].Value = pozIdDosow;
											aktualizujPozycjeBrakow.Parameters["ilosc"].Value = ilosc;
											aktualizujPozycjeBrakow.ExecuteNonQuery();

										}
									}

									// What is left after every row is full goes onto the last row
									// read, which then ends up received above its quantity; e.g. a
									// scan of 9 over rows with 3 and 4 outstanding adds the last 2
									// to the second row. This leftover skips the shortage and
									// reg_id updates.
									if (ilDoZeskanowania > 0)
									{
										zapytanieZapisPozycji.Parameters["pozId"].Value = pozIdDosow;
										zapytanieZapisPozycji.Parameters["ilosc"].Value = ilDoZeskanowania;
										zapytanieZapisPozycji.ExecuteNonQuery();

										aktualizujPozycje.Parameters["pozId"].Value = pozIdDosow;
										aktualizujPozycje.Parameters["ilosc"].Value = ilDoZeskanowania;
										aktualizujPozycje.ExecuteNonQuery();
									}
								}
							}
						}


						// The location receives the full scanned quantity, not only the part
						// matched to lines; a false result undoes every write of this call.
						if (!ZapiszDostaweArtykuluDoLokalizacji(polaczenie, lokalizacjaId, magId, iloscZeskanowana, artId, uzytId)) {
							transakcja.Rollback();
							return false;
						}
					}

					transakcja.Commit();
					return true;
				} catch (Exception ex) {
					// Any failure, including one inside AktualizujDokumentBrakow, rolls back all
					// scan records and quantity changes, and the call reports false.
					transakcja.Rollback();
					var log = new SVLog();
					log.ZapiszBlad("ZapiszSkanPozycjiDostawy", string.Format("dokspId = {0} artId = {1}, ilosc = {2}", dokspId, artId, iloscZeskanowana), ex);
					return false;
				}
			}
		}

		/// <summary>
		/// Removes a shortage line's link to its source line together with its stock effect, then
		/// either reduces the line to what is still missing or deletes it when the delivered amount
		/// covers it. Afterwards it recalculates prices, re-sums the shortage document, passes the
		/// covered quantity to AnalizujDokumentyOczekujace, writes history and repeats for the line
		/// named by reg_id, all on the caller's connection.
		/// </summary>
		private void AktualizujDokumentBrakow(int pozBrakiId, int dokBrId, decimal iloscDoRozlozenia, int uzytId, int filiaId, PgSqlConnection conn) {
			var sbPozycje = new SVPozycje();
			var sbArtykul = new SVArtykul();
			var sbSprzedaz = new SVSprzedaz();
			var sbDostawa = new SVDostawa();

			// POBIERZ DANE Z POZYCJI BRAKI
			var pozDestCommand = new PgSqlCommand(@"select poz.art_id,poz.poz_id,pz.data_pz,pz.ilosc,poz.cena,poz.wartosc_vat,poz.nr_magazynu_poz, poz.nr_stawki_vat, pozBR.reg_id 
									from pozycja_zrodlo pz ,pozycja poz, mbiz.pozycja pozBr 
										where poz.poz_id = pz.pz_id
											  and pz.poz_id = pozBr.poz_id
											  and pz.poz_id = :pid", conn);
			pozDestCommand.Parameters.AddWithValue("pid", pozBrakiId);
			// Only the first row is read; pz.ilosc is the quantity held on the link between the
			// shortage line and its source line.
			var czytDest = pozDestCommand.ExecuteReader();
			czytDest.Read();
			var artId = int.Parse(czytDest.GetValue(czytDest.GetOrdinal("art_id")).ToString());
			var pozId = int.Parse(czytDest.GetValue(czytDest.GetOrdinal("poz_id")).ToString());
			var iloscPozBrakow = decimal.Parse(czytDest.GetValue(czytDest.GetOrdinal("ilosc")).ToString());
			var dataPz = DateTime.Parse(czytDest.GetValue(czytDest.GetOrdinal("data_pz")).ToString());
			var magId = int.Parse(czytDest.GetValue(czytDest.GetOrdinal("nr_magazynu_poz")).ToString());
			var cena = decimal.Parse(czytDest.GetValue(czytDest.GetOrdinal("cena")).ToString());
			var nrStawki = int.Parse(czytDest.GetValue(czytDest.GetOrdinal("nr_stawki_vat")).ToString());
			// reg_id of the shortage line, 0 when null; a non-zero value triggers the repeat at
			// the end.
			var pozBrId = czytDest.IsDBNull("reg_id") ? 0 : czytDest.GetInt32("reg_id");

			czytDest.Close();

			// The link and its stock effect are removed in full first and re-added below only for
			// the remainder, so stock changes by the covered amount: a link of 10 and a delivery
			// of 3 give -10 then +7.
			sbPozycje.UsunZrodloSprzedazy(pozBrakiId, pozId, iloscPozBrakow, conn);
			// Records the values being reversed in the log; the exception object is created here
			// and never thrown.
			new SVLog().ZapiszBlad("Uzs - AktualizujDokumentBrakow", $"poz_id = {pozBrakiId}, pozzr_id = {pozId}, art_id = {artId}, ilosc = {iloscPozBrakow}, nr_mag = {magId}, data = {DateTime.Now}", new Exception());
			sbDostawa.AktualizujStanMagWZ_Braki(artId, magId, -iloscPozBrakow, conn);

			
			// Without a matching rate the percent stays 0, which makes the recomputed VAT value 0.
			var komendaStawkaVat = new PgSqlCommand("select * from s_stawka_vat where nr_stawki_vat = :nrStawki", conn);
			komendaStawkaVat.Parameters.AddWithValue("nrStawki", nrStawki);
			var czytStawkaVat = komendaStawkaVat.ExecuteReader();
			var parProcVat = 0M;

			if (czytStawkaVat.HasRows) {
				czytStawkaVat.Read();
				parProcVat = decimal.Parse(
					czytStawkaVat.GetValue(czytStawkaVat.GetOrdinal("procent_vat")).ToString());
				string parOznaczenieVat =
					czytStawkaVat.GetValue(czytStawkaVat.GetOrdinal("oznaczenie")).ToString();
			}
			czytStawkaVat.Close();

			// Positive when this delivery covers the shortage line only in part.
			var roznicaIlosci = iloscPozBrakow - iloscDoRozlozenia;

			if (roznicaIlosci > 0) {
				var zapytanie = new PgSqlCommand(@"update pozycja set
												ilosc = :ilosc,
											wartosc_vat = :wartvat
										where poz_id = :pid", conn);

				zapytanie.Parameters.AddWithValue("pid", pozBrakiId);
				zapytanie.Parameters.AddWithValue("ilosc", roznicaIlosci);
				// VAT for the reduced quantity, rounded to 2 places with halves away from zero;
				// e.g. price 2.00, 7 units and 23 percent give 3.22.
				zapytanie.Parameters.AddWithValue("wartvat", Math.Round(cena * roznicaIlosci * parProcVat / 100, 2, MidpointRounding.AwayFromZero));

				zapytanie.ExecuteNonQuery();
				sbPozycje.ZapiszZrodloSprzedazy(pozBrakiId, pozId, dataPz, roznicaIlosci, conn);
				sbDostawa.AktualizujStanMagWZ_Braki(artId, magId, roznicaIlosci, conn);

			} else {
				// The delivered amount meets or exceeds the shortage, so the line is removed and
				// no remainder link or stock is re-added.
				sbPozycje.UsunPozycje(pozBrakiId, conn);
				new SVLog().ZapiszBlad("Upz - AktualizujDokumentBrakow", $"poz_id = {pozBrakiId}, art_id = {artId}, pozzr_id = {pozId}, ilosc = {roznicaIlosci}, nr_mag = {magId}, dokBrId = {dokBrId}, data = {DateTime.Now}", new Exception());
			}

			// Prices for the article in this warehouse are recalculated after its stock changed,
			// then the shortage document is re-summed.
			sbArtykul.AktualizujCenyFifo_Sr(artId, magId, conn);
			sbSprzedaz.PodsumujDokument(dokBrId, true, 1, uzytId, conn);

			var artykuly = new List<string>();
			// The entry is artId|covered quantity, where covered is the old quantity minus the
			// non-negative remainder: a link of 10 with delivery 3 gives 3, with delivery 12 gives
			// 10, never more than the shortage.
			artykuly.Add(artId.ToString() + "|" + (iloscPozBrakow - Math.Max(roznicaIlosci, 0)).ToString());

			var sbd = new SVDostawa();
			sbd.AnalizujDokumentyOczekujace(artykuly, uzytId, magId, 1, filiaId ,conn);




			var zmiany = new List<string>();

			// History stores the change as new|old; after a delete the new value is the
			// non-positive difference, e.g. ilosc=-2|10.
			if (iloscPozBrakow != roznicaIlosci) {
				zmiany.Add("ilosc=" + roznicaIlosci.ToString() + "|" + iloscPozBrakow.ToString());
			}


			var db = new SVHistoria();
			db.ZapiszWHistorii(uzytId, "POZYCJA", pozBrakiId, zmiany, conn);
			// Follows the reg_id chain with the same delivered amount and shortage document id
			// until a line has no reg_id.
			if (pozBrId != 0)
				AktualizujDokumentBrakow(pozBrId, dokBrId, iloscDoRozlozenia, uzytId, filiaId, conn);

		}


		/// <summary>
		/// Funkcja usuwa pozycje z dokumentow PZD.
		/// </summary>
		/// <returns></returns>
		public bool UsunBrakiDlaPozycjiPrzyjmowanychPodczasSprawdzania(int dokspId, int uzytId, out LokalizacjaZwroty[] lokalizacjaZwroty)
		{
			// When the whole shortage document is cancelled, gets the return locations of all its lines; else null.
			lokalizacjaZwroty = null;

			using (PgSqlConnection polaczenie = GetConnectionPostG()) {
				using (PgSqlTransaction transakcja = polaczenie.BeginTransaction()) {
					try {
						// Finds the warehouse document whose linked number equals the delivery's
						// linked number, a dash and the delivery number, and that has lines; only
						// the first row is used.
						const string sqlPobierzDokument = @"
                            SELECT dm.dokmag_id, ds.filia_id
	                        FROM DOKUMENT_MAG dm,
		                        DOKUMENT_SP ds,
		                        POZYCJA poz
	                        WHERE 
		                        ds.DOKSP_ID = :dokspId
		                        AND dm.NR_DOK_POWIAZANEGO = CONCAT(ds.NR_DOK_POWIAZANEGO,'-',ds.NUMER)
		                        AND dm.DOKMAG_ID = poz.DOKMAG_ID";
						// Kept when no document matches, so the checks below then run with id 0
						// and branch 1.
						int docId = 0;
						int filiaId = 1;
						using (var komenda = new PgSqlCommand(sqlPobierzDokument, polaczenie)) {
							komenda.Parameters.Add(":dokspId", dokspId);
							using (var czyt = komenda.ExecuteReader()) {
								if (czyt.Read()) {
									docId = (int)czyt[0];
									filiaId = (int)czyt[1];
								}
							}

							// Sums only non-negative quantities; null or a total of zero or less
							// means nothing remains, so the whole shortage document is cancelled
							// line by line.
							using (var komendaSprawdzCalyDokument = new PgSqlCommand(@"SELECT sum(ilosc) FROM pozycja WHERE DOKMAG_ID = :dokmagId AND ilosc >= 0", polaczenie)) {
								komendaSprawdzCalyDokument.Parameters.Add("dokmagId", docId);

								var wynik = komendaSprawdzCalyDokument.ExecuteScalar();

								if (wynik == DBNull.Value ||
								((decimal)wynik <= 0M)) {
									var pozcieDokumantu = new Dictionary<int, int>();
									// Keyed by pozzr_id, so a repeated source id keeps the last
									// poz_id; each value is passed to SkasujPozycjeBraki_WZD.
									foreach (DataRow row in new SVPozycje().ZaladujZrodlaPozycjiDokumentu(docId).Rows) {
										pozcieDokumantu[row["pozzr_id"].ToInt()] = row["poz_id"].ToInt(); 
									}
									var wyniki = new List<LokalizacjaZwroty>();
									var sbd = new SVDostawa();

									foreach (var poz in pozcieDokumantu)
									{
										// The out argument is reused for each line and its results
										// gathered into wyniki, which replaces it after the loop;
										// the array may be empty.
										sbd.SkasujPozycjeBraki_WZD(docId, dokspId, poz.Value, 1, uzytId, filiaId, true, "", out lokalizacjaZwroty);
										if (lokalizacjaZwroty != null)
										{
											wyniki.AddRange(lokalizacjaZwroty);
										}
										
									}
									lokalizacjaZwroty = wyniki.ToArray();
								} else {
									// Otherwise only lines with zero or negative quantity are
									// removed, their pozycja_zrodlo rows first and then the line
									// itself.
									using (var komendaArtykulyZBledemiloscia = new PgSqlCommand(@"SELECT poz_id FROM pozycja WHERE dokmag_id = :dokmagId AND ilosc <= 0;", polaczenie)) {
										komendaArtykulyZBledemiloscia.Parameters.Add("dokmagId", docId);

										var czytArtZlaIlosc = komendaArtykulyZBledemiloscia.ExecuteReader();

										while (czytArtZlaIlosc.Read()) {
											using (var komendaUsunZrodlo = new PgSqlCommand("DELETE FROM POZYCJA_ZRODLO WHERE PoZ_ID = :pozId;", polaczenie)) {
												komendaUsunZrodlo.Parameters.Add("pozId", czytArtZlaIlosc["poz_id"].ToInt());
												komendaUsunZrodlo.ExecuteNonQuery();
											}

											using (var komendaUsun = new PgSqlCommand("DELETE FROM POZYCJA WHERE POZ_ID = :pozId;", polaczenie)) {
												komendaUsun.Parameters.Add("pozId", czytArtZlaIlosc["poz_id"].ToInt());
												komendaUsun.ExecuteNonQuery();
											}
										}
									}
								}
							}
						}
						transakcja.Commit();
						return true;
					} catch (Exception) {
						transakcja.Rollback();
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Funkcja zwraca nagłówek dokumentu sprzedaży na podstawie skanu kodu kreskowego produktu
		/// </summary>
		/// <param name="kodKreskowy"></param>
		public ClDokumentyPzdNaglowek ZwrocNaglowekPzdDokumentuSprzedazy(string kodKreskowy, int filiaId)
		{
			string parametryPowiazania = string.Empty;
			var kodKreskowy1 = kodKreskowy;

			string rodzajPowiazania = null;
			// MP is tested before PBR, so a code containing both counts as MP; the marker is
			// removed everywhere in the code and required as the barcode's typ, e.g. MP123 is
			// looked up as 123 with typ MP.
			if (kodKreskowy.Contains("MP"))
			{
				rodzajPowiazania = "MP";
			}
			else if (kodKreskowy.Contains("PBR"))
			{
				rodzajPowiazania = "PBR";
			}

			if (!string.IsNullOrEmpty(rodzajPowiazania))
			{
				kodKreskowy1 = kodKreskowy.Replace(rodzajPowiazania, "");
				parametryPowiazania = "and art_kod.typ = :prefiksKodu";
			}

			// Finds a rodzaj D or * delivery in status P or C, registered for collective scanning,
			// with an unlinked line of an article carrying this barcode and quantity still to
			// receive; limit 1 without an order picks any one such document.
			string sqlDokument = @"select ds.doksp_id, ds.numer, k.skrot, ds.znacznik, k.kontr_id, ds.nr_fakt_dostawcy, ds.data_wystawienia 
				from dokument_sp ds join pozycja p on
				p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj in ('D','*')  and ds.status in ('P','C') 
				join artykul_kodkreskowy art_kod on art_kod.art_id = p.art_id and p.ilosc - p.ilosc_w_dostawie > 0 and art_kod.kod_kreskowy = :kodKreskowy  
				" + parametryPowiazania + @" 
				join zbiorcze_skanowanie_dostaw zsd on zsd.dostid = ds.doksp_id 
                join kontrahent k on k.kontr_id = ds.kontr_id
                limit 1";
			using (PgSqlConnection polaczenie = GetConnectionPostG()) {
				try {
					using (var komendaUzyt = new PgSqlCommand(sqlDokument, polaczenie)) {
						komendaUzyt.Parameters.Add("kodKreskowy", kodKreskowy1);

						if (!string.IsNullOrEmpty(rodzajPowiazania))
						{
							komendaUzyt.Parameters.Add("prefiksKodu", rodzajPowiazania);
						}

						using (var czyt = komendaUzyt.ExecuteReader()) {
							// A barcode with no open scannable line reaches the catch below, which
							// logs it and returns null.
							if (!czyt.Read()) {
								throw new Exception("Kod kreskowy nie jest przypisany do żadnego artykułu ze zdefiniowanych dokumentów do skanowania.");
							}
							var dokspId = czyt.GetInt(0);
							string dokspNumer = czyt.GetString(1);
							string kontrSkareot = czyt.GetString(2);
							var znacznik = czyt.GetInt(3);
							var kontrId = czyt.GetInt(4);
							// True when bit 256 of znacznik is set, e.g. znacznik 260 gives true
							// and 4 gives false.
							var komis = (znacznik & 256) == 256;
							var nrFakturyDostawcy = czyt.GetString(5);
							DateTime dataWystawienia = czyt.GetDateTime(6);

							// FiliaId is the caller's value, not read from the document.
							return new ClDokumentyPzdNaglowek {
								DokspId = dokspId,
								Numer = dokspNumer,
								Skrot = kontrSkareot,
								Komis = komis,
								KontrId = kontrId,
								FiliaId = filiaId,
								NrFakturyDostawcy = nrFakturyDostawcy,
								DataWystawienia = dataWystawienia
							};
						}
					}
				} catch (Exception ex) {
					var sbLog = new SVLog();
					sbLog.ZapiszBlad("ZwrocIdDokumentuSprzedazy", "kodKreskowy = " + kodKreskowy, ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Funkcja zwraca nagłówek dokumentu sprzedaży na podstawie identyfikatora produktu
		/// </summary>
		public ClDokumentyPzdNaglowek ZwrocNaglowekPzdDokumentuSprzedazyPoArtId(int artId, int filiaId)
		{
			// Same header as the barcode lookup, but matched by article id and limited to rodzaj
			// D.
			const string sqlDokument = @"select ds.doksp_id, ds.numer, k.skrot, ds.znacznik, k.kontr_id, ds.nr_fakt_dostawcy, ds.data_wystawienia 
				from dokument_sp ds join pozycja p on
				p.doksp_id = ds.doksp_id and p.dokmag_id is null and ds.rodzaj = 'D' and ds.status in ('P','C') 
				and p.ilosc - p.ilosc_w_dostawie > 0 and p.art_id = :artId 
				join zbiorcze_skanowanie_dostaw zsd on zsd.dostid = ds.doksp_id 
                join kontrahent k on k.kontr_id = ds.kontr_id
                limit 1";
			using (var polaczenie = GetConnectionPostG()) {
				try {
					using (var komendaUzyt = new PgSqlCommand(sqlDokument, polaczenie)) {
						komendaUzyt.Parameters.Add("artId", artId);

						using (var czyt = komendaUzyt.ExecuteReader()) {
							// When no row matches, reading column 0 throws and the catch returns
							// null.
							czyt.Read();
							var dokspId = czyt.GetInt(0);
							string dokspNumer = czyt.GetString(1);
							string kontrSkareot = czyt.GetString(2);
							var znacznik = czyt.GetInt(3);
							var kontrId = czyt.GetInt(4);
							var komis = (znacznik & 256) == 256;
							var nrFakturyDostawcy = czyt.GetString(5);
							DateTime dataWystawienia = czyt.GetDateTime(6);

							return new ClDokumentyPzdNaglowek {
								DokspId = dokspId,
								Numer = dokspNumer,
								Skrot = kontrSkareot,
								Komis = komis,
								KontrId = kontrId,
								FiliaId = filiaId,
								NrFakturyDostawcy = nrFakturyDostawcy,
								DataWystawienia = dataWystawienia
							};
						}
					}
				} catch (Exception ex) {
					var sbLog = new SVLog();
					sbLog.ZapiszBlad("ZwrocIdDokumentuSprzedazy", string.Format("art_id = {0}", artId), ex);
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the server's current_timestamp, which inside a PostgreSQL transaction is the
		/// transaction start, so repeated calls in one transaction give the same value.
		/// </summary>
		private DateTime ZwrocAktualnaDate(PgSqlConnection polaczenie) {
			using (var komenda = new PgSqlCommand("SELECT current_timestamp", polaczenie)) {
				using (var czyt = komenda.ExecuteReader()) {
					czyt.Read();
					return czyt.GetDateTime(0);
				}
			}
		}

		/// <summary>
		/// Adds a received quantity to the article's stock in one storage location on the caller's
		/// connection and records the before and after counts in location history; any failure is
		/// logged and returns false so the caller can roll back.
		/// </summary>
		internal bool ZapiszDostaweArtykuluDoLokalizacji(PgSqlConnection polaczenie, int lokalizacjaId, int magId, decimal ilosc, int artId, int userId)
		{
			try {

				// Previous count, 0 when the location has no row yet; used only for the history
				// entry.
				var ilosciArtykuluNaMagazynie = polaczenie.QueryFirstOrDefault<decimal>("SELECT stan_calkowity FROM mag_lokalizacja WHERE lokalizacja_id = :lokalizacjaId AND mag_id = :magId AND art_id = :artId", new { lokalizacjaId, artId, magId });

				// Inserts a new location row or adds to the existing one on the (lokalizacja_id,
				// mag_id) key; e.g. 4 on hand plus 3 gives 7, and history records 4 to 7.
				using (var komenda = new PgSqlCommand(@"insert into mag_lokalizacja as d(lokalizacja_id, mag_id, art_id, stan_calkowity)
					values(:lokalizacjaId, :magId, :artId, :ilosc)
					on conflict(lokalizacja_id, mag_id) do update set stan_calkowity =  d.stan_calkowity + excluded.stan_calkowity", polaczenie)) {
					komenda.Parameters.Add("lokalizacjaId", lokalizacjaId);
					komenda.Parameters.Add("artId", artId);
					komenda.Parameters.Add("magId", magId);
					komenda.Parameters.Add("ilosc", ilosc);
					komenda.ExecuteNonQuery();
					// The article's default location is passed to the history as the starting
					// location.
					int lokalizacjaPoczatkowaId = ZwrocDomyslnaLokalizacjeArtykulu(artId);
					hl.SaveHistoryOfArticlesLocalizationAndCount(polaczenie, artId, magId, userId, lokalizacjaId, lokalizacjaPoczatkowaId, ilosciArtykuluNaMagazynie, ilosciArtykuluNaMagazynie + ilosc, DateTime.Now, LocationHistoryStatus.Default);
					return true;
				}
			} catch (Exception ex) {
				var sbLog = new SVLog();
				sbLog.ZapiszBlad("ZapiszDostaweArtykuluDoLokalizacji", "artId = " + artId + ", magId = " + magId + ", lokalizacjaId = " + lokalizacjaId, ex);

				return false;
			}
		}
    }
}
