/*
 * Edits positions (pozycja rows) of sales and warehouse documents and the deposit-note entries
 * tied to them, through Devart's PostgreSQL provider. UpdatePozycjiNaWz reads a position with its
 * article and warehouse document. When the quantity changes it splits the difference into a new
 * position, marks deposit-note entries, releases reservations, records a return and updates
 * location returns; otherwise it rewrites price, VAT, discount, name and flags and logs the
 * changes to history. It then re-summarizes both documents and saves the margin. It works on the
 * caller's connection and opens no transaction, whereas UpdatePozycjiNaProformiePlus and the two
 * Correct methods open their own connection and transaction, log errors and return false or null
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne;
using SelroTro.MotoCls;
using SelroTro.Ogolne.Exceptions;
using SelroTro.Ogolne.Dto.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.MotoDB.Sprzedaz.Services;

namespace SelroTro.MotoDB
{
	public partial class SVPozycje : SVDBManager, IPersistEntrySourceOfSale
	{
		/// <summary>
		/// Returns 0 on every path except a full deletion, which returns SkasujPozycjeWZ's result.
		/// When do_skasowania_reg is above zero, the ilosc argument is ignored and becomes the
		/// stored quantity minus that amount. The recursive call for the linked position uses this
		/// to shrink it by the same difference.
		/// </summary>
		public int UpdatePozycjiNaWz(int poz_id, decimal cena, decimal vat, decimal rabat, decimal ilosc, string nazwa, char sztywna_cena, char docelowo, int uzyt_id, int sposob_podsumowania, int filia_id, bool analizuj_oczekujace, bool tylko_ilosc, decimal do_skasowania_reg, bool automat, bool sprawdzSkanMagazyn, out LokalizacjaZwroty[] lokalizacjaZwrot, PgSqlConnection conn)
		{
			// Assigned first so the out parameter is set even on the early deletion return, where
			// it stays null.
			lokalizacjaZwrot = null;
			var listaLokalizacjaZwrotow = new List<LokalizacjaZwroty>();
			SVSprzedaz SVSpr = new SVSprzedaz();
			// The inner join means the position must exist and have both an article and a
			// warehouse document; otherwise Rows[0] has no row. poz_id_pz and ilosc_zeskanowana
			// are coalesced to 0 so the later ToInt/ToDecimal calls get numbers.
			PgSqlDataAdapter dt = new PgSqlDataAdapter(@"select p.nr_magazynu_poz,
															p.ilosc,
															p.zrodlo,
															p.doksp_id,
															p.dokmag_id,
															p.art_id,
															p.nr_stawki_vat,
															p.cena, 
															p.wartosc_vat, 
															p.rabat_procentowy, 
															p.zmieniona_nazwa, 
															p.sztywna_cena, 
															p.uzyt_id,
															p.docelowo, 
															a.rodzaj, 
															p.reg_id,
															dm.znacznik_mag,
															dm.kontr_id,
															coalesce(p.poz_id_pz, 0) as poz_id_pz,
															coalesce(p.ilosc_zeskanowana, 0) as ilosc_zeskanowana,
															a.prefiks_indeks
																	from pozycja p, artykul a, dokument_mag dm
																		where dm.dokmag_id=p.dokmag_id and p.art_id=a.art_id and poz_id=" + poz_id.ToString(), conn);
			DataSet ds = new DataSet();
			dt.Fill(ds);
			DataRow dr = ds.Tables[0].Rows[0];

			// Example: stored quantity 10 and do_skasowania_reg 3 give ilosc 7, so roznica_ilosci
			// below is 3.
			if (do_skasowania_reg > 0)
			{
				ilosc = decimal.Parse(dr["ilosc"].ToString()) - do_skasowania_reg;
			}

			int nr_mag_poz = int.Parse(dr["nr_magazynu_poz"].ToString());
			// Positive when the quantity drops, e.g. 10 stored and 7 requested gives 3. This value
			// becomes the new position's quantity and the returned amount. An increase gives a
			// negative value.
			decimal roznica_ilosci = decimal.Parse(dr["ilosc"].ToString()) - ilosc;

			// -1 means the position has no sales document and skips the sales summary further
			// down.
			int doksp_id = -1;
			string zrodlo = dr["zrodlo"].ToString();
			if (!dr.IsNull("doksp_id"))
			{
				doksp_id = int.Parse(dr["doksp_id"].ToString());
			}

			int dokmag_id = 0;
			if (!dr.IsNull("dokmag_id"))
			{
				dokmag_id = int.Parse(dr["dokmag_id"].ToString());
			}

			bool czy_kontrole = SVSpr.SprawdzKontroleReg(conn);
			int znacznik_mag = dr["znacznik_mag"].ToInt();
			int kontr_id = dr["kontr_id"].ToInt();

			int reg_id = 0;
			// reg_id stays 0 unless SprawdzKontroleReg returns true. A value of 0 disables both
			// the recursive update of the linked position and the copying of docelowo to it.
			if (!dr.IsNull("reg_id") & czy_kontrole)
			{
				reg_id = int.Parse(dr["reg_id"].ToString());
			}

			int art_id = Convert.ToInt32(dr["art_id"]);

			var svi = new SVInne();

			int poz_id_pz = dr["poz_id_pz"].ToInt();
			decimal ilosc_zeskanowana = dr["ilosc_zeskanowana"].ToDecimal();

			string zmieniona_nazwa_old = dr["zmieniona_nazwa"].ToString();

			string modyf = "Z";
			//jeżeli zmieniła ilość w stosunku do starej
			if (roznica_ilosci != 0)
			{
				// A target quantity of zero deletes the whole position and returns at once. The
				// summaries below are skipped, and the location returns from the deletion are not
				// passed back to the caller.
				if (ilosc == 0)
				{
					LokalizacjaZwroty[] wareReturns;
					//skasuj pozycję
					return SVSpr.SkasujPozycjeWZ(new int[] { poz_id }, new int[] { }, dokmag_id, sposob_podsumowania, uzyt_id, filia_id, false, automat, conn, null, out wareReturns);

				}

				//utwórz nową pozycję
				int nowy_poz_id = UtworzNowaPozycje(int.Parse(dr["dokmag_id"].ToString()), art_id, -1, roznica_ilosci, 0,
					cena, int.Parse(dr["nr_stawki_vat"].ToString()), rabat, sztywna_cena, 0, DateTime.MinValue, -1, uzyt_id, 0, 'S', docelowo, nazwa, zrodlo[0], nr_mag_poz, 0, conn);

				//zmodyfikuj ilość na bieżącj i dodaj jej różnicę do nowej
				PgSqlCommand po = new PgSqlCommand(@"update pozycja set ilosc= :ilosc ,ilosc_w_dostawie= :ilosc, znacznik=((znacznik+1) - ((znacznik & 1))) where poz_id= :poz_id", conn);
				// The difference has already gone into a new position on the same warehouse
				// document and storage number, and here the current row is cut to ilosc in both
				// ilosc and ilosc_w_dostawie. The znacznik expression sets bit 1 without
				// double-adding: 4 becomes 5, 5 stays 5.
				po.Parameters.AddRange(new[] {
					new PgSqlParameter(":ilosc", ilosc), 
					new PgSqlParameter(":poz_id", poz_id)
				});
				po.ExecuteNonQuery();

				// Same idempotent bit-set on the new position: bit 1 here, then bit 16 below. For
				// example, 3 becomes 19 and 19 stays 19.
				po = new PgSqlCommand(@"update pozycja set znacznik=((znacznik+" + 1.ToString() + ") - ((znacznik & " + 1.ToString() + ")))\r\n" +
										@" where poz_id=" + nowy_poz_id.ToString(), conn);
				po.ExecuteNonQuery();
				po = new PgSqlCommand(@"update pozycja set znacznik=((znacznik+" + 16.ToString() + ") - ((znacznik & " + 16.ToString() + ")))\r\n" +
										@" where poz_id=" + nowy_poz_id.ToString(), conn);
				po.ExecuteNonQuery();

				// Marks up to (int)roznica_ilosci deposit-note entries as 'S'. The cast truncates,
				// so 2.5 marks 2, and a zero or negative difference marks none.
				UpdatePozycjiNotyKaucyjnej(poz_id, nowy_poz_id, (int)roznica_ilosci, conn);

				// Articles of kind "U" release no reservations. For a kind "Z" set, each component
				// not of kind "U" is released in difference times component quantity, e.g. 3 × 2 =
				// 6. Each entry is written as "art|mag|qty|W|0".
				if (dr["rodzaj"].ToString() != "U")
				{
					var artykulySzuflada = new List<string>();
					if (dr["rodzaj"].ToString() == "Z")
					{
						PgSqlDataReader o = new PgSqlCommand(@"select az.art_id, az.ilosc from 
						artykul_zestaw az, artykul a where az.art_id=a.art_id and a.rodzaj <> 'U' and zest_id=" + dr["art_id"].ToString(), conn).ExecuteReader();
						while (o.Read())
						{
							artykulySzuflada.Add(o.GetValue(o.GetOrdinal("art_id")).ToString() + "|" + nr_mag_poz.ToString() + "|" + (roznica_ilosci * decimal.Parse(o.GetValue(o.GetOrdinal("ilosc")).ToString())).ToString() + "|W|0");
						}
						o.Close();
					}
					else
					{
						// Any other kind releases the article itself, with the same five fields.
						artykulySzuflada.Add(ZbudujStringDoListy(new[] { dr["art_id"].ToString(), nr_mag_poz.ToString(), roznica_ilosci.ToString(), "W", "0" }));

					}
					// usuń rezerwacji przypisane do tych pozycji
					SVSpr.UsunRezerwacjeArtykuluNaMagazynie(artykulySzuflada.ToArray(), uzyt_id, sposob_podsumowania, filia_id, analizuj_oczekujace, conn);
				}

				//zachowaj zwrot na pozycji
				ZapiszZwrotPozycjiWZ(poz_id, roznica_ilosci, uzyt_id, conn);
				//od strony lokalizacji
				if (poz_id_pz != 0)
				{
					// A position linked to a receipt position (poz_id_pz) books the location
					// return against that indicated delivery; the else branch books it against the
					// article's position. Only non-null results are collected for the caller.
					var positionDataSource = new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaDostawaWskazana, poz_id_pz, poz_id);

					var localizationHandler = new Lokalizacje.WarehouseReturnsLocalization(true);
					var zwrot = localizationHandler.UpdateWarehouseReturnsLocalization(positionDataSource, roznica_ilosci, conn, uzyt_id);
					if (zwrot != null)
					{
						listaLokalizacjaZwrotow.Add(zwrot);
					}
				}
				else
				{
					var positionDataSource = new Lokalizacje.PositionDataSource(Lokalizacje.ZrodloDanychPozycji.PozycjaArtykulu, poz_id);

					var localizationHandler = new Lokalizacje.WarehouseReturnsLocalization(true);
					var zwrot = localizationHandler.UpdateWarehouseReturnsLocalization(positionDataSource, roznica_ilosci, conn, uzyt_id);
					if (zwrot != null)
					{
						listaLokalizacjaZwrotow.Add(zwrot);
					}
				}

				if (reg_id > 0)
				{
					LokalizacjaZwroty[] lokalizacjaZwrotyRegulacja;
					// Recursion on the linked position: tylko_ilosc is true and do_skasowania_reg
					// is the difference, so that position's stored quantity drops by the same
					// amount. Its location returns are discarded, and it is deleted if it reaches
					// zero.
					UpdatePozycjiNaWz(reg_id, 0, 0, 0, ilosc, "", 'N', 'N', uzyt_id, sposob_podsumowania, filia_id, false, true, roznica_ilosci, automat, false, out lokalizacjaZwrotyRegulacja, conn);
				}
			}
			else
			{
				// With the quantity unchanged and tylko_ilosc true, nothing is written here, but
				// the summaries below still run.
				if (!tylko_ilosc)
				{
					PgSqlCommand p = new PgSqlCommand(@"update pozycja set cena=:cena, wartosc_vat=:vat, rabat_procentowy=:rabat, 
										zmieniona_nazwa=:nazwa, sztywna_cena=:sc, 
										docelowo=:doc
										where poz_id=:pid", conn);
					p.Parameters.AddWithValue("cena", cena);
					p.Parameters.AddWithValue("vat", vat);
					p.Parameters.AddWithValue("rabat", rabat);
					p.Parameters.AddWithValue("nazwa", nazwa);
					p.Parameters.AddWithValue("pid", poz_id);
					p.Parameters.AddWithValue("sc", sztywna_cena);
					p.Parameters.AddWithValue("doc", docelowo);
					p.ExecuteNonQuery();

					// The name-changed flag is raised only when the new name actually differs from
					// the stored one.
					if (zmieniona_nazwa_old != nazwa)
					{
						PgSqlCommand pnn = new PgSqlCommand("update pozycja set zmien_nazwa_modyf='T'\twhere poz_id=:pid", conn);
						pnn.Parameters.AddWithValue("pid", poz_id);
						pnn.ExecuteNonQuery();
					}

					decimal stara_cena = decimal.Parse(dr["cena"].ToString());
					decimal stary_vat = decimal.Parse(dr["wartosc_vat"].ToString());
					decimal stary_rabat = decimal.Parse(dr["rabat_procentowy"].ToString());
					string stara_stztywnosc = dr["sztywna_cena"].ToString();
					int poprz_user = int.Parse(dr["uzyt_id"].ToString());
					string stary_docelowo = dr["docelowo"].ToString();

					// Each changed field is logged as "field=new|old"; a price change from 10 to
					// 12 gives "cena=12|10". ZapiszWHistorii is called even when the list is
					// empty.
					var lista_zmian = new List<string>();
					if (stara_cena != cena)
					{
						lista_zmian.Add("cena=" + cena.ToString() + "|" + stara_cena.ToString());
					}
					if (stary_vat != vat)
					{
						lista_zmian.Add("wartosc_vat=" + vat.ToString() + "|" + stary_vat.ToString());
					}
					if (stary_rabat != rabat)
					{
						lista_zmian.Add("rabat_procentowy=" + rabat.ToString() + "|" + stary_rabat.ToString());
					}
					if (zmieniona_nazwa_old != nazwa)
					{
						lista_zmian.Add("zmieniona_nazwa=" + nazwa + "|" + zmieniona_nazwa_old);
					}
					// The stored sztywna_cena and docelowo must be non-empty, because their first
					// character is compared with the char arguments.
					if (stara_stztywnosc[0] != sztywna_cena)
					{
						lista_zmian.Add("sztywna_cena=" + sztywna_cena.ToString() + "|" + stara_stztywnosc.ToString());
					}
					if (stary_docelowo[0] != docelowo)
					{
						lista_zmian.Add("docelowo=" + docelowo.ToString() + "|" + stary_docelowo.ToString());
					}

					var SVHis = new SVHistoria();
					SVHis.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista_zmian, conn);

					//dodaj zmianę docelowo do pozycji z korygowanej
					if (reg_id > 0)
					{
						// The linked position receives the same docelowo value so both stay
						// aligned.
						PgSqlCommand po = new PgSqlCommand("update pozycja set docelowo=:doc where poz_id=:rid", conn);
						po.Parameters.AddWithValue("doc", docelowo);
						po.Parameters.AddWithValue("rid", reg_id);
						po.ExecuteNonQuery();
					}

				}
			}


			// The warehouse document is summarized in both branches, before the sales document,
			// and then its position links are analysed.
			if (!dr.IsNull("dokmag_id"))
			{
				SVSpr.PodsumujDokument(int.Parse(dr["dokmag_id"].ToString()), true, sposob_podsumowania, uzyt_id, conn);
				AnalizujPodpieciePozycji(int.Parse(dr["dokmag_id"].ToString()), 0, conn);
			}

			// Set before the early return below so the caller still receives the collected
			// location returns.
			lokalizacjaZwrot = listaLokalizacjaZwrotow.ToArray();

			modyf = "Z";

			if (doksp_id != -1)
			{
				SVSpr.PodsumujDokument(int.Parse(dr["doksp_id"].ToString()), false, sposob_podsumowania, uzyt_id, conn);

				// The status is read after the sales summary. When it is "W", the method returns
				// before analysing that document's position links and before saving the margin.
				var statusDokumentu = DajStatusDokumentu(conn, doksp_id);
				if (statusDokumentu == "W")
					return 0;

				AnalizujPodpieciePozycji(0, int.Parse(dr["doksp_id"].ToString()), conn);

			}



			// modyf is "Z" on every path that reaches here, so the margin is saved whenever the
			// early return above is not taken.
			if (modyf == "Z")
			{
				SVSpr.ZapiszMarzeNaPozycji(poz_id, conn);
			}
			return 0;
		}

		/// <summary>
		/// Returns "" when there is no row or the status is NULL; otherwise the value is cast
		/// straight to string.
		/// </summary>
		private string DajStatusDokumentu(PgSqlConnection iPolanczenie, int iDoksp_id)
		{
			var polecenie = new PgSqlCommand(@"SELECT status FROM dokument_sp WHERE doksp_id = :doksp_id", iPolanczenie);
			polecenie.Parameters.AddWithValue("doksp_id", iDoksp_id);
			var wynik = polecenie.ExecuteScalar();
			if (wynik == null || wynik == DBNull.Value)
			{
				return "";
			}
			return (string)wynik;
		}

		/// <summary>
		/// Entries are ordered by status descending, so in text order 'W' entries come before 'S'.
		/// The first ile_skasowac of them are marked 'S', and the loop stops once the counter
		/// passes that limit.
		/// </summary>
		private void UpdatePozycjiNotyKaucyjnej(int poz_id, int poz_id_skas, int ile_skasowac, PgSqlConnection conn)
		{
			PgSqlCommand k = new PgSqlCommand(@"select nota_poz_id from nota_pozycja where poz_id=" + poz_id.ToString() + " order by status desc", conn);
			DataSet dsk = new DataSet();
			new PgSqlDataAdapter(k).Fill(dsk);
			k = new PgSqlCommand(@"update nota_pozycja set status='S' where nota_poz_id=:npid", conn);
			// One command is prepared and reused, with only the parameter value changing for each
			// row.
			k.Parameters.Add("npid", PgSqlType.Int);
			int licznik = 0;
			foreach (DataRow dnk in dsk.Tables[0].Rows)
			{
				licznik++;
				if (licznik > ile_skasowac)
				{
					return;
				}
				k.Parameters["npid"].Value = dnk["nota_poz_id"];
				k.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Opens its own connection and returns the 'W' deposit-note entries of every position on
		/// the warehouse document. The filled DataTable holds its own copy of the rows, so it stays
		/// readable after the connection is disposed.
		/// </summary>
		public DataTable ZaladujPozycjeKaucji(int dokmag_id)
		{
			using (PgSqlConnection conn = base.GetConnectionPostG()) {
				PgSqlDataAdapter dt = new PgSqlDataAdapter(@"select np.* from nota_pozycja np, pozycja p where
													np.poz_id=p.poz_id and np.status='W' and p.dokmag_id=" + dokmag_id.ToString(), conn);
				DataSet ds = new DataSet();
				dt.Fill(ds);
				return ds.Tables[0];
			}
		}

		/// <summary>
		/// Records the returned quantity with the local time from DateTime.Now. It runs on the
		/// caller's connection and commits nothing itself.
		/// </summary>
		internal void ZapiszZwrotPozycjiWZ(int poz_id, decimal ilosc, int uzyt_id, PgSqlConnection conn)
		{
			var polecenie = new PgSqlCommand(@"insert into pozycja_wz_zwrot(poz_id, ilosc_zwracana, uzyt_id, data)
								values (:poz_id, :ilosc, :uzyt, :data)", conn);
			polecenie.Parameters.AddWithValue("poz_id", poz_id);
			polecenie.Parameters.AddWithValue("ilosc", ilosc);
			polecenie.Parameters.AddWithValue("uzyt", uzyt_id);
			polecenie.Parameters.AddWithValue("data", DateTime.Now);
			polecenie.ExecuteNonQuery();
		}

		/// <summary>
		/// Unlike UpdatePozycjiNaWz, the quantity is written directly, with no split, reservations
		/// or location returns. Any exception rolls back, is logged with the position id, and
		/// returns false; success commits and returns true.
		/// </summary>
		public bool UpdatePozycjiNaProformiePlus(int poz_id, decimal cena, decimal vat, decimal rabat, decimal ilosc, string nazwa, int uzyt_id, int sposob_podsumowania, int filia_id, char sztywna_cena)
		{
			using (PgSqlConnection conn = base.GetConnectionPostG()) {
				PgSqlTransaction trans = conn.BeginTransaction();
				try {

					SVSprzedaz SVSpr = new SVSprzedaz();
					PgSqlDataAdapter dt = new PgSqlDataAdapter(@"select *  from pozycja p
															where poz_id=" + poz_id.ToString(), conn);
					DataSet ds = new DataSet();
					dt.Fill(ds);
					DataRow dr = ds.Tables[0].Rows[0];

					int nr_mag_poz = int.Parse(dr["nr_magazynu_poz"].ToString());
					// The stored doksp_id is parsed without a null check, so the position must
					// belong to a sales document.
					int doksp_id = int.Parse(dr["doksp_id"].ToString());
					PgSqlCommand ku = new PgSqlCommand(@"update pozycja set cena=:cena, wartosc_vat=:vat, rabat_procentowy=:rabat, 
										zmieniona_nazwa=:nazwa, ilosc=:ilosc, sztywna_cena=:sztywna 
										where poz_id=:pid", conn);
					ku.Parameters.AddWithValue("cena", cena);
					ku.Parameters.AddWithValue("vat", vat);
					ku.Parameters.AddWithValue("rabat", rabat);
					ku.Parameters.AddWithValue("nazwa", nazwa);
					ku.Parameters.AddWithValue("pid", poz_id);
					ku.Parameters.AddWithValue("ilosc", ilosc);
					ku.Parameters.AddWithValue("sztywna", sztywna_cena);
					ku.ExecuteNonQuery();

					decimal stara_cena = decimal.Parse(dr["cena"].ToString());
					decimal stary_rabat = decimal.Parse(dr["rabat_procentowy"].ToString());
					decimal stara_ilosc = decimal.Parse(dr["ilosc"].ToString());
					string stara_nazwa = dr["zmieniona_nazwa"].ToString();
					int poprz_user = int.Parse(dr["uzyt_id"].ToString());
					// The stored value must be non-empty, because its first character is taken.
					char stara_sztywnosc = dr["sztywna_cena"].ToString()[0];


					var lista_zmian = new List<string>();
					if (stara_cena != cena)
					{
						lista_zmian.Add("cena=" + cena.ToString() + "|" + stara_cena.ToString());
					}
					if (ilosc != stara_ilosc)
					{
						lista_zmian.Add("ilosc=" + ilosc.ToString() + "|" + stara_ilosc.ToString());
					}
					if (stary_rabat != rabat)
					{
						lista_zmian.Add("rabat_procentowy=" + rabat.ToString() + "|" + stary_rabat.ToString());
					}
					if (stara_nazwa != nazwa)
					{
						lista_zmian.Add("zmieniona_nazwa=" + nazwa + "|" + stara_nazwa);
					}
					if (stara_sztywnosc != sztywna_cena)
					{
						lista_zmian.Add("sztywna_cena=" + sztywna_cena.ToString() + "|" + stara_sztywnosc.ToString());
					}

					// Uses the same "field=new|old" history format as UpdatePozycjiNaWz, here with
					// quantity included.
					var SVHis = new SVHistoria();
					SVHis.ZapiszWHistorii(uzyt_id, "POZYCJA", poz_id, lista_zmian, conn);

					SVSpr.PodsumujDokument(doksp_id, false, sposob_podsumowania, uzyt_id, conn);
					trans.Commit();
					return true;
				}
				catch (Exception err1) {
					trans.Rollback();
					var svl = new SVLog();
					svl.ZapiszBlad("UpdatePozycjiNaProformiePlus", "poz_id=" + poz_id.ToString(), err1);
					return false;
				}
			}
		}

		/// <summary>
		/// Delegates to CorrectionService, passing this object as the entry source. Commit happens
		/// only after a successful result. On any exception the error is logged with all arguments,
		/// the transaction is disposed without Commit, and null is returned.
		/// </summary>
		public EntryCorrectionDto CorrectEntryQuantity(int correctionDocumentId, int correctedDocumentId, int correctedEntryId, decimal quantity, bool recalculateExchangeRate, ICurrentUserProvider currentUserProvider)
		{
			using (var connection = base.GetConnectionPostG())
			using (var transaction = connection.BeginTransaction())
			{
				try
				{
					var correctionService = new CorrectionService(new SVDokument(), currentUserProvider, this, connection);
					var entryCorrectionDto = correctionService
							.CorrectEntryQuantity(correctionDocumentId, correctedDocumentId, correctedEntryId,
									quantity, recalculateExchangeRate, true);
					transaction.Commit();
					return entryCorrectionDto;
				}
				catch (Exception error)
				{
					var logger = new SVLog();
					logger.ZapiszBlad("CorrectEntryQuantity", $"correctionDocumentId={correctionDocumentId},correctedDocumentId={correctedDocumentId},correctedEntryId={correctedEntryId},quantity={quantity}", error);
					return null;
				}
			}
		}

		/// <summary>
		/// Same pattern as CorrectEntryQuantity, but for the price.
		/// </summary>
		public EntryCorrectionDto CorrectEntryPrice(int correctionDocumentId, int correctedDocumentId, int correctedEntryId, decimal price, bool recalculateExchangeRate, ICurrentUserProvider currentUserProvider)
		{
			using (var connection = GetConnectionPostG())
			using (var transaction = connection.BeginTransaction())
			{
				try
				{
					var correctionService = new CorrectionService(new SVDokument(), currentUserProvider, this, connection);
					var entryCorrectionDto = correctionService
							.CorrectEntryPrice(correctionDocumentId, correctedDocumentId, correctedEntryId,
									price, recalculateExchangeRate, true);
					transaction.Commit();
					return entryCorrectionDto;
				}
				catch (Exception error)
				{
					var logger = new SVLog();
					logger.ZapiszBlad("CorrectEntryPrice", $"correctionDocumentId={correctionDocumentId},correctedDocumentId={correctedDocumentId},correctedEntryId={correctedEntryId},price={price}", error);
					return null;
				}
			}
		}


		/// <summary>
		/// Opens its own connection for callers that have none and delegates to the overload below.
		/// </summary>
		public bool CzyJestKorekta(int poz_id)
		{
			using (PgSqlConnection conn = base.GetConnectionPostG()) {
				return
					this.CzyJestKorekta(poz_id, conn);
			}
		}

		/// <summary>
		/// True when some position has koryg_id equal to poz_id, i.e. another position corrects
		/// this one. The scalar must be non-empty and equal to "1".
		/// </summary>
		internal bool CzyJestKorekta(int poz_id, PgSqlConnection conn)
		{
			var result =
					new PgSqlCommand($"select 1 from pozycja where koryg_id={poz_id}", conn).ExecuteScalar();
			if (result.IsNotEmpty() && result.ToString() == "1")
				return true;
			return false;
		}
	}
}
