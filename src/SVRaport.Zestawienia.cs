/*
 * Report queries for one partial class, each run over its own PostgreSQL connection from
 * GetConnectionPostG, closed when its using block ends. Each query method builds SQL text from
 * optional filter fragments, binds values as named ':' parameters, fills a DataSet and returns its
 * first table. Some results are reworked in C# afterwards: the sales report reads commission stock
 * per article, and the receivables report runs a second query per customer for days overdue. The
 * purchase report takes raw rows from RaportZestawieniZakupow_Prv and passes them through
 * PrzygotujDaneDoRaportu, which converts currencies and hands each row to a ZakupyIndeksPrefix
 * accumulator.
 */
using Devart.Data.PostgreSql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroTro.Ogolne;

namespace SelroTro.MotoDB
{
	public partial class SVRaport : SVDBManager
	{
		/// <summary>
		/// Returns one row per article in warehouse nr_magazynu with the quantity sold in the date
		/// range. Each enabled flag adds a subquery, and the outer query sums ilosc_sprz across
		/// them. Stock columns come from the magazyn row for that warehouse.
		/// </summary>
		public DataTable ZaladujArtSprzedazDzien(int nr_magazynu, DateTime data_od, DateTime data_do, bool mm, bool wz, bool sp, bool wzNieprzypisane)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				var sql = "";
				// WZ positions whose target is not 'A'. The left join to dokument_sp drops
				// positions whose sales document has status 'W'. A position with no sales document
				// gets a null status, which coalesce turns into 'Z', so it stays in.
				if (wzNieprzypisane)
				{
					sql = @"select a.art_id, prefiks, indeks, a.nazwa,a.rotacja, m.stan_zamawiany as ilosc_zam, a.rodzaj as rodzaj_art, 
										sum(ilosc) as ilosc_sprz, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego, k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz,
										m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, a.ilosc_sprzedazna, 0 as stan_komis 
										 from dokument_mag dm, artykul a left outer join kontrahent k on k.kontr_id=a.id_dostawcy_wiodacego, pozycja p left outer join dokument_sp ds on p.doksp_id = ds.doksp_id, magazyn m
											where dm.dokmag_id=p.dokmag_id and p.art_id=a.art_id and dm.rodzaj='W' and p.status='O' and dm.status<>'S' and dm.docelowo<>'A' /*and p.doksp_id is null*/ and
												dm.data_wystawienia >= :dataod and dm.data_wystawienia < :datado and m.art_id=a.art_id and dm.nr_magazynu=m.nr_magazynu
													and m.nr_magazynu=:nrm and coalesce(ds.status, 'Z')<>'W' 
											group by a.art_id, prefiks, indeks, a.nazwa, m.stan_zamawiany, a.rodzaj, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego,
												k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz, m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, stan_komis ";
				}
				// The same WZ selection as above but without the sales-document join, so the
				// status of a linked sales document plays no part.
				if (wz)
					sql = @"select a.art_id, prefiks, indeks, a.nazwa, a.rotacja, m.stan_zamawiany as ilosc_zam, a.rodzaj as rodzaj_art, 
										sum(ilosc) as ilosc_sprz, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego, k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz,
										m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, a.ilosc_sprzedazna, 0 as stan_komis 
										 from dokument_mag dm, artykul a left outer join kontrahent k on k.kontr_id=a.id_dostawcy_wiodacego, pozycja p, magazyn m
											where dm.dokmag_id=p.dokmag_id and p.art_id=a.art_id and dm.rodzaj='W' and p.status='O' and dm.status<>'S' and dm.docelowo<>'A' /*and p.doksp_id is null*/ and
												dm.data_wystawienia >= :dataod and dm.data_wystawienia < :datado and m.art_id=a.art_id and dm.nr_magazynu=m.nr_magazynu
													and m.nr_magazynu=:nrm
											group by a.art_id, prefiks, indeks, a.nazwa, m.stan_zamawiany, a.rodzaj, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego,
												k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz, m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, stan_komis ";
				// Shifts to a target of 'A' (docelowo = 'A'), the complement of the WZ branches;
				// UNION ALL keeps identical rows, so two sources giving an article the
				// same sum both reach the outer sum.
				if (mm)
				{
					// Adds the separator only when an earlier branch already wrote a query, so the
					// first enabled branch starts the text.
					if (sql != "") sql += " union all ";
					sql += @"select a.art_id, prefiks, indeks, a.nazwa, a.rotacja, m.stan_zamawiany as ilosc_zam, a.rodzaj as rodzaj_art, 
										sum(ilosc) as ilosc_sprz, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego, k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz,
										m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, a.ilosc_sprzedazna, 0 as stan_komis 
										 from dokument_mag dm, artykul a left outer join kontrahent k on k.kontr_id=a.id_dostawcy_wiodacego, pozycja p, magazyn m
											where dm.dokmag_id=p.dokmag_id and p.art_id=a.art_id and dm.rodzaj='W' and p.status='O' and dm.status<>'S' and dm.docelowo='A' and
												dm.data_wystawienia >= :dataod and dm.data_wystawienia < :datado and m.art_id=a.art_id and dm.nr_magazynu=m.nr_magazynu
													and m.nr_magazynu=:nrm 
											group by a.art_id, prefiks, indeks, a.nazwa, m.stan_zamawiany, a.rodzaj, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego,
												k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz, m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, stan_komis ";
				}

