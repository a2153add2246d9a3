/*
 * Finishes the scanning of a warehouse issue document and turns any shortfall into follow-up
 * documents. ZakonczSkanowanieWZ loads unscanned goods positions, trims or deletes them, and
 * queues the missing quantity for a reservation under the technical contractor. Positions tied to
 * sales documents with status 'W' get correction documents instead, plus pending rows in
 * pozycja_do_rezerwacji_tech; WystawRezerwacjeTechniczna later turns those rows into reservations
 * and deletes them. Both scan-finishing methods end by flagging the lock row in wydanie_wz_blokada
 * as handled and marking the issue document as issued. The remaining methods price order lines for
 * a pending reservation, check whether a basket has a reservation, and link positions to their
 * originals.
 */
using System;
using System.Data;
using Devart.Data.PostgreSql;
using System.Collections.Generic;

using SelroTro.MotoCls;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Abstractions.Uzytkownik;

using SelroTro.MotoDB.Cls;

using SelroTro.MotoDB.Sprzedaz.Services;
using System.Linq;

namespace SelroTro.MotoDB
{
	public partial class SVSprzedaz : SVDBManager
	{
		/// <summary>
		/// Returns brakZRezerwacji if anything was queued for the technical reservation, otherwise
		/// brakZWydaniaZKorekta if any correction was made, otherwise OK. It returns blad after a
		/// rollback when anything inside the try fails. Errors in the first query, in opening the
		/// transaction or in the settings read happen before the try, so they reach the caller as
		/// exceptions.
		/// </summary>
		public EWynikKonczeniaWz ZakonczSkanowanieWZ(int dokmag_id, int uzyt_id)
		{
			using (var polaczenie = GetConnectionPostG())
			{
				// Three sets of not fully scanned goods items ('T') still open ('O') on this issue
				// document: ones with no sales document, ones whose sales document has status 'Z',
				// and ones whose sales document is of kind 'M'. The last union drops the duplicate
				// of a row matching both of the last two branches, so it is processed once.
				var cmdPobierzPozycje = new PgSqlCommand(@"select p.*, d.filia_id, d.nr_magazynu from pozycja p, dokument_mag d, artykul a
														where p.ilosc_zeskanowana < p.ilosc and p.status='O' and p.doksp_id is null and p.dokmag_id=:dmid and p.dokmag_id=d.dokmag_id and p.art_id=a.art_id and a.rodzaj='T'
														union all
													select p.*, d.filia_id, p.nr_magazynu_poz as nr_magazynu from pozycja p, dokument_sp d, artykul a
															where coalesce(ilosc_zeskanowana, 0)<ilosc and p.status='O' and p.doksp_id=d.doksp_id and d.status='Z' and p.dokmag_id=:dmid	and p.art_id=a.art_id and a.rodzaj='T'
union
select p.*, d.filia_id, p.nr_magazynu_poz as nr_magazynu from pozycja p, dokument_sp d, artykul a
															where coalesce(ilosc_zeskanowana, 0) < ilosc and p.status = 'O' and p.doksp_id = d.doksp_id and d.rodzaj = 'M' and p.dokmag_id =:dmid and p.art_id = a.art_id and a.rodzaj = 'T'", polaczenie);
				// The first two branches of the SQL use a plain column for nr_magazynu, and the
				// other branches take it from the position's own nr_magazynu_poz, so later code
				// can read one column name for every row.
				cmdPobierzPozycje.Parameters.Add("dmid", dokmag_id);
				DataSet dst = new DataSet();
				var da = new PgSqlDataAdapter(cmdPobierzPozycje);
				da.Fill(dst);
				// PostgreSQL runs each later statement sent over polaczenie inside this open
				// transaction. The commit or rollback below therefore covers all of them.
				PgSqlTransaction transaction = polaczenie.BeginTransaction();

				#region Pobierz kontrahenta technicznego

				// Without a settings row, id_kontr stays 0. The check at the top of the try then
				// throws, so the method rolls back and returns blad.
				string sql = "select kontr_id_tech, k.nr_waluty from ustawienia u, kontrahent k where u.kontr_id_tech::integer =k.kontr_id";
				int id_kontr = 0;
				int nr_waluty = 0;
				using (PgSqlDataReader reader = new PgSqlCommand(sql, polaczenie).ExecuteReader())
				{
					if (reader.HasRows)
					{
						reader.Read();
						id_kontr = reader["kontr_id_tech"].ToInt();
						nr_waluty = reader["nr_waluty"].ToInt();
					}
				}
				int nr_mag = 0;
				int filiaId = 0;

				#endregion
				try
				{
					if (id_kontr == 0)
						throw new Exception("Brak kontrahenta technicznego");
					// pozycjeOstateczne collects positions to delete outright, dokspIds their
					// sales documents, and pozNaRZ the quantities to reserve later for the
					// technical contractor.
					var pozycjeOstateczne = new List<int>();
					var dokspIds = new List<int>();
					var pozNaRZ = new List<PozNaRZ>();
					LokalizacjaZwroty[] przenoszoneLokalizacje = null;
					SVPozycje svPoz = new SVPozycje();
					// filiaId and nr_mag are overwritten on every row, so the reservation step
					// further down uses the values from the last row read here.
					foreach (DataRow dr in dst.Tables[0].Rows)
					{
						int pozId = dr["poz_id"].ToInt();
						int pozIdPowiazanej = dr["id_powiazanej"].IsNotEmpty() ? dr["id_powiazanej"].ToInt() : 0;
						decimal iloscZeskanowana = dr["ilosc_zeskanowana"].ToDecimal();
						decimal iloscWz = dr["ilosc"].ToDecimal();
						filiaId = dr["filia_id"].ToInt();
						nr_mag = dr["nr_magazynu"].ToInt();
						var pozNaRz = new PozNaRZ();
						// Nothing scanned, for example ilosc 5 and scanned 0: the position and its
						// linked position are deleted instead of being set to zero, and all 5
						// pieces are queued for reservation.
						if (iloscZeskanowana == 0)
						{
							pozycjeOstateczne.Add(pozId);
							if (pozIdPowiazanej != 0)
								pozycjeOstateczne.Add(pozIdPowiazanej);
							if (!dr.IsNull("doksp_id"))
								dokspIds.Add(dr["doksp_id"].ToInt());
							pozNaRz.art_id = dr["art_id"].ToInt();
							pozNaRz.cena = dr["cena"].ToDecimal();
							pozNaRz.rabat_procentowy = dr["rabat_procentowy"].ToDecimal();
							pozNaRz.zmieniona_nazwa = dr["zmieniona_nazwa"].ToString();
							pozNaRz.ilosc = iloscWz;
							pozNaRZ.Add(pozNaRz);
							continue;
						}

						// Partly scanned, for example ilosc 5 and scanned 3: the position is
						// rewritten to the 3 scanned pieces. The linked position, when present,
						// gets the same values.
						svPoz.UpdatePozycjiNaWz(pozId, dr["cena"].ToDecimal(), dr["wartosc_vat"].ToDecimal(), dr["rabat_procentowy"].ToDecimal(), iloscZeskanowana, dr["zmieniona_nazwa"].ToString(), dr["sztywna_cena"].ToString()[0], dr["docelowo"].ToString()[0], uzyt_id, (int)CLOgolne.SposobPodsumowania, dr["filia_id"].ToInt(), false, true, 0, true, false, out przenoszoneLokalizacje, polaczenie);
						if (pozIdPowiazanej != 0)
							svPoz.UpdatePozycjiNaWz(pozIdPowiazanej, dr["cena"].ToDecimal(), dr["wartosc_vat"].ToDecimal(), dr["rabat_procentowy"].ToDecimal(), iloscZeskanowana, dr["zmieniona_nazwa"].ToString(), dr["sztywna_cena"].ToString()[0], dr["docelowo"].ToString()[0], uzyt_id, (int)CLOgolne.SposobPodsumowania, dr["filia_id"].ToInt(), false, true, 0, true, false, out przenoszoneLokalizacje, polaczenie);
						if (pozIdPowiazanej != 0)
							svPoz.UpdatePozycjiNaWz(pozIdPowiazanej, dr["cena"].ToDecimal(), dr["wartosc_vat"].ToDecimal(), dr["rabat_procentowy"].ToDecimal(), iloscZeskanowana, dr["zmieniona_nazwa"].ToString(), dr["sztywna_cena"].ToString()[0], dr["docelowo"].ToString()[0], uzyt_id, (int)CLOgolne.SposobPodsumowania, dr["filia_id"].ToInt(), false, true, 0, true, false, out przenoszoneLokalizacje, polaczenie);

						pozNaRz.art_id = dr["art_id"].ToInt();
						pozNaRz.cena = dr["cena"].ToDecimal();
						pozNaRz.rabat_procentowy = dr["rabat_procentowy"].ToDecimal();
						pozNaRz.zmieniona_nazwa = dr["zmieniona_nazwa"].ToString();
						// The unscanned rest, 5 − 3 = 2 in the example above, is queued for the
						// technical reservation.
						pozNaRz.ilosc = iloscWz - iloscZeskanowana;
						pozNaRZ.Add(pozNaRz);

					}
				// Any sales source recorded for each position is removed first. All collected
				// positions and their sales document ids are then deleted in one SkasujPozycjeWZ
				// call.
				if (pozycjeOstateczne.Count > 0)
				{
					foreach(var id in pozycjeOstateczne)
					{
						var zrodloSprzedazy = svPoz.ZnajdzZrodloSprzedazy(id);
						if (zrodloSprzedazy != null && zrodloSprzedazy.Length > 0)
							svPoz.UsunZrodloSprzedazy(id, polaczenie);
					}
					SkasujPozycjeWZ(pozycjeOstateczne.ToArray(), dokspIds.ToArray(), dokmag_id, (int)CLOgolne.SposobPodsumowania, uzyt_id, filiaId, false, true, polaczenie, new List<int>(), out przenoszoneLokalizacje);
				}

				#region Pozycje obsługiwane w sprzedaży
				// This query finds unscanned positions whose sales document has status 'W' and a
				// kind other than 'M' or 'Z'. Because there is no coalesce here, a null scanned
				// quantity does not match.
				cmdPobierzPozycje = new PgSqlCommand(@"select d.doksp_id, d.rodzaj, d.kontr_id, d.id_tabeli_kursu, d.kurs, d.nr_waluty, d.skonto, d.termin_platnosci, d.nr_sposobu_platnosci,
														p.poz_id, p.ilosc, p.ilosc_zeskanowana, p.cena, p.art_id, p.rabat_procentowy, p.zmieniona_nazwa, p.nr_magazynu_poz, d.filia_id, d.uzyt_id
										from pozycja p, dokument_sp d, artykul a
															where ilosc_zeskanowana < ilosc and p.status='O' and p.doksp_id=d.doksp_id and d.status='W' and d.rodzaj not in ('M', 'Z')
																and p.dokmag_id=:dmid	and p.art_id=a.art_id and a.rodzaj='T'", polaczenie);
				cmdPobierzPozycje.Parameters.Add("dmid", dokmag_id);
				dst = new DataSet();
				da = new PgSqlDataAdapter(cmdPobierzPozycje);
				da.Fill(dst);

				// dictDokumenty maps each sales document id to its correction document. However
				// many of its positions come back, only one correction is created per sales
				// document.
				var dictDokumenty = new Dictionary<int, int>();
				int uzytId = 0;

				SVDokument dokument = new SVDokument();

				// The correction service works on the same connection, and therefore inside the
				// same transaction, acting as uzyt_id.
				var correctionService = new CorrectionService(
					new SVDokument(),
					new SimpleCurrentUserProvider { CurrentUserId = uzyt_id },
					new SVPozycje(),
					polaczenie);

				foreach (DataRow dr in dst.Tables[0].Rows)
				{
					int doksp_id = dr["doksp_id"].ToInt();
					int nrDokumentu = 0;

					filiaId = dr["filia_id"].ToInt();
					nr_mag = dr["nr_magazynu_poz"].ToInt();
					decimal wzIlosc = dr["ilosc"].ToDecimal();
					// braki holds the scanned quantity, and that value becomes the corrected
					// quantity of the entry.
					decimal braki = dr["ilosc_zeskanowana"].ToDecimal();
					uzytId = dr["uzyt_id"].ToInt();

					if (!dictDokumenty.TryGetValue(doksp_id, out nrDokumentu))
					{
						// A sales document of kind 'G' gets a correction of kind 'T'; every other
						// kind gets 'K'.
						string rodzajDokumentu = "K";
						if (dr["rodzaj"].ToString() == "G")
							rodzajDokumentu = "T";

						// A missing exchange-rate table is passed on as -1.
						int idTabeliKursu = dr.IsNull("id_tabeli_kursu") ? -1 : dr["id_tabeli_kursu"].ToInt();
						int kontrIdPrzyg = dr["kontr_id"].ToInt();
						int nrWalutyPrzyg = dr["nr_waluty"].ToInt();
						int sposPlat = dr["nr_sposobu_platnosci"].ToInt();
						nrDokumentu = UtworzDokumentKorektaPrzygot(rodzajDokumentu, doksp_id, kontrIdPrzyg, nrWalutyPrzyg, dr["kurs"].ToDecimal(), idTabeliKursu
							, "Braki przy wydaniu towaru", 'T', uzytId, 0, 1, sposPlat
							, dr["termin_platnosci"].ToDateTime(), (int)CLOgolne.SposobPodsumowania, "Zwrot", "Z", true, polaczenie);
						dictDokumenty[doksp_id] = nrDokumentu;
					}

					// result.EntryId identifies the corrected entry. It is stored with the pending
					// reservation row below.
					var result = correctionService.CorrectEntryQuantity(nrDokumentu, doksp_id, dr["poz_id"].ToInt(), braki, true, false);
					
					// The correction document is released for editing again after each position is
					// corrected.
					dokument.ZwolnijDokumentDoEdycji(nrDokumentu, "K", false, uzytId, polaczenie);

					int artId = dr["art_id"].ToInt();
					decimal cena = dr["cena"].ToDecimal();
					decimal rabatProcent = dr["rabat_procentowy"].ToDecimal();
					string zmienionaNazwa = dr["zmieniona_nazwa"].ToString();

					// For example, ilosc 5 and scanned 3 store 2 pieces in
					// pozycja_do_rezerwacji_tech under the correction document's id.
					// WystawRezerwacjeTechniczna reserves them later.
					decimal iloscRez = wzIlosc - braki;
					ZapiszDaneDoRezerwacjiTechnicznej(polaczenie, nrDokumentu, result.EntryId, filiaId, nr_mag, uzytId, artId, iloscRez, cena, zmienionaNazwa, rabatProcent);
				}

				// Each correction is summarised once, after all of its positions have been
				// corrected.
				foreach (int doksp_id in dictDokumenty.Keys)
				{
					int nrDok = dictDokumenty[doksp_id];
					svPoz.PodsumujKorekte(nrDok, doksp_id, uzyt_id, polaczenie);
				}
				#endregion

				#region Pozycje nieobsługiwane w sprzedaży

				// The newest existing reservation of the technical contractor in the branch is
				// reused. A new one is created only when at least one item is queued.
				int nr_dok = ZwrocRezerwacjeKontrahentTechniczny(polaczenie, id_kontr, filiaId);
				foreach (PozNaRZ poz in pozNaRZ)
				{
					if (nr_dok == 0)
						nr_dok = UtworzNowaRezerwacje(filiaId, id_kontr, 'N', uzyt_id, 1, nr_waluty, nr_mag, -1, 'N', "Braki przy wydaniu towaru", polaczenie);
					RezerwacjaArtykuluNaMagazynie(poz.art_id, nr_mag, poz.ilosc, false, false, id_kontr, poz.cena, poz.cena, nr_dok, nr_waluty, poz.rabat_procentowy, 'N'
						, uzyt_id, 'N', poz.zmieniona_nazwa, filiaId, "", (int)CLOgolne.SposobPodsumowania, true, 0, false, false, 0, false, polaczenie);
				}
				// The reservation is summarised only when one exists, whether it was found or
				// created.
				if (nr_dok > 0)
					PodsumujDokument(nr_dok, true, (int)CLOgolne.SposobPodsumowania, uzyt_id, polaczenie);

				#endregion

				// The issue document is flagged as handled and marked issued before the commit, so
				// these changes are committed or rolled back together with the rest.
				SkanowanieOznaczWzJakoObsluzona(polaczenie, dokmag_id);

				var svMagazyn = new SVMagazyn();
				svMagazyn.UstawStatusDokumentWydany(polaczenie, dokmag_id);

				transaction.Commit();

				// An order of checks decides the result: queued reservations win over corrections.
				if (pozNaRZ.Count > 0)
					return EWynikKonczeniaWz.brakZRezerwacji;
				else if (dictDokumenty.Count > 0)
					return EWynikKonczeniaWz.brakZWydaniaZKorekta;
				else if (pozNaRZ.Count > 0)
					return EWynikKonczeniaWz.brakNieZrealizowaneMaRezerwacje;

				return EWynikKonczeniaWz.OK;
				}
				catch (Exception ex)
				{
					// After the rollback, the error is logged with the document id and the caller
					// only gets blad.
					transaction.Rollback();
					var svLog = new SVLog();
					svLog.ZapiszBlad("ZakonczSkanowanieWZ", "dokmag_id =" + dokmag_id.ToString(), ex);
					return EWynikKonczeniaWz.blad;
				}
			}
		}



		/// <summary>
		/// Z poziomu WZ-a jeśli nie zeskanowano żadnej pozycji - cały dokument jest zakończony jako obsłużony bez żadnych braków
		/// </summary>
		public void ZakonczSkanowanieWZBezBrakow(int dokmag_id)
		{
			using (var polaczenie = GetConnectionPostG())
			{
				PgSqlTransaction transaction = polaczenie.BeginTransaction();
				try
				{
					// Both updates use the transaction overloads so they succeed or fail together.
					// A failure is logged and swallowed, and the caller is not told.
					SkanowanieOznaczWzJakoObsluzona(polaczenie, dokmag_id, transaction);

					var svMagazyn = new SVMagazyn();
					svMagazyn.UstawStatusDokumentWydany(polaczenie, dokmag_id, transaction);
					transaction.Commit();
				}
				catch (Exception ex)
				{
					transaction.Rollback();
					var svLog = new SVLog();
					svLog.ZapiszBlad("ZakonczSkanowanieWZBezBrakow", "dokmag_id =" + dokmag_id.ToString(), ex);
				}
			}
		}

		/// <summary>
		/// Stores one pending reservation row keyed by the correction document id, which arrives as
		/// dokspId. WystawRezerwacjeTechniczna reads and deletes the rows by that same key.
		/// </summary>
		private void ZapiszDaneDoRezerwacjiTechnicznej(PgSqlConnection polaczenie, int dokspId, int pozId, int filiaId, int nrMagazynu, int uzytId, int artId, decimal ilosc, decimal cena, string zmienionaNazwa, decimal rabatProcentowy)
		{
			using (var command = new PgSqlCommand(@"insert into pozycja_do_rezerwacji_tech(doksp_id ,poz_id, filia_id, nr_magazynu, uzyt_id, art_id, ilosc, cena, zmieniona_nazwa, rabat_procentowy)
									   values(:doksp_id,:poz_id, :filia_id, :nr_magazynu, :uzyt_id, :art_id, :ilosc, :cena, :zmieniona_nazwa, :rabat_procentowy)", polaczenie))
			{
				command.Parameters.Add("doksp_id", dokspId);
				command.Parameters.Add("poz_id", pozId);
				command.Parameters.Add("filia_id", filiaId);
				command.Parameters.Add("nr_magazynu", nrMagazynu);
				command.Parameters.Add("uzyt_id", uzytId);
				command.Parameters.Add("art_id", artId);
				command.Parameters.Add("ilosc", ilosc);
				command.Parameters.Add("cena", cena);
				command.Parameters.Add("zmieniona_nazwa", zmienionaNazwa);
				command.Parameters.Add("rabat_procentowy", rabatProcentowy);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// When no technical contractor is configured, the method returns early and leaves the
		/// pending rows in place. Otherwise the first pending row finds or creates the reservation
		/// document for its branch. Every later row is added to that same document, and then all
		/// pending rows for dokspIdPrzygotowanie are deleted.
		/// </summary>
		internal void WystawRezerwacjeTechniczna(PgSqlConnection polaczenie, int dokspIdPrzygotowanie)
		{
			string sql = "select kontr_id_tech, k.nr_waluty from ustawienia u, kontrahent k where u.kontr_id_tech::integer =k.kontr_id";
			int id_kontr = 0;
			int nr_waluty = 0;
			using (PgSqlCommand cmdPobierzUstawienia = new PgSqlCommand(sql, polaczenie))
			{
				using (PgSqlDataReader reader = cmdPobierzUstawienia.ExecuteReader())
				{
					if (reader.HasRows)
					{
						reader.Read();
						id_kontr = reader["kontr_id_tech"].ToInt();
						nr_waluty = reader["nr_waluty"].ToInt();
					}
					else
						return;
				}
			}

			int nrUzytkownika = 0;
			int nrDokRez = 0;
			using (var command = new PgSqlCommand(@"select filia_id, nr_magazynu, uzyt_id, art_id, ilosc, cena, zmieniona_nazwa, rabat_procentowy from  pozycja_do_rezerwacji_tech where doksp_id = :dokspId", polaczenie))
			{
				command.Parameters.Add("dokspId", dokspIdPrzygotowanie);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// The eight values come in the order of the select list above.
						object[] vals = new object[8];
						reader.GetValues(vals);

						int filiaId = vals[0].ToInt();
						int nrMagazynu = vals[1].ToInt();
						// The user from the last row read is the one used when the reservation is
						// summarised.
						nrUzytkownika = vals[2].ToInt();
						int artId = vals[3].ToInt();
						decimal ilosc = vals[4].ToDecimal();
						decimal cena = vals[5].ToDecimal();
						string zmienionaNazwa = vals[6].ToString();
						decimal rabatProcent = vals[7].ToDecimal();

						if (nrDokRez == 0)
						{
							nrDokRez = ZwrocRezerwacjeKontrahentTechniczny(polaczenie, id_kontr, filiaId);
							if (nrDokRez == 0)
								nrDokRez = UtworzNowaRezerwacje(filiaId, id_kontr, 'N', nrUzytkownika, 1, nr_waluty, nrMagazynu, -1, 'N', "Braki przy wydaniu towaru", polaczenie);

						}
						RezerwacjaArtykuluNaMagazynie(artId, nrMagazynu, ilosc, false, false, id_kontr, cena, cena, nrDokRez, nr_waluty, rabatProcent, 'N'
									, nrUzytkownika, 'N', zmienionaNazwa, filiaId, "", (int)CLOgolne.SposobPodsumowania, true, 0, false, false, 0, false, polaczenie);
					}

				}
			}
			// The summary runs only when at least one row produced a reservation document and
			// carried a non-zero user.
			if (nrDokRez > 0 && nrUzytkownika > 0)
				PodsumujDokument(nrDokRez, true, (int)CLOgolne.SposobPodsumowania, nrUzytkownika, polaczenie);
			using (var command = new PgSqlCommand(@"delete from pozycja_do_rezerwacji_tech where doksp_id = :dokspId", polaczenie))
			{
				command.Parameters.Add("dokspId", dokspIdPrzygotowanie);
				command.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// This overload runs the update without an explicit transaction; the overload below
		/// attaches the given one.
		/// </summary>
		private void SkanowanieOznaczWzJakoObsluzona(PgSqlConnection polaczenie, int dokmagId)
		{
			using (var command = new PgSqlCommand(@"update wydanie_wz_blokada set obsluzono = 'T' where dokmag_id = :dokmagId", polaczenie))
			{
				command.Parameters.Add(":dokmagId", dokmagId);
				command.ExecuteNonQuery();
			}
		}

		private void SkanowanieOznaczWzJakoObsluzona(PgSqlConnection polaczenie, int dokmagId, PgSqlTransaction transaction)
		{
			using (var command = new PgSqlCommand(@"update wydanie_wz_blokada set obsluzono = 'T' where dokmag_id = :dokmagId", polaczenie, transaction))
			{
				command.Parameters.Add(":dokmagId", dokmagId);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Returns the highest dokmag_id of kind 'X' for the contractor and branch, or 0 when there
		/// is none.
		/// </summary>
		private int ZwrocRezerwacjeKontrahentTechniczny(PgSqlConnection polaczenie, int kontrIdTech, int filiaId)
		{
			using (var command = new PgSqlCommand(@"select max(dokmag_id) from dokument_mag where rodzaj = 'X' and filia_id = :filiaId and kontr_id = :kontrId", polaczenie))
			{
				command.Parameters.Add(":kontrId", kontrIdTech);
				command.Parameters.Add(":filiaId", filiaId);
				using (var reader = command.ExecuteReader())
				{
					if (!reader.Read())
					{
						return 0;
					}

					// max() of no rows is NULL: no reservation yet gives 0.
					return reader.IsDBNull(0) ? 0 : reader.GetInt(0);
				}
			}
		}



		/// <summary>
		/// Fills each order line in listaZam in place with prices, VAT, the quantity rounded to the
		/// sales unit and any substitute data. Lines whose article is missing or inactive are
		/// marked and skipped. drMp must provide kontr_id, nr_waluty, filia_id,
		/// wyliczanie_ujemnego_rabatu, rodzaj_kraj and vat_exp.
		/// </summary>
		public void ZwrocDaneDoRezerwacjiOczekujacej(List<SelroTro.MotoDB.Cls.CLZamowienie> listaZam, DataRow drMp)
		{
			SVCeny svCeny = new SVCeny();
			SVKursyWalut svKursyWalut = new SVKursyWalut();
			SVArtykul svArtykul = new SVArtykul();
			SVKontrahent svKontrahent = new SVKontrahent();
			using (var polaczenie = GetConnectionPostG())
			{
				var przelicznikiPrefiks = svCeny.ZwrocPrzelicznikiPrefiks(polaczenie);
				var stawkiVaty = svCeny.ZwrocStawkiVATSl(polaczenie);
				var nrWalutyDomyslnej = svKursyWalut.ZwrocWaluteDomyslna(polaczenie);
				var kursyExport = svCeny.ZwrocKursyExportoweDlaWalutySl(polaczenie);
				var kursyDetal = svCeny.ZwrocKursyDetaliczneDlaWalutySl(polaczenie);
				var exchangeRates = new SelroTro.MotoDB.Sprzedaz.Exchange.ExchangeRates(
					new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ProductPrefixRates(przelicznikiPrefiks),
					new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.ExportExchangeRates(kursyExport),
					new SelroTro.MotoDB.Sprzedaz.Exchange.Rates.RetailExchangeRates(kursyDetal),
					nrWalutyDomyslnej);
				var kontr_id = int.Parse(drMp["kontr_id"].ToString());
				var nr_waluty = int.Parse(drMp["nr_waluty"].ToString());
				bool pelneOpakowanie = true;
				decimal kurs_waluty = 1;
				// The export rate for the contractor's currency is used; a currency without a rate
				// falls back to 1.
				if (!kursyExport.TryGetValue(decimal.Parse(drMp["nr_waluty"].ToString()), out kurs_waluty))
				{
					kurs_waluty = 1;
				}
				// The result decides whether articles that cannot go by courier have their
				// quantity zeroed further down.
				bool wysylkaKurier = svKontrahent.SprawdzKuriera(drMp, polaczenie);
				// The main warehouse of the customer's branch is used for every article lookup and price calculation in this method.
				int filiaId = new SVMagazyn().ZwrocGlownyMagazynFilii(drMp["filia_id"].ToInt(), polaczenie);

				foreach (SelroTro.MotoDB.Cls.CLZamowienie tmpZam in listaZam)
				{
					var tmpIle = tmpZam.IloscZamawiana;
					decimal dostepneZastepnikow;
					dostepneZastepnikow = 0;
					bool nieMnozZakupu = true;
					// The row may describe a substitute article. A positive dostepneZastepnikow
					// signals this, and the substitute's data is then copied at the end of the
					// loop.
					DataRow artykul = svArtykul.ZaladujArtykulZastepnik(tmpZam.NrCyvedor, out dostepneZastepnikow, tmpIle, filiaId, polaczenie);
					if (artykul == null)
					{
						tmpZam.BrakArtykulu();
						continue;
					}
					// Articles of kind 'K', articles not offered and articles with aktywny 'N' are
					// all reported as inactive.
					if (artykul["rodzaj"].ToString() == "K")
					{
						tmpZam.ArtykulNieaktywny();
						continue;
					}
					if (artykul["oferowany"].ToString() == "N")
					{
						tmpZam.ArtykulNieaktywny();
						continue;
					}


					string aktywny = artykul["aktywny"].ToString();
					int nrStawkiVat = int.Parse(artykul["nr_stawki_vat"].ToString());
					string nrCyvedor = artykul["nr_cyvedor"].ToString();
					int ilosc_sprzedazna = int.Parse(artykul["ilosc_sprzedazna"].ToString());
					if (aktywny == "N")
					{
						tmpZam.ArtykulNieaktywny();
						continue;
					}
					var notationMpWrapperData = new SelroTro.MotoDB.Sprzedaz.Contractor.ArticleDataRowMapped(artykul);

					var articlePrice = new SelroTro.MotoDB.Sprzedaz.Prices.Generators.ArticlePricesGenerator()
						.RecalculateArticlePrices(kontr_id, drMp["wyliczanie_ujemnego_rabatu"].ToString()[0],
							nr_waluty, filiaId, polaczenie, exchangeRates, notationMpWrapperData);

					// Domestic contractors, with rodzaj_kraj 'K', use the article's VAT rate from
					// the table; all others use the contractor's vat_exp.
					int vat = drMp["rodzaj_kraj"].ToString() == "K" ? stawkiVaty[nrStawkiVat] : Convert.ToInt32(drMp["vat_exp"]);
					// For lines with Wlasnosc "M", the customer price is multiplied by the export
					// rate and rounded; otherwise it is taken as is.
					decimal cenaKontrahentPLN = tmpZam.Wlasnosc == "M" ? (articlePrice.CustomerPrice.Value * kurs_waluty).RoundAmount() : articlePrice.CustomerPrice.Value;

					// Example: an ordered 7.2 becomes 8. With a sales unit of 5, reszta is 3, so
					// the quantity grows to 8 + 5 − 3 = 10. A sales unit of 0 is treated as 1.
					tmpIle = Math.Ceiling(tmpIle);

					if (ilosc_sprzedazna == 0)
						ilosc_sprzedazna = 1;

					int reszta = (int)(tmpIle % ilosc_sprzedazna);
					// pelneOpakowanie and nieMnozZakupu are both set to true above, so only the
					// remainder decides here.
					if (reszta > 0 & pelneOpakowanie & nieMnozZakupu)
					{
						tmpIle = tmpIle + ilosc_sprzedazna - reszta;
					}

					// For a courier shipment, an article flagged as not allowed by courier gets
					// quantity 0.
					if (wysylkaKurier && artykul["wysylka_kurier"].ToString() == "N")
					{
						tmpIle = 0;
					}

					if (tmpIle > 0)
					{
						tmpZam.CenaDetaliczna = articlePrice.RetailPrice.Value;
						tmpZam.CenaDetPLN = articlePrice.RetailPrice.ValueInPLN;
						tmpZam.CenaKontrahent = articlePrice.CustomerPrice.Value;
						tmpZam.CenaKontrPLN = cenaKontrahentPLN;
						tmpZam.Vat = vat;
						tmpZam.IloscZamowionaMP = tmpIle;
						tmpZam.IloscSprzedazna = ilosc_sprzedazna;
					}
					else
					{
						// A zero quantity clears the line, but its prices and VAT are still filled
						// in for display.
						tmpZam.Zeruj();
						tmpZam.CenaDetaliczna = articlePrice.RetailPrice.Value;
						tmpZam.CenaDetPLN = articlePrice.RetailPrice.ValueInPLN;
						tmpZam.CenaKontrahent = articlePrice.CustomerPrice.Value;
						tmpZam.CenaKontrPLN = cenaKontrahentPLN;
						tmpZam.Vat = vat;
					}

					if (dostepneZastepnikow > 0) // dostepny zastepnik
					{
						tmpZam.NrCyvedorZastepnika = artykul["nr_cyvedor"].ToString();
						tmpZam.NazwaZast = artykul["nazwa"].ToString();
						tmpZam.PrefiksZast = notationMpWrapperData.Prefix;
						tmpZam.IndeksZast = artykul["indeks"].ToString();
					}
				}
			}
		}





		/// <summary>
		/// Returns true when the reservation document linked to the basket guid exists in
		/// dokument_mag.
		/// </summary>
		public bool SprawdzCzyJestRezerwacja(string guid)
		{
			using (var polaczenie = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand("SELECT 1 FROM dokument_mag WHERE dokmag_id in ( SELECT dokmag_rez_id FROM dokument_mag_koszyk WHERE guid = :guid )", polaczenie))
				{
					command.Parameters.Add(":guid", guid);
					object result = command.ExecuteScalar();
					return result != null && result != DBNull.Value;
				}
			}
		}







		/// <summary>
		/// One command with two typed parameters is reused for every pair. Each key's position gets
		/// the value as poz_id_org. No transaction is opened here, and an empty dictionary runs no
		/// update.
		/// </summary>
		public void ZapiszPowiazaniePozycjiWMultiParts(Dictionary<int, int> pozIdPozIdOrg)
		{
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand("UPDATE pozycja set poz_id_org = :pozIdOrg where poz_id = :pozId", connection))
				{
					PgSqlParameter paramPozId = command.Parameters.Add(":pozId", PgSqlType.Int);
					PgSqlParameter paramIdPozOrg = command.Parameters.Add(":pozIdOrg", PgSqlType.Int);

					foreach (var kvp in pozIdPozIdOrg)
					{
						int nrPozycjiZCen = kvp.Key;
						int pozOrgId = kvp.Value;

						paramPozId.Value = nrPozycjiZCen;
						paramIdPozOrg.Value = pozOrgId;

						command.ExecuteNonQuery();
					}
				}
			}
		}
	}
}
