/*
 * Turns stock that has become available into fulfilment of waiting positions and turns pending
 * reservations into reservation documents. AnalizujDokumentyOczekujaceTylkoPowiazane splits one
 * document's stock among waiting positions and builds per-contractor order lists for MM transfers.
 * RezerwujTowarNaMagazynieZOczek rebuilds reservations from pipe-delimited records and returns the
 * ids of the new positions. automatyczneTworzenieDokumentowWzZRezerwacji takes such position ids
 * and issues WZ documents for branches that allow it. Every database step shares the caller's
 * connection, and the small private helpers update, flag or delete single pozycja or dokument_mag
 * rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

using Newtonsoft.Json.Linq;
using SelroTro.Ogolne;
using SelroTro.MotoCls;
using Devart.Data.PostgreSql;

using SelroTro.MotoCls.Terminal;
using SelroTro.MotoDB.Cls;
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.MotoDB.Documents.Services;
using SelroTro.MotoDB.MaterialMovment;
using SelroTro.MotoDB.Sprzedaz.Exchange;
using SelroTro.MotoDB.Sprzedaz.Exchange.Rates;
using SelroTro.MotoDB.Sprzedaz.Prices;
using SelroTro.MotoDB.Sprzedaz.Prices.Params;
using SelroTro.MotoDB.Sprzedaz.Prices.Types;
namespace SelroTro.MotoDB
{
	public partial class SVDostawa : SVDBManager
	{
		/// <summary>
		/// Issues a WZ document once for each distinct warehouse document holding one of the given
		/// position ids (the kind RezerwujTowarNaMagazynieZOczek returns). Only documents whose
		/// branch allows automatic WZ are processed. A null or empty array returns before any query
		/// runs.
		/// </summary>
		public void automatyczneTworzenieDokumentowWzZRezerwacji(int[] rez, int uzytId, int sposobPodsumowania, PgSqlConnection conn)
		{
			if (rez == null)
			{
				return;
			}
			if (rez.Length == 0)
			{
				return;
			}
			// Maps each branch id to whether automatic WZ is on. Only the first character of
			// AUTOMAT_WZ is read, and any value other than 'N' counts as enabled.
			Dictionary<int, bool> dicFILIAAUTOMATWZ = new Dictionary<int, bool>();
			using (PgSqlDataReader dr = new PgSqlCommand("select filia_id, AUTOMAT_WZ from s_filia", conn).ExecuteReader())
			{
				while (dr.Read())
				{
					int filia_id = (int)dr.GetDecimal(dr.GetOrdinal("filia_id"));
					char automatwz = dr.GetString(dr.GetOrdinal("automat_wz"))[0];
					dicFILIAAUTOMATWZ.Add(filia_id, automatwz != 'N');
				}
			}
			// If no branch has automatic WZ enabled, nothing can be issued, so the position lookup
			// is skipped.
			if (!dicFILIAAUTOMATWZ.ContainsValue(true))
			{
				return;
			}
			List<int> dokmags = new List<int>();
			SVDokument svDokument = new SVDokument();
			int newDokMag_id = -1;
			// The ids are joined straight into the IN list. For example {10, 11} becomes "poz_id
			// in (10,11)". One row comes back per matching position, so one document can appear
			// several times.
			using (PgSqlDataReader prP = new PgSqlCommand(@"SELECT D.DOKMAG_ID,d.filia_id,K.RODZAJ_WYDRUKU_WZ 
															FROM pozycja p,
																dokument_mag d left outer join kontrahent k on D.KONTR_ID = K.KONTR_ID
																where  p.dokmag_id = d.dokmag_id and poz_id in (" + string.Join<int>(",", rez) + ")", conn).ExecuteReader())
			{
				int OrdDMID = prP.GetOrdinal("dokmag_id");
				int OrdFILIAID = prP.GetOrdinal("filia_id");
				int colRODZAJWYDRWZ = prP.GetOrdinal("RODZAJ_WYDRUKU_WZ");
				while (prP.Read())
				{
					int dokmagid = (int)prP.GetDecimal(OrdDMID);
					// dokmags removes repeats, so a document with several matching positions gets
					// only one WZ.
					if (!dokmags.Contains(dokmagid))
					{
						dokmags.Add(dokmagid);
						int filia_id = (int)prP.GetDecimal(OrdFILIAID);
						// The dictionary indexer throws KeyNotFoundException if the document's
						// branch is missing from s_filia.
						if (dicFILIAAUTOMATWZ[filia_id])
						{
							// A contractor with no print type gets "R", and any print type
							// containing "P" is also replaced by "R" before the WZ is issued.
							string wydruk = prP.IsDBNull(colRODZAJWYDRWZ) ? "R" : prP.GetString(colRODZAJWYDRWZ);
							if (wydruk.IndexOf("P") != -1)
							{
								wydruk = "R";
							}
							string err = svDokument.WystawWZ(dokmagid, uzytId, "AUTOMAT_WZ", filia_id, drukuj_fizycznie_wz: true, wydruk, sposobPodsumowania, out newDokMag_id, conn);
							if (err != "BRAK" && err == "")
							{
								throw new Exception("Nie udało się wystawić WZ");
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Splits the stock recorded on document dokmag_id among waiting positions of the same
		/// articles in the same branch and warehouse. Each share becomes an order grouped by
		/// contractor, and each waiting position is reduced or deleted. Linked documents are then
		/// re-summarised, and MM transfers are prepared for contractors that have a technical
		/// branch. Any exception is logged with the document id and rethrown.
		/// </summary>
		private void AnalizujDokumentyOczekujaceTylkoPowiazane(int dokmag_id, int uzyt_id, int nr_magazynu, int filia_id, int sposob_podsumowania, PgSqlConnection conn)
		{
			NumberFormatInfo nfi = null;
			nfi = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
			nfi.NumberDecimalSeparator = ".";
			SVHistoria svHistoria = new SVHistoria();
			SVSprzedaz svSpr = new SVSprzedaz();
			MaterialMovmentBase mmb = new MaterialMovmentBase();
			SVMagazyn svMag = new SVMagazyn();
			SVUzytkownik svUzyt = new SVUzytkownik();
			try
			{
				Dictionary<int, List<CLZamowienie>> dicZamowienia = new Dictionary<int, List<CLZamowienie>>();
				PgSqlCommand cmd = new PgSqlCommand("select art_id,ilosc_na_stanie from pozycja where dokmag_id = :dmid", conn);
				cmd.Parameters.AddWithValue("dmid", dokmag_id);
				DataSet ds = new DataSet();
				new PgSqlDataAdapter(cmd).Fill(ds);
				List<string> artIds = new List<string>();
				foreach (DataRow dr3 in ds.Tables[0].Rows)
				{
					// Each article is packed as "art_id|ilosc_na_stanie" and split again in the
					// loop below, for example "1234|7,5".
					string row3 = dr3["art_id"]?.ToString() + "|" + dr3["ilosc_na_stanie"]?.ToString();
					artIds.Add(row3);
				}
				// Selects waiting positions (document rodzaj 'O' with poz_id_oczek set) for one
				// article at a time. The art_id parameter is reassigned for each article.
				PgSqlCommand cmd2 = new PgSqlCommand(@"select dm.dokmag_id,
														poz.poz_id,
														dm.kontr_id,
														poz.ilosc,
														poz.cena,
														poz.sztywna_cena,
														poz.nr_stawki_vat,
														poz.docelowo,
														poz.zmieniona_nazwa,
														poz.rabat_procentowy,
														dm.nr_waluty,
														pu.uwagi,
														poz.znacznik,
														a.regeneracja_id,
														poz.data_modyfikacji,
														poz.uzyt_id, 
														a.nazwa,
														poz.niezwracalny,
														case (poz.znacznik & 4) 
														when 4 then 0 else 1 end as znacznik_sort,
														poz.cena_bez_wyp,
														poz.id_powiazanej,
														poz.poz_id_oczek,
														a.nr_cyvedor						
													  from dokument_mag dm, 
															pozycja poz left outer join pozycja_uwagi pu on poz.poz_id=pu.poz_id, 
															artykul a
										where dm.dokmag_id = poz.dokmag_id and poz.art_id = :aid and poz.art_id=a.art_id and dm.rodzaj = 'O'
										and dm.filia_id = :fid and DM.NR_MAGAZYNU = :nrm  and poz.poz_id_oczek is not null", conn);
				cmd2.Parameters.Add("aid", PgSqlType.Int);
				cmd2.Parameters.AddWithValue("fid", filia_id);
				cmd2.Parameters.AddWithValue("nrm", nr_magazynu);
				List<int> lstIdPowiazanych = new List<int>();
				foreach (string aid in artIds)
				{
					string[] split = aid.Split(new char[1] { '|' });
					int artikel_id = int.Parse(split[0]);
					// Commas are turned into dots before parsing with nfi, so "7,5" becomes 7.5.
					decimal __ilosc_na_stanie = decimal.Parse(split[1].Replace(',', '.'), nfi);
					cmd2.Parameters["aid"].Value = artikel_id;
					ds = new DataSet();
					new PgSqlDataAdapter(cmd2).Fill(ds);
					// znacznik_sort is 0 when bit 4 of znacznik is set, so those positions take
					// stock first. Ties are then served from the oldest data_modyfikacji.
					string orderBy = "znacznik_sort, data_modyfikacji";
					DataRow[] rows = ds.Tables[0].Select("", orderBy);
					foreach (DataRow row in rows)
					{
						int poz_id = row["poz_id"].ToInt();
						int kontr_id = row["kontr_id"].ToInt();
						decimal ilosc = row["ilosc"].ToDecimal();
						decimal __cena = row["cena"].ToDecimal();
						int nr_stawki_vat = row["nr_stawki_vat"].ToInt();
						int uzyt_id_poz = row["uzyt_id"].ToInt();
						// The linked id is recorded before the stock check, so a row reached when
						// stock is already zero is still re-summarised later.
						lstIdPowiazanych.Add(row["id_powiazanej"].ToInt());
						decimal ilosc_zam = 0m;
						decimal oryg_ilosc = ilosc;
						string nrCyvedor = row["nr_cyvedor"].ToString();
						// Once stock is used up, the remaining rows for this article are skipped
						// and the next article is processed.
						if (__ilosc_na_stanie == decimal.Zero)
						{
							break;
						}
						// Worked example: stock 5 and waiting rows of 3 and 4. The first row takes
						// 3 and is deleted. The second takes 2, keeps 2, and history records
						// "ilosc=2|4". Any further row hits the zero-stock break.
						if (ilosc <= __ilosc_na_stanie)
						{
							ilosc_zam = ilosc;
							ilosc = 0m;
						}
						else
						{
							ilosc_zam = __ilosc_na_stanie;
							ilosc -= __ilosc_na_stanie;
						}
						__ilosc_na_stanie -= ilosc_zam;
						int poz_id_oczek = row["poz_id_oczek"].ToInt();
						// The order refers to the position in poz_id_oczek rather than the waiting
						// position itself, and carries the waiting position's own user id.
						CLZamowienie __zam = new CLZamowienie
						{
							NrCyvedor = nrCyvedor,
							IloscZamawiana = ilosc_zam,
							PozId = poz_id_oczek,
							LoginId = uzyt_id_poz
						};
						List<CLZamowienie> clZamowieniesl;
						if (!dicZamowienia.ContainsKey(kontr_id))
						{
							clZamowieniesl = new List<CLZamowienie>();
							dicZamowienia.Add(kontr_id, clZamowieniesl);
						}
						else
						{
							clZamowieniesl = dicZamowienia[kontr_id];
						}
						clZamowieniesl.Add(__zam);

						// A row that keeps some quantity is updated with its new quantity and VAT.
						// A fully covered row is deleted through UsunPozycjeOczek.
						if (ilosc != decimal.Zero)
						{
							AktualizujIloscOczek(poz_id, __cena, ilosc, nr_magazynu, nr_stawki_vat, conn);
							AktualizujIloscOczek(poz_id, __cena, ilosc, nr_magazynu, nr_stawki_vat, conn);
							if (oryg_ilosc != ilosc)
							{
								List<string> lstZmiany = new List<string>();
								lstZmiany.Add("ilosc=" + ilosc + "|" + oryg_ilosc);
								svHistoria.ZapiszWHistorii(uzyt_id_poz, "POZYCJA", poz_id, lstZmiany);
							}
						}
						else
						{
							UsunPozycjeOczek(poz_id, conn);
						}
					}
				}
				// Each linked document is summarised once per entry in the list, so a document
				// linked from several rows is summarised several times.
				foreach (int item in lstIdPowiazanych)
				{
					new SVSprzedaz().PodsumujDokument(item, true, sposob_podsumowania, uzyt_id, conn);
				}
				foreach (KeyValuePair<int, List<CLZamowienie>> res in dicZamowienia)
				{
					int key = res.Key;
					// A result of -1 means the contractor has no technical branch, and no MM is
					// prepared for it.
					int filiaTechnicznaKontrahenta = svUzyt.ZwrocFilieKontrahentaTechnicznego(key, conn);
					if (filiaTechnicznaKontrahenta != -1)
					{
						int glownyMagazyn = svMag.ZwrocGlownyMagazynFilii(filia_id, conn);
						int NrMagazynuTechnicznej = svMag.ZwrocGlownyMagazynFilii(filiaTechnicznaKontrahenta, conn);
						mmb.UtworzMMPrzygotowanie(conn, glownyMagazyn, NrMagazynuTechnicznej, filia_id, filiaTechnicznaKontrahenta, key, res.Value, juzZarezerwowane: true, 0);

						svSpr.CheckRegensInReservationsAndHandleUnattached(conn, glownyMagazyn, NrMagazynuTechnicznej, res.Value, key);

						// Every order is expected to have received an MM position id (PozIdMM)
						// from the MM preparation. A missing one aborts the whole analysis with an
						// exception.
						foreach (var clZamowienie in res.Value)
						{
							if (clZamowienie.PozIdMM > 0)
							{
								svSpr.PolaczPozycjeMMOczek(conn, clZamowienie.PozId, clZamowienie.PozIdMM);
							}
							else
							{
								throw new Exception("Błąd filii nadrzędnych - nie założył się dokument MM");
							}
						}
					}
				}
			}
			catch (Exception __ex)
			{
				SVLog svLog = new SVLog();
				svLog.ZapiszBlad("AnalizujDokumentyOczekujaceTylkoPowiazane", "dokmag_id = " + dokmag_id, __ex);
				throw;
			}
		}
		/// <summary>
		/// Rebuilds reservations from listaRezerwacji, which is keyed by contractor, then by
		/// "symbol|currency number", and holds pipe-delimited records of at least 21 fields. Each
		/// record becomes a new position on an existing or newly created document. The method
		/// returns the new position ids in processing order.
		/// </summary>
		private int[] RezerwujTowarNaMagazynieZOczek(Dictionary<int, Dictionary<string, List<string>>> listaRezerwacji, int nr_magazynu, int uzyt_id, int sposob_podsumowania, int filia_id, PgSqlConnection conn)
		{
			SVKontrahent svKont = new SVKontrahent();
			SVDokument svDok = new SVDokument();
			SVPozycje svPoz = new SVPozycje();
			SVSprzedaz svSpr = new SVSprzedaz();
			SVCeny svCeny = new SVCeny();
			SVArtykul svArt = new SVArtykul();
			SVKursyWalut svKW = new SVKursyWalut();
			SVHistoria sVHistoria = new SVHistoria();
			List<int> lstResult = new List<int>();
			string symbol_waluty = "";
			decimal kurs_ndetal = 1m;
			int nrWalutyDomyślnej = svKW.ZwrocWaluteDomyslna(conn);
			foreach (int kontr_id in listaRezerwacji.Keys)
			{
				foreach (string nrWalutyWSymbol in listaRezerwacji[kontr_id].Keys)
				{
					string[] split = nrWalutyWSymbol.Split(new char[1] { '|' });
					symbol_waluty = split[0];
					// If the currency number does not parse, nr_waluty stays 0. Both that case and
					// the default currency use an exchange rate of 1.
					if (int.TryParse(split[1], out int nr_waluty) && nr_waluty != nrWalutyDomyślnej)
					{
						kurs_ndetal = svCeny.ZwrocKursEksportowyDlaWaluty(nr_waluty, conn);
					}
					else
					{
						kurs_ndetal = 1m;
					}
					char wpisWzorzec = 'T';
					char wpisIndywidualny = 'N';
					// A non-empty currency symbol sets wpisIndywidualny to 'T' on any document
					// created for this group.
					if (symbol_waluty != "")
					{
						wpisIndywidualny = 'T';
					}
					// These two flags are only ever set to true inside the record loop. Once one
					// record sets them, they stay on for the rest of that currency group.
					bool ustawOdblokNaCalyDzien = false;
					bool ustawManualne = false;
					int utworzono_dok_mag_id = 0;
					bool maOdbiorOsobisty = svDok.CzyKontrahentMaOdbiorOsobisty(conn, kontr_id);
					foreach (string rez_towar in listaRezerwacji[kontr_id][nrWalutyWSymbol])
					{
						string[] split2 = rez_towar.Split(new char[1] { '|' });
						int artTowar_id = int.Parse(split2[0]);
						decimal ilosc_zam = decimal.Parse(split2[5]);
						decimal cena = decimal.Parse(split2[2]);
						int stawka_vat = int.Parse(split2[3]);
						_ = svCeny.ZwrocStawkiVATSl()[stawka_vat];
						decimal rabat = decimal.Parse(split2[4]);
						char docelowo = split2[7][0];
						int dokElastyczny = int.Parse(split2[11]);
						int czyWyslacPraktiker = int.Parse(split2[9]);
						// Field 10 holds DateTime ticks, and that time is written later as the
						// position's data_modyfikacji.
						DateTime dtPraktiker = new DateTime(long.Parse(split2[10]));
						int res_id = int.Parse(split2[8]);
						int blokada_id = int.Parse(split2[12]);
						string czyNiezwracalny = split2[13];
						int history_id_blokada = int.Parse(split2[14]);
						int history_id_pozycja = int.Parse(split2[15]);
						if (int.Parse(split2[16]) == 1)
						{
							ustawOdblokNaCalyDzien = true;
						}
						if (int.Parse(split2[17]) == 1)
						{
							ustawManualne = true;
						}
						decimal iloscNaStanie = SelroTro.Ogolne.PBExtensions.ToDecimal(split2[18]);
						int dokmag_id = SelroTro.Ogolne.PBExtensions.ToInt(split2[19]);
						string zmienionanazwa = split2[20].ToString();
						// A document id that no longer exists is treated like -1. A new document
						// is then created for this record, so records are not merged onto one new
						// document.
						if (dokmag_id != -1 && !SprawdzCzyIstniejeDokMag(conn, dokmag_id))
						{
							dokmag_id = -1;
						}
						if (dokmag_id == -1)
						{
							string numer = PobierzNumer('X', filia_id, conn);
							utworzono_dok_mag_id = svDok.UtworzNowyDokumentMag('X', 'Z', numer, symbol_waluty, wpisIndywidualny, uzyt_id, kurs_ndetal, kontr_id, 0m, 0m, nr_waluty, nr_magazynu, "", 0, "", 'N', 'N', 0m, filia_id, "", ZnacznikDokMag.BRAK, wpisWzorzec, conn);
							DokumentMagazynowyService dokumentMagazynowyService = new DokumentMagazynowyService(new WarehouseDocumentRepository(conn), new DatabaseTimeProvider(conn));
							dokumentMagazynowyService.ZaktualizujInformacjeDotyczaceOdbioruOsobistego(utworzono_dok_mag_id, maOdbiorOsobisty);
						}
						else
						{
							utworzono_dok_mag_id = dokmag_id;
						}
						int nowaPozycja = svPoz.UtworzNowaPozycje(utworzono_dok_mag_id, artTowar_id, -1, ilosc_zam, ilosc_zam, cena, stawka_vat, rabat, split2[6][0], -1m, DateTime.MinValue, -1, dokElastyczny, uzyt_id, -1, 'O', docelowo, split2[1], 'W', nr_magazynu, 0, 0m, symbol_waluty, 0m, 0m, 0m, iloscNaStanie, conn);
						if (zmienionanazwa == "T")
						{
							svSpr.OznaczZmianaNazwyNaPozycji(nowaPozycja, conn);
						}
						List<string> lstZmiany = new List<string>();
						lstZmiany.Add("Status=ZŁOŻONA|OCZEKUJĄCA");
						sVHistoria.ZapiszWHistorii(uzyt_id, "POZYCJA", nowaPozycja, lstZmiany);
						lstResult.Add(nowaPozycja);
						if (history_id_blokada > 0)
						{
							// Existing history entries recorded under history_id_blokada are moved
							// to the new position id.
							sVHistoria.ZmienID_WHistorii("POZYCJA", history_id_blokada, nowaPozycja, conn);
						}
						if (history_id_pozycja > 0)
						{
							PrzypiszPozIdOrg(nowaPozycja, history_id_pozycja, conn);
						}
						if (czyWyslacPraktiker == 1)
						{
							OznaczPozycjeInternet(nowaPozycja, conn);
						}
						int znacznik = 64;
						// Adds 64 to the position flags and stamps the modification time taken
						// from field 10.
						PgSqlCommand cmdDtMod = new PgSqlCommand("update pozycja set data_modyfikacji=:datamod, znacznik=(znacznik+" + znacznik + ") where poz_id=:pid", conn);
						cmdDtMod.Parameters.AddWithValue("datamod", dtPraktiker);
						cmdDtMod.Parameters.AddWithValue("pid", nowaPozycja);
						cmdDtMod.ExecuteNonQuery();
						// A positive res_id is an article to reserve in this warehouse. Its retail
						// price is converted for the currency, and the first '|' field of the
						// first returned line is saved as the reg id on the position.
						if (res_id > 0)
						{
							DataRow artRow = svArt.ZaladujArtykulArtId(res_id, conn);
							ExchangeRates rates = new ExchangeRates(new ProductPrefixRates(svCeny.ZwrocPrzelicznikiPrefiks(conn)), new ExportExchangeRates(svCeny.ZwrocKursyExportoweDlaWalutySl(conn)), new RetailExchangeRates(svCeny.ZwrocKursyDetaliczneDlaWalutySl(conn)), svKW.ZwrocWaluteDomyslna(conn));
							decimal cena_zbytu = RetailPrice.From(new ArticleExchangeParams((int)decimal.Parse(artRow["nr_waluty_zbytu"].ToString()), decimal.Parse(artRow["podstawowa_cena_zbytu"].ToString()), artRow["prefiks"].ToString()), rates, nr_waluty).ValueInPLN;
							int resResult = int.Parse(svSpr.RezerwacjaArtykuluNaMagazynie(res_id, nr_magazynu, ilosc_zam, check_reg: false, force_issue: false, kontr_id, cena_zbytu, 0m, utworzono_dok_mag_id, nr_waluty, 0m, 'T', dokElastyczny, docelowo, artRow["nazwa"].ToString(), filia_id, symbol_waluty, sposob_podsumowania, true, 0, false, false, 0m, false, conn, -1m, null)[0].Split(new char[1] { '|' })[0]);
							svSpr.OznaczRegIdNaPozycji(nowaPozycja, resResult, conn);
						}
						if (czyNiezwracalny == "T")
						{
							svPoz.OznaczPozycjeNiezwracalny(nowaPozycja, conn);
						}
						// The all-day unblock is applied only if the contractor's check in
						// SprawdzOdblokZablokCzas also passes.
						if (ustawOdblokNaCalyDzien && svKont.SprawdzOdblokZablokCzas(kontr_id, filia_id, conn))
						{
							svSpr.UstawOdblokCzasoweNaRezerwacji(utworzono_dok_mag_id, conn);
						}
						if (ustawManualne)
						{
							// Sets bit 2048 in the document flags without touching the other bits,
							// so several such records on one document leave it set only once.
							new PgSqlCommand("update dokument_mag set znacznik_mag=((znacznik_mag+" + 2048 + ")-(znacznik_mag & " + 2048 + ")) where dokmag_id=" + utworzono_dok_mag_id, conn).ExecuteNonQuery();
						}
						// Summary, attachment analysis and the creator update run after every
						// record, so a document holding several records is recalculated each time.
						svSpr.PodsumujDokument(utworzono_dok_mag_id, true, sposob_podsumowania, uzyt_id, conn);
						svPoz.AnalizujPodpieciePozycji(utworzono_dok_mag_id, 0, conn);
						UstawUtworzylIDNaRZ(utworzono_dok_mag_id, conn);
					}
				}
			}
			return lstResult.ToArray();
		}
		/// <summary>
		/// Returns the contractor ids from DOSTAWCA_ONLINE for the given branch where both
		/// pobierz_dokumenty and AKTYWNY are 'T'. The connection is opened here and disposed when
		/// the method returns, while the filled table stays usable.
		/// </summary>
		public DataTable ZwrocDokumentyPzD(int kontr_id, int filia_id)
		{
			string sql = @"SELECT dd.kontr_ID
											FROM DOSTAWCA_ONLINE dd
											WHERE dd.pobierz_dokumenty='T' and dd.AKTYWNY='T' and dd.filia_id=" + filia_id;
			using PgSqlConnection conn = GetConnectionPostG();
			DataSet ds = new DataSet();
			new PgSqlDataAdapter(new PgSqlCommand(sql, conn)).Fill(ds);
			return ds.Tables[0];
		}
		/// <summary>
		/// Filters the branch's PzD documents down to one contractor. When both flags are set,
		/// commission deliveries win. When neither is set, null is returned rather than an empty
		/// array.
		/// </summary>
		public ClDokumentyPzdNaglowek[] GetUncheckedPzDDocumentsPerUser(int contractorId, int branchId, bool showOnlyComissionDelivery, bool showOnlyNormalDelivery)
		{

			IEnumerable<ClDokumentyPzdNaglowek> docToDelivery = new SVMagazyn().ZwrocDokumentyPzDdoRozlozenia(branchId).Where(x => x.KontrId == contractorId);

			if (showOnlyComissionDelivery)
			{
				return docToDelivery.Where(x => x.Komis).ToArray();
			}
			if (showOnlyNormalDelivery)
			{
				return docToDelivery.Where(x => x.Komis != true).ToArray();

			}
			return null;
		}
		/// <summary>
		/// Returns true when at least one dokument_mag row has the given id.
		/// </summary>
		private bool SprawdzCzyIstniejeDokMag(PgSqlConnection polaczenie, int dokmagId)
		{
			using (PgSqlCommand cmd = new PgSqlCommand("SELECT 1 FROM dokument_mag where dokmag_Id = :dokmagId", polaczenie))
			{
				cmd.Parameters.Add("dokmagId", dokmagId);
				using (PgSqlDataReader toRead = cmd.ExecuteReader())
				{
					return toRead.Read();
				}
			}
		}
		/// <summary>
		/// Sets utworzyl_id to the user who owns the most positions on the document. Ties follow
		/// whatever order the database returns, and a document with no positions is left unchanged.
		/// </summary>
		private void UstawUtworzylIDNaRZ(int dokmag_id, PgSqlConnection conn)
		{
			PgSqlCommand cmd = new PgSqlCommand("select uzyt_id, count(*) from pozycja where dokmag_id=" + dokmag_id + " group by uzyt_id order by 2 desc", conn);
			PgSqlDataReader dr = cmd.ExecuteReader();
			if (dr.Read())
			{
				int uzyt_id = (int)dr.GetDecimal(0);
				// The reader is closed on both branches, and before the update is sent, so the
				// shared connection is free for later commands.
				dr.Close();
				cmd = new PgSqlCommand("update dokument_mag set utworzyl_id=" + uzyt_id + " where dokmag_id=" + dokmag_id, conn);
				cmd.ExecuteNonQuery();
			}
			else
			{
				dr.Close();
			}
		}
		private void OznaczPozycjeInternet(int poz_id, PgSqlConnection conn)
		{
			// (znacznik + 4) - (znacznik & 4) sets bit 4 and leaves the other bits alone. For
			// example, 1 becomes 5 and 5 stays 5.
			PgSqlCommand cmd = new PgSqlCommand("update pozycja set znacznik=((znacznik+" + 4 + ")-(znacznik & " + 4 + ")) where poz_id=:pid", conn);
			cmd.Parameters.AddWithValue("pid", poz_id);
			cmd.ExecuteNonQuery();
		}
		/// <summary>
		/// Deletes a waiting position in three steps: its notes, then the poz_id_oczek references
		/// in other positions that point to it, then the row itself. No row is left referring to
		/// the removed id.
		/// </summary>
		private void UsunPozycjeOczek(int pozoczek_id, PgSqlConnection conn)
		{
			try
			{
				PgSqlCommand cmdDelUwagiOczek1 = new PgSqlCommand("delete from pozycja_uwagi where poz_id = :pid", conn);
				cmdDelUwagiOczek1.Parameters.AddWithValue("pid", pozoczek_id);
				cmdDelUwagiOczek1.ExecuteNonQuery();
				PgSqlCommand cmdDelUwagiOczek2 = new PgSqlCommand("update pozycja set poz_id_oczek = null where poz_id_oczek = :pid", conn);
				cmdDelUwagiOczek2.Parameters.AddWithValue("pid", pozoczek_id);
				cmdDelUwagiOczek2.ExecuteNonQuery();
				PgSqlCommand cmdDelOczek = new PgSqlCommand("delete from pozycja where poz_id = :pid", conn);
				cmdDelOczek.Parameters.AddWithValue("pid", pozoczek_id);
				cmdDelOczek.ExecuteNonQuery();
			}
			catch (Exception __ex)
			{
				SVLog svLog = new SVLog();
				svLog.ZapiszBlad("UsunPozycjeOczek", "pozoczek_id = " + pozoczek_id, __ex);
				throw;
			}
		}
		/// <summary>
		/// Sets a waiting position's quantity and recomputes its VAT as price × quantity × rate /
		/// 100. For example, a price of 10, quantity 3 and rate 23 give 6.9. Errors are logged with
		/// the position id and rethrown.
		/// </summary>
		private void AktualizujIloscOczek(int pozoczek_id, decimal cena, decimal iloscOczek, int nr_magazynu, int nr_Vat, PgSqlConnection conn)
		{
			try
			{
				SVCeny svceny = new SVCeny();
				decimal wartosc_vat = cena * iloscOczek * svceny.ZwrocStawkiVATSl()[nr_Vat] / 100m;
				PgSqlCommand cmd = new PgSqlCommand("update pozycja set ilosc = :il,wartosc_vat = :vat where poz_id = :pid", conn);
				cmd.Parameters.AddWithValue("il", iloscOczek);
				cmd.Parameters.AddWithValue("vat", wartosc_vat);
				cmd.Parameters.AddWithValue("pid", pozoczek_id);
				cmd.ExecuteNonQuery();
			}
			catch (Exception __ex)
			{
				SVLog svLog = new SVLog();
				svLog.ZapiszBlad("AktualizujIloscOczek", "pozoczek_id = " + pozoczek_id, __ex);
				throw;
			}
		}
	}
}