				if (sp)
				{
					if (sql != "") sql += " union all ";
					// Sales documents of kinds F, G, R and 5. The warehouse is matched through the
					// position's own nr_magazynu_poz, not through a warehouse document.
					sql += @"select a.art_id, prefiks, indeks, a.nazwa, a.rotacja, m.stan_zamawiany as ilosc_zam, a.rodzaj as rodzaj_art, 
										sum(ilosc) as ilosc_sprz, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego, k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz,
										m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, a.ilosc_sprzedazna, 0 as stan_komis 
										 from dokument_sp ds, artykul a left outer join kontrahent k on k.kontr_id=a.id_dostawcy_wiodacego, pozycja p, magazyn m
											where ds.doksp_id=p.doksp_id and p.art_id=a.art_id and ds.rodzaj in ('F','G','R','5') and p.status='O' and ds.status<>'S' and 
												ds.data_wystawienia >= :dataod and ds.data_wystawienia < :datado  and m.art_id=a.art_id and p.nr_magazynu_poz=m.nr_magazynu
													and m.nr_magazynu=:nrm 
											group by a.art_id, prefiks, indeks, a.nazwa, m.stan_zamawiany, a.rodzaj, m.cena_zakupu_srednia, a.id_dostawcy_wiodacego,
												k.skrot, m.stan_calkowity, m.stan_rezerwacji, m.stan_wz, m.stan_minimalny, m.stan_maksymalny, a.ilosc_w_opakowaniu, stan_komis ";
				}
				// Wraps the union as derived table g and groups it again on every non-summed
				// column. An article found by two branches, for example 3 from WZ and 2 from
				// sales, comes out as one row with 5.
				sql = @"select g.art_id, g.prefiks, g.indeks, g.nazwa,g.rotacja, g.ilosc_zam, g.rodzaj_art, 
										sum(g.ilosc_sprz) as ilosc_sprz, g.cena_zakupu_srednia, g.id_dostawcy_wiodacego, g.skrot, g.stan_calkowity, g.stan_rezerwacji, g.stan_wz,
										g.stan_minimalny, g.stan_maksymalny, g.ilosc_w_opakowaniu, g.ilosc_sprzedazna, g.stan_komis 
						from (" + sql;
				sql += @") g group by
										g.art_id, g.prefiks, g.indeks, g.nazwa,g.rotacja, g.ilosc_zam, g.rodzaj_art, 
										g.cena_zakupu_srednia, g.id_dostawcy_wiodacego, g.skrot, g.stan_calkowity, g.stan_rezerwacji, g.stan_wz, g.stan_minimalny,
										g.stan_maksymalny, g.ilosc_w_opakowaniu, g.ilosc_sprzedazna, g.stan_komis ";
				var cmd = new PgSqlCommand(sql, conn);
				cmd.Parameters.AddWithValue("dataod", data_od.Date);
				// The range is half-open: the start is cut to midnight, and the end becomes
				// midnight after data_do. Any time on the last day is therefore included, and
				// nothing from the following day is.
				cmd.Parameters.AddWithValue("datado", data_do.AddDays(1).Date);
				cmd.Parameters.AddWithValue("nrm", nr_magazynu);
				PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
				DataSet ds = new DataSet();
				da.Fill(ds);
				SVArtykul sv = new SVArtykul();
				// Only for a warehouse that SprawdzCzyKomis reports as commission stock. Each row
				// then gets its own OdczytajStanPzW lookup on the same open connection, one call
				// per article, replacing the constant 0 from the SQL.
				if (SprawdzCzyKomis(nr_magazynu, conn))
				{
					foreach (DataRow row in ds.Tables[0].Rows)
					{
						row["stan_komis"] = sv.OdczytajStanPzW(nr_magazynu, row["art_id"].ToInt(), conn);
					}
					// Marks the overwritten stan_komis values as unchanged, so the returned rows
					// do not read as pending edits.
					ds.AcceptChanges();
				}
				return ds.Tables[0];
			}
		}
	
		/// <summary>
		/// Ages unpaid receivables ('W', not settled 'T') per customer into six buckets and adds
		/// the largest days-overdue figure per customer. kontr_id 0 and nr_obslugi 0 mean no filter
		/// on that field, and a null filia means all branches.
		/// </summary>
		public DataTable ZwrocWierzytelnosciZestawienieRaport(int kontr_id, int[] filia, bool aktywni_wszyscy, int nr_obslugi)
		{
			string filiaId = "";
			string warunek = "";
			DataSet ds = new DataSet();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand cmd = new PgSqlCommand();
				cmd.Connection = conn;
				if (filia != null)
				{
					// Branch ids are inlined into the SQL text as a list. The other filters are
					// bound as parameters.
					string id_filii = ConcatBranchesIdsFor(filia);
					filiaId = $" and sp.filia_id  in ({id_filii}) ";
				}
				if (kontr_id != 0)
				{
					warunek += "  and k.kontr_id = :kontrid ";
					cmd.Parameters.AddWithValue("kontrid", kontr_id);
				}
				// A true aktywni_wszyscy limits the report to customers with aktywny = 'T'. A
				// false value adds no condition.
				if (aktywni_wszyscy != false) warunek += " and k.aktywny='T' ";
				if (nr_obslugi != 0)
				{
					warunek += " and k.nr_obslugi=:obsluga ";
					cmd.Parameters.AddWithValue("obsluga", nr_obslugi);
				}
				// The innermost union reads collective corrections, already in PLN, and sales
				// documents other than 'K', whose amount is converted with kurs (no rate gives 0).
				// Both arms get the same filters. The middle level sums value minus paid per
				// customer and per days past due. For example, 10 days past due lands in p2
				// (8–14), and a future due date (negative days) lands in p0. The outer level adds
				// up the buckets: sumapoterminie covers p1–p5 only, and sumaogolem also includes
				// p0. dni is left as 0 for the loop below.
				var sql = @"select skrot_kontr, nazwisko_imie, sum(p0), sum(p1), sum(p2), sum(p3), sum(p4), sum(p5), 
                                    sum(p1)+sum(p2)+sum(p3)+sum(p4)+sum(p5) as sumapoterminie,
                                    sum(p0)+sum(p1)+sum(p2)+sum(p3)+sum(p4)+sum(p5) as sumaogolem, 0 as dni, fiks, kontr_id
                                    from
                                    (
                                    select kontr_id, skrot_kontr, fiks, nazwisko_imie, round(date(current_date)-date(termin_platnosci),0),
                                        case when round(current_date - date(termin_platnosci), 0) < 1 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p0,
                                        case when round(current_date - date(termin_platnosci), 0) between 1 and 7 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p1,
                                        case when round(current_date - date(termin_platnosci), 0) between 8 and 14 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p2,
                                        case when round(current_date - date(termin_platnosci), 0) between 15 and 30 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p3,
                                        case when round(current_date - date(termin_platnosci), 0) between 31 and 50 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p4,
                                        case when round(current_date - date(termin_platnosci), 0) > 50 then sum(wartosc_pln) - sum(splacona_pln) else 0 end as p5
         
                                    from 
                                    (
                                    select w.kontr_id, sp.termin_platnosci, sp.data_wystawienia, sp.numer,
                                            (coalesce(sp.netto_pln, 0) + coalesce(sp.vat_pln, 0)) as wartosc_pln,
                                            sp.netto + sp.vat, w.splacona, w.splacona_kwota, sw.symbol symbol_wal, 
                                            k.skrot skrot_kontr, k.fiks, sp.vat_pln as vat, w.splacona_kwota_pln as splacona_pln,
                                            u.nazwisko_imie
                                        from wierzytelnosc w,
																						KOREKTA_ZBIORCZA sp
																						left outer join s_waluta sw on sw.nr_waluty = sp.nr_waluty
																						left outer join kontrahent k on k.kontr_id = sp.kontr_id
																						left outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
																						left outer join s_faktor sf on sf.nr_faktora = sp.nr_faktora
																						left outer join uzytkownik u on u.uzyt_id = k.nr_obslugi
                                        where w.typ = 'W' " + filiaId + @"
                                          and sp.ZBIORCZA_ID = w.ZBIORCZA_ID
                                          and w.splacona <> 'T' " + warunek + @"
                                      union all
                                     select w.kontr_id, sp.termin_platnosci, sp.data_wystawienia, sp.numer,
                                            (coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,0) as wartosc_pln,
                                            sp.netto+sp.vat, w.splacona, w.splacona_kwota, sw.symbol symbol_wal, 
                                            k.skrot skrot_kontr, k.fiks, sp.vat as vat, w.splacona_kwota_pln as splacona_pln,
                                            u.nazwisko_imie
                                        from wierzytelnosc w,
																					dokument_sp sp left outer join s_faktor sf on sf.nr_faktora = sp.nr_faktora
																									left outer join s_sposob_platnosci s on s.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
																									left outer join s_waluta sw on sw.nr_waluty = sp.nr_waluty
																									left outer join kontrahent k on k.kontr_id = sp.kontr_id
																									left outer join uzytkownik u on u.uzyt_id = k.nr_obslugi
                                        where w.typ = 'W' and sp.rodzaj <> 'K' " + filiaId + @"
                                          and sp.doksp_id = w.doksp_id 
                                          and w.splacona <> 'T' " + warunek + @"
                                    )     t group by kontr_id,skrot_kontr, fiks, nazwisko_imie, round(date(current_date)-date(termin_platnosci),0)
                                    )   a group by kontr_id,skrot_kontr, nazwisko_imie, fiks";
					
				cmd.CommandText = sql;
				PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
				da.Fill(ds);
				// The days-overdue query reads wierzytelnosc alone, so neither the branch nor the
				// active/service filters of the main query apply to it. coalesce gives 0 when the
				// customer has no matching rows.
				sql = @"select coalesce(max(round(date(current_date)-date(termin_platnosci),0)),0) from wierzytelnosc where kontr_id=:kid and typ='W' and splacona<>'T'";
				var cmdKontr = new PgSqlCommand(sql, conn);
				cmdKontr.Parameters.Add("kid", PgSqlType.Int);
				int nr = 0;
				foreach (DataRow row in ds.Tables[0].Rows)
				{
					nr++;
					string idk = row["kontr_id"].ToString();
					// The same command object is reused for every row, and only the kid value
					// changes between runs.
					cmdKontr.Parameters["kid"].Value = idk;
					int wynik = int.Parse(cmdKontr.ExecuteScalar().ToString());
					// A negative maximum means nothing is overdue yet, so it is shown as 0 days.
					if (wynik < 0) wynik = 0;
					row["dni"] = wynik;
				}
				// Accepts the filled dni values so the table is returned with no pending row
				// changes.
				ds.Tables[0].AcceptChanges();
				return ds.Tables[0];
			}
		}

		/// <summary>
		/// Lists each user's rights for one branch. Direct grants that the user's profile already
		/// gives are left out, so such a right shows up once, as a profile row. Direct rows have
		/// null profile columns.
		/// </summary>
		public DataTable RaportUprawnieniaUzytkownikow(bool TylkoAktywni, int filiaId)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{

				string sql_dod = "";
				if (TylkoAktywni)
				{
					sql_dod += " and blokada_dostepu = 'N'";
				}
				// Raport Uprawnienia uzytkownikow po filii
				PgSqlCommand cmd = new PgSqlCommand(@"select u.nazwisko_imie,u.skrot,upr.kod,uz.nr_uprawnienia,upr.opis,null nr_profilu,null nazwa_profilu
								  from uzytkownik u left outer join u_uprawnienie_uzytkownik uz on u.uzyt_id = uz.uzyt_id, u_s_uprawnienie upr
								 where 
								   upr.nr_uprawnienia = uz.nr_uprawnienia and uz.filia_id =:filiaId " + sql_dod + @"
								   AND NOT EXISTS(
									SELECT 1
												  from
													   u_uprawnienie_profil uu1
												 where
								   uu1.nr_profilu_uzyt = u.nr_profilu_uzyt
												   and uz.nr_uprawnienia = uu1.nr_uprawnienia
								   )
												union all
												select u.nazwisko_imie,u.skrot,upr.kod,uu.nr_uprawnienia,upr.opis,p.nr_profilu_uzyt,p.nazwa
												  from uzytkownik           u,
													   u_s_profil           p,
													   u_uprawnienie_profil uu,
													   u_s_uprawnienie      upr
												 where u.nr_profilu_uzyt = p.nr_profilu_uzyt
												   and p.nr_profilu_uzyt = uu.nr_profilu_uzyt
												   and upr.nr_uprawnienia = uu.nr_uprawnienia " + sql_dod + @"
									order by nazwisko_imie
				", conn);
				cmd.Parameters.AddWithValue("filiaId", filiaId);
				PgSqlDataAdapter da = new PgSqlDataAdapter(cmd);
				DataSet ds = new DataSet();
				da.Fill(ds);
				return ds.Tables[0];
			}
		}
			
		/// <summary>
		/// Reads each raw purchase row by column position, works out the net value both in the
		/// currency and in PLN, and feeds it to a ZakupyIndeksPrefix accumulator. That accumulator
		/// produces the final table from the summary and PLN flags.
		/// </summary>
		private DataTable PrzygotujDaneDoRaportu(
				DataTable iDaneZrodlowe,
				bool iTylkoPodsumowanie,
				bool sumawPln,
				bool pokazFaDost,
				bool wieluKontrahentow
			)
		{
			var dane = new SVRaport.ZakupyIndeksPrefix(iTylkoPodsumowanie, sumawPln);
			var slownikKursow = new SVCeny();
			var kodyWalut = ZwrocSlownikWalut();
			for (int i = 0; i < iDaneZrodlowe.Rows.Count; i++)
			{
				DataRow wiersz = iDaneZrodlowe.Rows[i];
				// Positions follow the column order of the purchase SQL. Nullable text columns
				// become "", and a null transaction date becomes DateTime.MinValue.
				string prefiks = (string)wiersz[1];
				string indeks = (string)wiersz[2];
				decimal wartoscNetto = Convert.ToDecimal(wiersz[3]);
				decimal nrDekretuRwVat = Convert.ToDecimal(wiersz[4]);
				decimal kursWaluty = Convert.ToDecimal(wiersz[5]);
				string symbolWaluty = (string)wiersz[6];
				string opis = wiersz.IsNull(8) ? "" : (string)wiersz[8];
				decimal nr_waluty_dok = Convert.ToDecimal(wiersz[9]);
				string numer_dok = wiersz.IsNull(13) ? "" : (string)wiersz[13];
				string numer_PZ = wiersz.IsNull(14) ? "" : (string)wiersz[14];
				string kontrakt = wiersz.IsNull(10) ? "" : (string)wiersz[10];
				decimal s_waluta_id = Convert.ToDecimal(wiersz[15]);
				DateTime data_transakcji = wiersz.IsNull(11) ? DateTime.MinValue : (DateTime)wiersz[11];
				decimal nr_waluty_slownik = Convert.ToDecimal(wiersz[12]);
				// Falls back to the row's own symbol when the currency is inactive, because the
				// dictionary holds active currencies only.
				string kodWalutyPoz;
				if (!kodyWalut.TryGetValue(nr_waluty_slownik, out kodWalutyPoz))
					kodWalutyPoz = symbolWaluty;
				decimal wartoscNettoWWalutach;
				wartoscNettoWWalutach = default(decimal);
				decimal wartoscNettoWPLN;
				wartoscNettoWPLN = default(decimal);
				// For documents numbered "Zd", the row's own rate is replaced by the rate SVCeny
				// returns for the transaction date, or 1 when that currency has no rate. The
				// amount from Wylicz_wart_netto_FV_Waluta is used as the PLN figure, and the
				// currency figure is derived with the looked-up rate. The symbol comes from the
				// active-currency dictionary.
				if (numer_dok.StartsWith("Zd"))
				{
					var kursyNaDTWSlowniku = slownikKursow.ZwrocKursyNBPDlaWalutySl(data_transakcji);
					if (!kursyNaDTWSlowniku.TryGetValue(nr_waluty_slownik, out kursWaluty))
						kursWaluty = decimal.One;
					wartoscNettoWPLN = Wylicz_wart_netto_FV_Waluta(wartoscNetto, nrDekretuRwVat, nr_waluty_dok);
					wartoscNettoWWalutach = Wylicz_wart_netto_FV_Do_Waluty(wartoscNetto, nrDekretuRwVat, nr_waluty_dok, kursWaluty);
					symbolWaluty = kodWalutyPoz;
				}
				else
				{
					// Other documents use the two helpers the opposite way round:
					// Wylicz_wart_netto_FV_Waluta gives the currency figure, and
					// Wylicz_wart_netto_FV gives PLN using the rate stored on the row.
					wartoscNettoWWalutach = Wylicz_wart_netto_FV_Waluta(wartoscNetto, nrDekretuRwVat, nr_waluty_dok);
					wartoscNettoWPLN = Wylicz_wart_netto_FV(wartoscNetto, nrDekretuRwVat, nr_waluty_dok, kursWaluty);
				}

				// When supplier documents are not to be shown, both numbers are blanked before
				// accumulation, so no document numbers reach DodajWartosc.
				if (!pokazFaDost)
				{
					numer_PZ = "";
					numer_dok = "";
				}

				dane.DodajWartosc(prefiks, indeks, opis, symbolWaluty, wartoscNettoWWalutach, wartoscNetto, wartoscNettoWPLN, sumawPln, numer_dok, numer_PZ, pokazFaDost, kontrakt, s_waluta_id);
			}
			return dane.DajDaneDoRaportu(iTylkoPodsumowanie, sumawPln, pokazFaDost);
		}


		/// <summary>
		/// Maps the currency number to its symbol for active currencies only ('T'). If a number
		/// repeats, the last row read wins.
		/// </summary>
		private Dictionary<decimal, string> ZwrocSlownikWalut()
		{
			var svKW = new SVKursyWalut();
			var slownikWalut = new Dictionary<decimal, string>();
			foreach (DataRow waluta in svKW.ZwrocTabeleWalut().Rows)
			{
				int nr_waluty = int.Parse(waluta["nr_waluty"].ToString());
				bool aktywna = (waluta["aktywna"].ToString() == "T" ? true : false);
				string symbol = waluta["symbol"].ToString();
				if (aktywna)
				{
					slownikWalut[nr_waluty] = symbol;
				}
			}
			return slownikWalut;
		}


		/// <summary>
		/// Always asks the raw query for the document-number columns (pokazFaDost passed as true).
		/// The caller's pokazFaDost only decides later, in PrzygotujDaneDoRaportu, whether those
		/// numbers are blanked.
		/// </summary>
		public DataTable RaportZestawieniZakupow(int[] kontr_id, string prefiks, DateTime dataOd, DateTime dataDo, int manager_id, bool iDataZakupu, bool iTylkoPodsumowanie, bool iBezRegeneracji, bool sumawPln, bool pokazFaDost,	
		bool tylkoUslugi)
		{
			var surowedane = RaportZestawieniZakupow_Prv(kontr_id, prefiks, dataOd, dataDo, manager_id, iDataZakupu, iBezRegeneracji, true, tylkoUslugi);
			return PrzygotujDaneDoRaportu(surowedane, iTylkoPodsumowanie, sumawPln, pokazFaDost, kontr_id.Length > 0);
		}

		/// <summary>
		/// Picks a base SQL template and replaces its @-tokens with text fragments, empty when a
		/// filter is off. It then binds the date, manager and prefix parameters and returns the
		/// rows ordered by prefix and index. The tokens are text replacements and never reach the
		/// server.
		/// </summary>
		private DataTable RaportZestawieniZakupow_Prv(	int[] kontrIdLista, string prefiks, DateTime dataOd, DateTime dataDo, int manager_id, 
			bool iDataZakupu, bool iBezRegeneracji, bool pokazFaDost, bool tylkoUslugi)
		{
			using (var pgConn = this.GetConnectionPostG())
			{
				var dataSet = new DataSet();
				//Określ rodzaj raportu
				string baseSql = null;
				// The template decides which date dataOd and dataDo are compared with. Both dates
				// are bound as passed, without being cut to whole days.
				if (iDataZakupu)
					baseSql = SVRaport.def_SQL_Zestawienie_Zakupow_DataTransakcji;
				else
					baseSql = SVRaport.def_SQL_Zestawienie_Zakupow_DataWystawieniaPZ;

				//Obsługa filtru po dostawcach:				
				string kontrFilter = "";
				// Supplier ids are integers, so they are joined straight into the text. For
				// example, [5, 12] gives " and ds.kontr_id in ( 5,12 )", and an empty array adds
				// no filter.
				if (kontrIdLista.Length != 0)
				{
					var tmp = new System.Text.StringBuilder();
					foreach (var id in kontrIdLista)
					{
						tmp.Append(id);
						tmp.Append(",");
					}
					// Drops the trailing comma left by the loop.
					tmp.Remove(tmp.Length - 1, 1);

					kontrFilter = " and ds.kontr_id in ( " + tmp.ToString() + " )";
				}
				baseSql = baseSql.Replace("@kontr_ID", kontrFilter);
				//Obsługa filtra po numerach FVS/FVZ:
				string pgString = "";
				string zdString = "";
				if (pokazFaDost)
				{
					// Adds the linked document number and the supplier invoice number to the
					// select lists of the two template parts.
					pgString = " ,dm.numer NR_DOK_POWIAZANEGO,DS.NR_fakt_DOSTAWCY ";
					zdString = " ,ds.numer,DS.NR_fakt_DOSTAWCY ";
				}
				baseSql = baseSql.Replace("@nrFaDostPZ", pgString);
				baseSql = baseSql.Replace("@nrFaDostZD", zdString);
				string pref = "";
				var prefiksy = new List<string>();
				// A comma-separated prefix list is split, and each item is stripped of spaces and
				// single quotes and bound as its own parameter. For example, "'AB', CD" becomes
				// prefiks in (:pref0,:pref1) with the values AB and CD. An empty string adds no
				// filter.
				if (prefiks != "")
				{
					foreach (var x in prefiks.Split(','))
						prefiksy.Add(x.Trim().Trim('\''));
					pref = " and prefiks in (" + string.Join(",", prefiksy.Select((x, n) => ":pref" + n)) + ") ";
				}
				baseSql = baseSql.Replace("@prefiks", pref);
				string manager = "";
				// manager_id 0 means all managers. The uzid parameter is added below only when the
				// condition is present.
				if (manager_id != 0)
				{
					manager = " and MANAGER_UZYT_ID = :uzid ";
				}
				baseSql = baseSql.Replace("@manager", manager);
				
				var cmd = new PgSqlCommand();
				string TypTowaru = "";
				if (iBezRegeneracji)
				{
					// Wyłączenie regeneracji, zgodniie z wymaganiami regeneracja ma rodzaj K, w przyszłości może 
					// ze względu na kawę będzie można to usunąć
					TypTowaru = " and art.rodzaj <> 'K' ";
				}
				// Appended after any 'K' exclusion, so both conditions can apply together.
				if (tylkoUslugi)
				{
					TypTowaru += "and art.rodzaj = 'U'";
				}
				baseSql = baseSql.Replace("@TypTowaru", TypTowaru);
				baseSql += " order by prefiks,indeks ";
				cmd.CommandText = baseSql;
				cmd.Connection = pgConn;
				cmd.Parameters.AddWithValue("dataOd", dataOd);
				cmd.Parameters.AddWithValue("dataDo", dataDo);
				if (manager_id != 0)
				{
					cmd.Parameters.AddWithValue("uzid", manager_id);
				}
				// Binds pref0, pref1 and so on in the same order used to build the in-list above.
				for (int n = 0; n < prefiksy.Count; n++)
					cmd.Parameters.AddWithValue("pref" + n, prefiksy[n]);
				var da = new PgSqlDataAdapter(cmd);
				da.Fill(dataSet);
				return dataSet.Tables[0];
			}
		}
		
		/// <summary>
		/// Builds an empty typed table named "Pozycje WZ": document-level columns first (customer,
		/// number, totals, dates), then item columns (name, quantity, price, value, prefix, index)
		/// and the poz_ amounts. It is returned with no rows.
		/// </summary>
		private DataTable ZwrocTabeleWynikow_WZZPozycjami()
		{
			var dtWyniki = new DataTable("Pozycje WZ");
			dtWyniki.Columns.Add("skrot", typeof(string));
			dtWyniki.Columns.Add("numer", typeof(string));
			dtWyniki.Columns.Add("netto", typeof(decimal));
			dtWyniki.Columns.Add("vat", typeof(decimal));
			dtWyniki.Columns.Add("brutto", typeof(decimal));
			dtWyniki.Columns.Add("dozaplaty", typeof(decimal));
			dtWyniki.Columns.Add("data_wystawienia", typeof(DateTime));
			dtWyniki.Columns.Add("nr_obslugi", typeof(int));
			dtWyniki.Columns.Add("docelowo", typeof(string));
			dtWyniki.Columns.Add("uwagi", typeof(string));
			dtWyniki.Columns.Add("nazwa", typeof(string));
			dtWyniki.Columns.Add("ilosc", typeof(decimal));
			dtWyniki.Columns.Add("cena", typeof(decimal));
			dtWyniki.Columns.Add("wartosc", typeof(decimal));
			dtWyniki.Columns.Add("dokmag_id", typeof(int));
			dtWyniki.Columns.Add("prefiks", typeof(string));
			dtWyniki.Columns.Add("indeks", typeof(string));
			dtWyniki.Columns.Add("poz_docelowo", typeof(string));
			dtWyniki.Columns.Add("poz_doZaplaty", typeof(decimal));
			dtWyniki.Columns.Add("poz_brutto", typeof(decimal));
			dtWyniki.Columns.Add("poz_doZaplatyBrutto", typeof(decimal));
			dtWyniki.Columns.Add("doZaplatyBrutto", typeof(decimal));
			return dtWyniki;
		}
	}
}
