/*
 * Reads and writes article data in PostgreSQL over Devart connections from GetConnectionPostG.
 * Most public methods open and dispose their own connection; SprawdzWyprzedaz,
 * StworzWierszArtykulu and ZwrocArtykulyZastepowane use one the caller passes in. The code covers
 * four areas: supplier-number mappings in df_artykul_mapowanie, clean-up of mag_lokalizacja rows
 * by location or warehouse, lookups by prefix, index or barcode along with stock figures, and a
 * '|'-separated article row. Each mag_lokalizacja change first writes a HistoriaLokalizacji entry
 * and runs only when that succeeds. Failures are logged through SVLog and reported as false, null,
 * an "error" list or an empty list.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Dtos;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Dto.Artykuly;
using SelroTro.Ogolne.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB
{
	/// <summary>
	/// Klasa do pobierania i zapisu informacji o artykułach.
	/// </summary>
	public partial class SVArtykul : SVDBManager
	{
		/// <summary>
		/// Zwrócić określone numery dostawców dla art id.
		/// </summary>
		/// <param name="artId">Identyfikator artykułu.</param>
		/// <returns>Lista numerów dostawcy danego artykułu.</returns>
		public List<ArtykulNumerDostawcyDto> ZwrocNumeryDostawcy(int artId)
		{
			// The inner join drops mappings whose kontr_id has no kontrahent row. With an inner
			// join, the art_id condition in ON filters the same as a WHERE would. An article with
			// no mappings yields an empty list.
			using (PgSqlConnection conn = GetConnectionPostG())
			using (var cmmd = new PgSqlCommand(@"select 
	                k.kontr_id, k.skrot, dfm.symbol  
                from 
	                df_artykul_mapowanie dfm join kontrahent k on 
		                k.kontr_id = dfm.kontr_id and dfm.art_id = :artId", conn))
			{
				cmmd.Parameters.Add("artId", artId);
				List<ArtykulNumerDostawcyDto> lista = new List<ArtykulNumerDostawcyDto>();

				using (var reader = cmmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// The ordinals 0, 1 and 2 follow the select order kontr_id, skrot, symbol,
						// so reordering the select list means changing these reads too.
						int kontrId = reader.GetInt(0);
						string skrot = reader.GetString(1);
						string symbol = reader.GetString(2);
						lista.Add(new ArtykulNumerDostawcyDto { KontrId = kontrId, Numer = symbol, Skrot = skrot });
					}
					// Returning inside the using blocks still disposes the reader, the command and
					// the connection.
					return lista;
				}
			}
		}
		/// <summary>
		/// Zwrócić określony symbol artykułu danego dostawcy.
		/// </summary>
		/// <param name="kontrId">Identyfikator dostawcy.</param>
		/// <param name="artId">Identyfikator artykułu.</param>
		/// <returns>Symbol danego artykułu przypisany danemu dostawcy.</returns>
		public string ZwrocSymbol(int kontrId, int artId)
		{
			// Looks up the symbol of one supplier for one article. ExecuteScalar reads only the
			// first column of the first row, so if several mappings match, one of them is
			// returned.
			using (var conn = GetConnectionPostG())
			using (var cmmd = new PgSqlCommand(@"SELECT dfm.symbol  
                                        FROM df_artykul_mapowanie dfm 
		                                WHERE dfm.kontr_id = :kontrId 
                                        AND dfm.art_id = :artId", conn))
			{
				cmmd.Parameters.AddWithValue("kontrId", kontrId);
				cmmd.Parameters.AddWithValue("artId", artId);
				var o = cmmd.ExecuteScalar();
				// When the IsNotEmpty extension reports no value, the caller gets string.Empty
				// rather than null.
				if(o.IsNotEmpty())
					return o.ToString();
				else
					return string.Empty;
			}
		}

		/// <summary>
		/// Zapisać powiazane z danym artykułem numery dostawców.
		/// </summary>
		/// <param name="artId">Identyifaktor artykułu.</param>
		/// <param name="numery">Numery którę mają być zapisane.</param>
		/// <returns>Zwraca ilość zmienionych rekordów.</returns>
		public int ZapiszNumeryPowiazane(int artId, ArtykulNumerDostawcyDto[] numery)
		{
			int ilosc = 0;
			// One command is reused for every item. artId is bound once, kontrId and symbol are
			// declared with types, and their values are reassigned on each pass.
			using(var conn = GetConnectionPostG())
			using (var cmmd = new PgSqlCommand(@"
			insert into df_artykul_mapowanie(kontr_id, art_id, symbol)
			values(:kontrId, :artId, :symbol)
			ON CONFLICT  (kontr_id, symbol)
			DO UPDATE  SET art_id = EXCLUDED.art_id", conn))
			{
				cmmd.Parameters.Add("artId", artId);
				cmmd.Parameters.Add("kontrId", PgSqlType.Int);
				cmmd.Parameters.Add("symbol", PgSqlType.VarChar);
				foreach (var item in numery)
				{
					cmmd.Parameters["kontrId"].Value = item.KontrId;
					cmmd.Parameters["symbol"].Value = item.Numer;
					// PostgreSQL counts an inserted row and a conflict update as one row each.
					// Three items, one new and two already mapped, add up to 3. An empty array
					// runs nothing and returns 0.
					ilosc += cmmd.ExecuteNonQuery();
				}
			}
			return ilosc;
		}
		/// <summary>
		/// Zwrócić prefiks oraz indeks danej części o id.
		/// </summary>
		/// <param name="idArt">Identyfikator artykułu.</param>
		/// <returns>Prfiks i indeks.</returns>
		public NumerCyvedorDto ZwrocPrefiksIndeks(int idArt)
		{
			using (var conn = GetConnectionPostG())
			{
				// The repository gets a connection that is disposed as soon as ZwrocPrefiksIndeks
				// returns, so all of its work has to finish inside that call.
				MotoDB.Articles.ArticleRepository arRepo = new Articles.ArticleRepository(conn);
				return arRepo.ZwrocPrefiksIndeks(idArt);
			}
		}



		/// <summary>
		/// Deletes every mapping between this supplier and the article and returns the number of
		/// rows deleted, which is 0 when none existed.
		/// </summary>
		public int UsunNumeryPowiazaneDostawcy(int artId, int kontrId)
		{
			using (var conn = GetConnectionPostG())
			using (var cmmd = new PgSqlCommand("delete from df_artykul_mapowanie where art_id = :artId and kontr_id = :kontrId", conn))
			{
				cmmd.Parameters.Add("artId", artId);
				cmmd.Parameters.Add("kontrId", kontrId);
				return cmmd.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Select-list fragment for a source aliased a. date() cuts data_zalozenia down to a date,
		/// and coalesce turns a null indeks_2 into a single space.
		/// </summary>
		private string kolumnyArtykul = @"				  
				a.art_id,
				a.Prefiks,
				a.Indeks,
				a.Prefiks_Indeks,
				a.Nazwa,
				a.nr_jednostki_miary,
				a.podstawowa_cena_zbytu,
				a.ilosc_sprzedazna,
				a.id_dostawcy_wiodacego,
				a.nr_Oryginalu,
				a.nr_dostawcy,
				a.nr_cyvedor,
				a.aktywny,
				a.rotacja, 
				a.nr_waluty_zbytu,
				a.kod_kraju,
				a.rodzaj,						  
				a.opis,
				a.pkwiu,
				a.producent,
				a.taryfa_Celna,
				a.kaucja,
				a.cena_Bazowa,
				a.nr_waluty_bazowej,
				a.nr_stawki_vat,
				a.nr_grupy_rabatowej,
				a.ilosc_w_Opakowaniu,
				date(a.data_Zalozenia) data_zalozenia,
				a.uwagi,
				a.manager_uzyt_id,
				a.id_Zastepnika,
				a.ilosc_Z_Palety,
				a.oferowany,
				a.niezwracalny,
				a.znacznik_cen_zestawu,
				a.zestaw_id,
				a.record_update,
				a.waga,
				a.regeneracja_id,
				coalesce(a.indeks_2, ' ') indeks_2,
				a.art_id_org,
				a.modyf_cen_det,
				a.ilosc_w_opakowaniu_A,
				a.automatyczna_aktualizacja,
				a.genid,
				a.wyprzedaz,
				a.elid,
				a.wysylka_kurier,
				a.zdjecie,
				a.dostawca_wiodacy,
				a.www,
				a.niebezpieczny,
				a.wyp_cena,
				a.wyp_data_od,
				a.wyp_data_do,
				a.wyp_stan,
				a.detal_eur,
				a.aktualizacja_ceny_detal,
				a.stan_mp, 
				a.motoprofit,
				a.motoprofit_bonus_ph,
				a.motoprofit_bonus_war,
				a.tylko_faktura,
                a.priorytet_sprzedazy,
                a.aktualizacja_nr_orginalu,
                a.aktualizacja_nr_dostawcy,
                a.aktualizacja_nazwa,
                a.aktualizacja_opis,
                a.aktualizacja_pkwiu,
                a.aktualizacja_kaucja,
                a.aktualizacja_grupy_rabatowej,
                a.aktualizacja_ilosc_w_opakowaniu,
                a.aktualizacja_ilosc_sprzedazna,
                a.aktualizacja_producent,
                a.aktualizacja_elid,
                a.aktualizacja_cena_zakupu,
                a.aktualizacja_wlasnosc,
                a.aktualizacja_nzw,
                a.aktualizacja_dodatkowy_numer,
                a.automatyczne_wzd,
                a.narzut_cena_bazowa,
                a.aktualizacja_cena_bazowa, 
                a.aktualizacja_kody_kreskowe,
                a.litraz,
				a.kod_gtu,
                a.mpp,
                a.ekoprofit,
                a.znacznik_gtu,
                a.kolor_id,
                a.aktualizacja_kodu_gtu,
                a.aktualizacja_mpp,
                 tecdoc_nr,
                a.dl_nr,
                a.aktualizacja_tecdoc_nr,
                a.aktualizacja_dl_nr";

		/// <summary>
		/// Select-list fragment for a source aliased m, holding the warehouse stock and
		/// purchase-price columns.
		/// </summary>
		private string kolumnyMagazyn = @" m.nr_magazynu,
								   m.cena_zakupu_ostatnia,
								   m.cena_zakupu_fifo,
								   m.cena_zakupu_srednia,
								   m.stan_calkowity,
								   m.stan_rezerwacji,
								   m.stan_wz,
								   m.lokalizacja,
								   m.stan_minimalny,
								   m.stan_maksymalny,
								   m.mag_id,
								   m.stan_zamawiany,
								   m.stan_zamowiony,
								   m.stan_dostawy,
                                   m.blokadaremanent";

		internal class ArtIdCenaSpecjalna
		{
			public int ArtId;
			public decimal Cena;
			public string Prefiks, Indeks;
		}

		/// <summary>
		/// Filled by GetTDShopsExportArticle. Deposit holds kaucja as text, and Return is true
		/// unless niezwracalny is 'T'.
		/// </summary>
		public class TDShopExportArticle
		{
			public string NrCyvedor;
			public string Producent;
			public string TecDocnr;
			public string DlNr;
			public string Deposit;
			public bool Return;
		}
		private string ArticlesForLocationAndWareHouseQuery()
		{
			// Uses implicit joins. Each row is one article at the given location: domyslna comes
			// from the mag_lokalizacja row and komis from the location itself.
			return @"select a.prefiks, a.indeks, magl.art_id, magl.mag_id, magl.stan_calkowity, magl.domyslna, sl.komis
                                        from artykul a, mag_lokalizacja magl, s_lokalizacja sl 
                                        where a.art_id = magl.art_id
                                        and magl.lokalizacja_id = sl.lokalizacja_id
										and magl.lokalizacja_id = :lokalizacja_ID;";
		}
		/// <summary>
		/// Filters only by the location id, even though the name mentions a warehouse.
		/// </summary>
		public List<Article> GetArticlesForLocationAndWareHouse(int lokactionID)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				var cmmd = new PgSqlCommand(ArticlesForLocationAndWareHouseQuery(), conn);
				cmmd.Parameters.Add("lokalizacja_ID", lokactionID);
				var reader = cmmd.ExecuteReader();
				List<Article> articlesList = new List<Article>();

				if (reader.HasRows)
				{
					while (reader.Read())
					{
						// Ids are parsed from their text form, stan_calkowity stays as text, and
						// each flag becomes true only for exactly "T". No rows gives an empty
						// list.
						articlesList.Add(new Article
						{
							ArtID = int.Parse(reader["art_id"].ToString()),
							MagID = int.Parse(reader["mag_id"].ToString()),
							Prefiks = reader["prefiks"].ToString(),
							Indeks = reader["indeks"].ToString(),
							Stan_Calkowity = reader["stan_calkowity"].ToString(),
							Domyslna = reader["domyslna"].ToString()=="T" ? true : false,
							Komisowa = reader["komis"].ToString()=="T" ? true : false

						});
						
					}
				}
				return articlesList;
			}
		}

		private string UpdateTotalStateQuery()
		{
			// In PostgreSQL, the table name mag_lokalizacja and the alias magl stand for whole-row
			// values, so IN matches rows equal in every column. This zeroes stock only on
			// non-default rows in non-komis locations.
			return @"update mag_lokalizacja set stan_calkowity = 0 
                    where mag_lokalizacja IN (select magl
                        from s_lokalizacja sl, mag_lokalizacja magl
                        where sl.lokalizacja_id = magl.lokalizacja_id
                        and magl.lokalizacja_id = :locationID 
                        and magl.domyslna = 'N'
                        and sl.komis = 'N')";
		}
		private string UpdateAllTotalStateQuery()
		{
			// Zeroes every row of the location, default and komis rows included.
			return @"update mag_lokalizacja set stan_calkowity = 0 
                    where lokalizacja_id = :locationID";
		}

		/// <summary>
		/// With komis_domyslna true, all rows of the location are zeroed; with false, only
		/// non-default rows outside komis locations are. The history write runs first, and the
		/// update runs only when it returns true.
		/// </summary>
		public bool ResetTotalState(int locationID, int userID, bool komis_domyslna)
		{
			HistoriaLokalizacji hl = new HistoriaLokalizacji();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				var cmmd = new PgSqlCommand();
				if (komis_domyslna)
				{
					cmmd = new PgSqlCommand(UpdateAllTotalStateQuery(), conn);
				}
				else
				{
					cmmd = new PgSqlCommand(UpdateTotalStateQuery(), conn);
				}

				cmmd.Parameters.Add("locationID", locationID);

				try
				{
					if (hl.AddToHitoryState(locationID, userID))
					{
						cmmd.ExecuteNonQuery();
					}
					else
					{
						return false;
					}

				}
				catch (Exception exc)
				{
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad("ResetTotalState", " lokalizacja ID=" + locationID.ToString(), exc);
					return false;
				}
				return true;
			}
		}

		private string DeleteZeroTotalStateQuery()
		{
			// Reaches every location of a warehouse through s_lokalizacja.nr_magazynu. It deletes
			// only rows with zero stock that are not default and sit in non-komis locations,
			// matching whole rows as in the update queries.
			return @"delete from mag_lokalizacja
                        where mag_lokalizacja IN (select mag
                        from s_lokalizacja sl, mag_lokalizacja mag
                        where sl.lokalizacja_id = mag.lokalizacja_id
                        and sl.nr_magazynu = :warehouseID
                        and komis = 'N'
                        and mag.domyslna = 'N'
                        and mag.stan_calkowity = 0)";
		}

		/// <summary>
		/// Uses the same pattern per warehouse: history through AddHisoryForWarehouse first, then
		/// the delete. Returns false when the history write declines or anything throws.
		/// </summary>
		public bool RemoveArticlesForWareHouse(int wareHouseID, int userID)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				HistoriaLokalizacji hl = new HistoriaLokalizacji();
				PgSqlCommand cmmd = new PgSqlCommand(DeleteZeroTotalStateQuery(), conn);
				cmmd.Parameters.Add("warehouseID", wareHouseID);

				try
				{
					if (hl.AddHisoryForWarehouse(wareHouseID, userID))
					{
						cmmd.ExecuteNonQuery();
					}
					else
					{
						return false;
					}

				}
				catch (Exception exc)
				{
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad("RemoveArticlesForWareHouse", " magazyn ID=" + wareHouseID.ToString(), exc);
					return false;
				}
				return true;
			}
		}

		private string RemoveAllArticleQuery()
		{
			// Deletes every row of the location, whatever its stock, default flag or komis flag.
			return @"DELETE FROM mag_lokalizacja where lokalizacja_id = :locationID";
		}
		private string RemoveArticleQuery()
		{
			// Deletes non-default rows in a non-komis location whatever their stock.
			return @"delete from mag_lokalizacja
                        where mag_lokalizacja IN (select magl
                        from s_lokalizacja sl, mag_lokalizacja magl
                        where sl.lokalizacja_id = magl.lokalizacja_id
                        and magl.lokalizacja_id = :locationID 
                        and magl.domyslna = 'N'
                        and sl.komis = 'N')";
		}

		private string RemoveOnlyZeroAndNotDefaultArticleQuery()
		{
			// Same as the query above, but also restricted to rows whose stan_calkowity is 0.
			return @"delete from mag_lokalizacja
                        where mag_lokalizacja IN (select magl
                        from s_lokalizacja sl, mag_lokalizacja magl
                        where sl.lokalizacja_id = magl.lokalizacja_id
                        and magl.lokalizacja_id = :locationID 
                        and magl.stan_calkowity = 0
                        and magl.domyslna = 'N'
                        and sl.komis = 'N')";
		}
		/// <summary>
		/// With the flag true, only zero-stock, non-default rows in a non-komis location are
		/// deleted. With false, every row of the location goes, including stocked, default and
		/// komis rows. The flag does not select RemoveArticleQuery.
		/// </summary>
		public bool RemoveArticlesFromLocation(int locationID, int userID, bool onlyZeroAndNotDefaultLocations)
		{
			HistoriaLokalizacji hl = new HistoriaLokalizacji();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand cmmd = new PgSqlCommand();
				if (onlyZeroAndNotDefaultLocations)
				{
					cmmd = new PgSqlCommand(RemoveOnlyZeroAndNotDefaultArticleQuery(), conn);
				}
				else
				{
					cmmd = new PgSqlCommand(RemoveAllArticleQuery(), conn);
				}
				cmmd.Parameters.Add("locationID", locationID);
				try
				{
					if (hl.AddHistoryForLocation(locationID, userID))
					{
						cmmd.ExecuteNonQuery();
					}
					else
					{
						return false;
					}
				}
				catch (Exception exc)
				{
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad("RemoveArticlesFromLocation", " lokalizacja ID=" + locationID.ToString(), exc);
					return false;
				}
				return true;
			}
		}
		private string RemoveAllArticleForZeroQuery()
		{
			// Zero-stock rows of the location are deleted regardless of the default or komis
			// flags.
			return @"DELETE FROM mag_lokalizacja 
                        where mag_lokalizacja IN (select magl
                        from s_lokalizacja sl, mag_lokalizacja magl
                        where sl.lokalizacja_id = magl.lokalizacja_id
                        and magl.lokalizacja_id = :locationID 
                        and stan_calkowity = 0)";
		}
		private string RemoveArticleForZeroQuery()
		{
			// Zero-stock rows are deleted only when they are not default and the location is not
			// komis.
			return @"delete from mag_lokalizacja
                        where mag_lokalizacja IN (select magl
                        from s_lokalizacja sl, mag_lokalizacja magl
                        where sl.lokalizacja_id = magl.lokalizacja_id
                        and magl.lokalizacja_id = :locationID 
                        and stan_calkowity = 0
                        and magl.domyslna = 'N'
                        and sl.komis = 'N')";
		}

		/// <summary>
		/// komis_domyslna true widens the delete to default rows and komis locations; false keeps
		/// them. The error log entry is written under the name RemoveArticlesFromLocation.
		/// </summary>
		public bool RemoveArticlesWithZeroLocation(int locationID, int userID, bool komis_domyslna)
		{
			HistoriaLokalizacji hl = new HistoriaLokalizacji();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand cmmd = new PgSqlCommand();
				if (komis_domyslna)
				{
					cmmd = new PgSqlCommand(RemoveAllArticleForZeroQuery(), conn);
				}
				else
				{
					cmmd = new PgSqlCommand(RemoveArticleForZeroQuery(), conn);
				}
				cmmd.Parameters.Add("locationID", locationID);
				try
				{
					if (hl.AddHistoryForLocation(locationID, userID))
					{
						cmmd.ExecuteNonQuery();
					}
					else
					{
						return false;
					}
				}
				catch (Exception exc)
				{
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad("RemoveArticlesFromLocation", " lokalizacja ID=" + locationID.ToString(), exc);
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Handles each location on its own connection with CommandTimeout 0, which in ADO.NET
		/// means no time limit, always using the restricted zero-stock query. For example, with ids
		/// [5, 7, 9] where the history write for 7 returns false, 5 and 9 are cleaned and the name
		/// of 7 is returned.
		/// </summary>
		public List<string> RemoveAllArticlesWithZeroLication(List<int> locationID, int userID)
		{
			// Holds the location being processed so the log can name it; it stays -1 if the
			// failure comes before the loop.
			var locationIDTmp = -1;
			try
			{
				HistoriaLokalizacji hl = new HistoriaLokalizacji();
				List<int> localisationsIdWithError = new List<int>();
				PgSqlCommand cmmd = new PgSqlCommand();
				foreach (var loc in locationID)
				{
					locationIDTmp = loc;
					using (PgSqlConnection conn = GetConnectionPostG())
					{
						cmmd = new PgSqlCommand(RemoveArticleForZeroQuery(), conn) { CommandTimeout = 0 };
						cmmd.Parameters.Add("locationID", loc);
						if (hl.AddHistoryForLocalisationWhileDeletingArticlesWithZero(loc, userID))
						{
							cmmd.ExecuteNonQuery();
						}
						else
						{
							localisationsIdWithError.Add(loc);
						}
					}
				}
				// Returns null when every location succeeded or the list was empty; otherwise it
				// returns the names of the locations whose history write was declined.
				return localisationsIdWithError.Count > 0 ? GetLocalisationsNames(localisationsIdWithError) : null;
			}
			catch (Exception exc)
			{
				SVLog svlog = new SVLog();
				svlog.ZapiszBlad("RemoveArticlesFromLocation", " lokalizacja ID=" + locationIDTmp.ToString(), exc);
				// An exception stops the loop, and locations already handled keep their deletions.
				// The caller gets a single "error" entry instead of names.
				return new List<string>() { "error" };
			}
		}

		/// <summary>
		/// Runs one query per id on a shared connection, keeping the input order. An id with no
		/// s_lokalizacja row adds a null, so the output always has as many entries as the input.
		/// </summary>
		private List<string> GetLocalisationsNames(List<int> localisationsID)
		{
			var query = $"SELECT nazwa FROM s_lokalizacja WHERE lokalizacja_id = :ID";
			var localisationNames = new List<string>();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				foreach (var localisationID in localisationsID)
				{
					var localisation = conn.QueryFirstOrDefault<string>(query, new { ID = localisationID });
					localisationNames.Add(localisation);
				}
				return localisationNames;
			}
		}

		private string SelectDefaultLocation()
		{
			// The scalar subquery finds the default location of the same mag_id and gives null
			// when there is none. More than one 'T' row for a mag_id makes PostgreSQL fail the
			// query, which lands in the catch below.
			return @"select mag.art_id, a.prefiks, a.indeks,
                (select lokalizacja_id from mag_lokalizacja where mag_id= mag.mag_id  and domyslna = 'T') as domyslna1, mag.domyslna     
                FROM mag_lokalizacja mag, artykul a
                WHERE mag.art_id = a.art_id
                and mag.lokalizacja_id =:locationID;";
		}
		/// <summary>
		/// Lists the articles at the location whose mag_id has no default location at all.
		/// </summary>
		public List<Article> CheckIfLocationIsDefault(int locationID)
		{
			List<Article> listOfArticles = new List<Article>();
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				try
				{
					var cmmd = new PgSqlCommand(SelectDefaultLocation(), conn);
					cmmd.Parameters.Add("locationID", locationID);

					var reader = cmmd.ExecuteReader();

					if (reader.HasRows)
					{
						while (reader.Read())
						{
							// A null domyslna1 arrives as DBNull, whose ToString() is "", so this
							// test selects the rows without a default location.
							if (reader["domyslna1"].ToString() == "")
							{
								listOfArticles.Add(new Article
								{
									Prefiks = reader["prefiks"].ToString(),
									Indeks = reader["indeks"].ToString(),
									ArtID = reader["art_id"].ToInt(),
								});
							}
						}
					}
				}
				catch (Exception exc)
				{
					SVLog svlog = new SVLog();
					svlog.ZapiszBlad("CheckIfLocationIsDefault", " lokalizacja ID=" + locationID.ToString(), exc);
				}
				return listOfArticles;
			}
		}
		public string[] GetArticlesShortInfo(int[] artIds)
		{
			// The integer ids are inlined as a comma-separated IN list.
			var artIdsString = String.Join(",", artIds);
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand cmmd = new PgSqlCommand($"select prefiks, indeks, nazwa from artykul where art_id in ({artIdsString})", conn);
				PgSqlDataReader reader = cmmd.ExecuteReader();
				List<string> retList = new List<string>();
				while (reader.Read())
				{
					// Returns one "prefiks - indeks - nazwa" string per article found, in database
					// order rather than input order. Ids with no article are left out.
					retList.Add($"{reader.GetString(0)} - {reader.GetString(1)} - {reader.GetString(2)}");
				}
				reader.Close();
				return retList.ToArray();
			}
		}
		/// <summary>
		/// Metoda do zwrócenia nazwy artykułu na podstawie Prefiksu i Indeksu.
		/// </summary>
		/// <param name="prefix">Prefiks artykułu.</param>
		/// <param name="index">Indeks artykułu.</param>
		/// <returns>Nazwa artykułu.</returns>
		public string GetArticleName(string prefix, string index)
		{
			var query = "select nazwa from artykul where prefiks = :PREFIX and indeks = :INDEX";
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				// Dapper's QuerySingle throws unless exactly one article matches the prefix and
				// index.
				return conn.QuerySingle<string>(query, new { PREFIX = prefix, INDEX = index });
			}
		}
		/// <summary>
		/// Metoda do zwrócenia id artykułu na podstawie Prefiksu i Indeksu.
		/// </summary>
		/// <param name="prefix">Prefiks artykułu.</param>
		/// <param name="index">Indeks artykułu.</param>
		/// <returns>Identyfikator artykułu.</returns>
		public int GetArticleId(string prefix, string index)
		{
			var query = "select art_id from artykul where prefiks = :PREFIX and indeks = :INDEX";
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				// QuerySingleOrDefault returns 0 when no article matches and throws when more than
				// one does.
				return conn.QuerySingleOrDefault<int>(query, new { PREFIX = prefix, INDEX = index });
			}
		}

		public List<TDShopExportArticle> GetTDShopsExportArticle()
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				// In SQL, NULL <> '' is not true, so articles with a null tecdoc_nr or dl_nr are
				// excluded just like empty ones. Only articles with aktywny 'T' are read.
				var cmmd = new PgSqlCommand(@"select  nr_cyvedor, producent, tecdoc_nr, dl_nr, kaucja, niezwracalny from artykul where tecdoc_nr <> '' and dl_nr <> '' and aktywny = 'T'", conn);
				var reader = cmmd.ExecuteReader();
				List<TDShopExportArticle> articlesList = new List<TDShopExportArticle>();

				if (reader.HasRows)
				{
					while (reader.Read())
					{

						articlesList.Add(new TDShopExportArticle
						{
							NrCyvedor = reader["nr_cyvedor"].ToString(),
							Producent = reader["producent"].ToString(),
							TecDocnr = reader["tecdoc_nr"].ToString(),
							DlNr = reader["dl_nr"].ToString(),
							Deposit = reader["kaucja"].ToString(),
							Return = reader["niezwracalny"].ToString() != "T"
						});

					}
				}
				return articlesList;
			}
		}

		/// <summary>
		/// Metoda do zwrócenia stanu magazynu dla przesłanych przedmiotów
		/// </summary>
		/// <param name="artIds">Lista przedmiotów</param>
		/// <returns>Lista stanu magazynu dodtyczącą przesłanych artykułów</returns>
		public List<WarehouseStock> ReturnStockStatusForItem(List<int> artIds)
		{
			// Stock is free stock per warehouse: for example, stan_calkowity 10, stan_wz 2 and
			// stan_rezerwacji 3 give 5. Each article yields one row per warehouse it has a magazyn
			// row in.
			string sql = @"
                SELECT m.art_id AS ArtId, (m.stan_calkowity - m.stan_wz - m.stan_rezerwacji) AS Stock, sm.nazwa AS WarehouseName
                FROM magazyn m
                JOIN s_magazyn sm ON sm.nr_magazynu = m.nr_magazynu
                WHERE m.art_id IN :ArtIds;";
			try
			{
				using (PgSqlConnection conn = GetConnectionPostG())
				{
					return conn.Query<WarehouseStock>(sql, new { ArtIds = artIds.ToArray() }).ToList();
				}
			}
			catch (Exception exc)
			{
				// After an error the caller gets an empty list, the same result as having no stock
				// rows.
				SVLog svlog = new SVLog();
				svlog.ZapiszBlad("ReturnStockStatusForItem", "", exc);
			}

			return new List<WarehouseStock>();
		}

		/// <summary>
		/// Usuwa artykuł z lokalizacji
		/// </summary>
		/// <param name="article">Artykuł do usunięcia.</param>
		/// <param name="localisationId">Identyfikator lokalizacji.</param>
		/// <param name="userId">Identyfikator użytkownika.</param>
		/// <returns>Czy artykuł został usunięty.</returns>
		public bool RemoveArticleFromLocalisation(Article article, int localisationId, int userId)
		{
			var sql = $"DELETE FROM mag_lokalizacja WHERE art_id = :artId AND lokalizacja_id = :localisationId";
			try
			{
				HistoriaLokalizacji hl = new HistoriaLokalizacji();
				// The history entry is written first, and the delete runs only when that write
				// returns true.
				if (hl.RemoveArticleFromLocation(article, localisationId, userId))
				{
					using (PgSqlConnection conn = GetConnectionPostG())
					{
						// Returns true once the delete completes without an exception, even if no
						// row matched.
						conn.Query(sql, new { artId = article.ArtID, localisationId = localisationId });
						return true;
					}
				}
				else 
				{
					return false;
				}
			}
			catch (Exception exc)
			{
				SVLog svlog = new SVLog();
				svlog.ZapiszBlad("RemoveArticleFromLocalisation", $"Artykuł ID: {article.ArtID}, Localizacja ID: {localisationId}" , exc);
				return false;
			}
		}

		/// <summary>Articles whose substitute (id_zastepnika) is the given article.</summary>
		private List<int> ZwrocArtykulyZastepowane(PgSqlConnection polaczenie, int artId)
		{
			// Runs on the caller's connection and gives an empty list when no article names artId
			// as its substitute.
			return polaczenie.Query<int>("select art_id from artykul where id_zastepnika = :artId", new { artId }).ToList();
		}

		/// <summary>"prefiks|indeks" of the article carrying the barcode; empty when none does.</summary>
		public string ZwrocPrefiksIndeksKodKreskowy(string kodKreskowy)
		{
			using (var conn = GetConnectionPostG())
			{
				// If several articles carry the barcode, the first row returned wins. Prefix ABC
				// and index 123 give "ABC|123".
				var art = conn.Query("select a.prefiks, a.indeks from artykul a join artykul_kodkreskowy k on k.art_id = a.art_id where k.kod_kreskowy = :kod",
					new { kod = kodKreskowy }).FirstOrDefault();
				return art == null ? "" : art.prefiks + "|" + art.indeks;
			}
		}

		/// <summary>
		/// Whether the article row is on clearance now: flagged wyprzedaz = 'T', today within
		/// wyp_data_od..wyp_data_do (an empty bound is open) and free stock left in warehouse nrMag.
		/// </summary>
		public bool SprawdzWyprzedaz(System.Data.DataRow dr, int nrMag, PgSqlConnection conn)
		{
			// The cheap checks come first: the flag, then the date bounds compared as dates. The
			// stock query runs only when those pass; for example, a wyp_data_od of tomorrow
			// returns false without querying.
			if (dr["wyprzedaz"].ToString() != "T") return false;
			var dzis = DateTime.Today;
			if (!dr.IsNull("wyp_data_od") && Convert.ToDateTime(dr["wyp_data_od"]).Date > dzis) return false;
			if (!dr.IsNull("wyp_data_do") && Convert.ToDateTime(dr["wyp_data_do"]).Date < dzis) return false;
			// Null wz and reservation counts are treated as 0. With no magazyn row for the
			// warehouse, or a null total, free stock becomes 0 and the result is false.
			decimal wolny = conn.QueryFirstOrDefault<decimal?>("select stan_calkowity - coalesce(stan_wz, 0) - coalesce(stan_rezerwacji, 0) from magazyn where art_id = :artId and nr_magazynu = :nrMag",
				new { artId = Convert.ToInt32(dr["art_id"]), nrMag }) ?? 0;
			return wolny > 0;
		}

		/// <summary>Fields of the article row, in order; '#' marks a field computed in StworzWierszArtykulu.</summary>
		private static readonly string[] PolaWierszaArtykulu = {
			"art_id", "prefiks", "indeks", "prefiks_indeks", "nazwa", "nr_jednostki_miary", "ilosc_sprzedazna", "id_dostawcy_wiodacego", "nr_oryginalu", "nr_dostawcy",
			"nr_cyvedor", "aktywny", "rotacja", "nr_waluty_zbytu", "#cena_detaliczna", "kod_kraju", "rodzaj", "opis", "pkwiu", "producent",
			"taryfa_celna", "kaucja", "cena_bazowa", "nr_waluty_bazowej", "nr_grupy_rabatowej", "ilosc_w_opakowaniu", "data_zalozenia", "nr_stawki_vat", "uwagi", "id_zastepnika",
			"stan_calkowity", "stan_rezerwacji", "stan_wz", "#stan_wolny", "lokalizacja", "stan_minimalny", "stan_maksymalny", "mag_id", "#rabat", "#cena_kontrahenta",
			"cena_zakupu_ostatnia", "cena_zakupu_fifo", "cena_zakupu_srednia", "stan_zamawiany", "stan_zamowiony", "stan_dostawy", "nr_magazynu", "waga", "regeneracja_id", "indeks_2",
			"art_id_org", "zestaw_id", "znacznik_cen_zestawu", "niezwracalny", "oferowany", "#wyprzedaz", "wyp_cena", "tecdoc_nr", "dl_nr", "kod_gtu",
			"mpp", "#stan_mp", "stan_dost_alternatywnych", "blokadaremanent", "tylko_faktura", "niebezpieczny", "motoprofit", "#komis", "#cena_bez_wyprzedazy", "podstawowa_cena_zbytu" };

		/// <summary>
		/// One article as a '|'-separated row (fields: PolaWierszaArtykulu). With zaladujCeny the
		/// prices are those of customer kontrId in currency waluta: 14 retail price, 39 customer price
		/// (clearance price when on clearance), 68 customer price without clearance, 38 discount in %.
		/// Without a customer (kontrId 0) the customer price is the retail price.
		/// </summary>
		internal string StworzWierszArtykulu(int kontrId, char ujemny_rabat, Dictionary<decimal, decimal> KursExportowy, Dictionary<decimal, decimal> KursDetal,
			Dictionary<string, decimal> Przeliczniki, int waluta, int waluta_domyslna, bool zaladujCeny, int nrMag, SVCeny ceny, SVKontrahent kontr,
			bool zwrocStanMP, bool zwrocKomisowe, System.Data.DataRow dr, PgSqlConnection conn)
		{
			// Without zaladujCeny these stay 0, so every price field and the discount print as 0.
			decimal detal = 0, klient = 0, bezWyp = 0;
			// The clearance check runs even without prices, because the #wyprzedaz field needs it;
			// it queries through conn.
			bool wyprzedaz = SprawdzWyprzedaz(dr, nrMag, conn);
			if (zaladujCeny)
			{
				// The rates combine prefix converters, export rates and retail rates around the
				// default currency. The retail price converts the article's base sales price from
				// its own currency into waluta.
				var exchange = new Sprzedaz.Exchange.ExchangeRates(new Sprzedaz.Exchange.Rates.ProductPrefixRates(Przeliczniki),
					new Sprzedaz.Exchange.Rates.ExportExchangeRates(KursExportowy), new Sprzedaz.Exchange.Rates.RetailExchangeRates(KursDetal), waluta_domyslna);
				var article = new Sprzedaz.Contractor.ArticleDataRowMapped(dr);
				detal = Sprzedaz.Prices.Types.RetailPrice.From(new Sprzedaz.Prices.Params.ArticleExchangeParams(article.BaseSalesCurrencyId, article.BaseSalesPrice, article.Prefix), exchange, waluta).Value;
				// With a customer (kontrId > 0), the price comes from ArticlePricesGenerator for
				// that customer, warehouse and currency; otherwise it equals the retail price.
				bezWyp = kontrId > 0
					? new Sprzedaz.Prices.Generators.ArticlePricesGenerator().RecalculateArticlePrices(kontrId, ujemny_rabat, waluta, nrMag, conn, exchange, article).CustomerPrice.Value
					: detal;
				klient = bezWyp;
				if (wyprzedaz)
				{
					decimal kurs = exchange.GetExportRateOf(waluta);
					// The clearance price wyp_cena is divided by the export rate of waluta, with a
					// rate of 0 treated as 1, then rounded to 2 places away from zero. For
					// example, 100 at rate 4 gives 25.00. This override only happens when prices
					// are loaded.
					klient = Math.Round(dr["wyp_cena"].ToDecimal() / (kurs == 0 ? 1 : kurs), 2, MidpointRounding.AwayFromZero);
				}
			}
			// Fields are added in PolaWierszaArtykulu order, so each value's position in the row
			// matches its name there.
			var pola = new List<string>(PolaWierszaArtykulu.Length);
			foreach (string pole in PolaWierszaArtykulu)
			{
				switch (pole)
				{
					case "#cena_detaliczna": pola.Add(detal.ToString(nfi)); break;
					case "#cena_kontrahenta": pola.Add(klient.ToString(nfi)); break;
					case "#cena_bez_wyprzedazy": pola.Add(bezWyp.ToString(nfi)); break;
					// The discount uses the price without clearance, so a clearance price does not
					// change it. Retail 200 and customer 150 give 25; a customer price of 220
					// gives -10; retail 0 gives 0.
					case "#rabat": pola.Add((detal > 0 ? Math.Round((1 - bezWyp / detal) * 100, 2, MidpointRounding.AwayFromZero) : 0m).ToString(nfi)); break;
					case "#stan_wolny": pola.Add((dr["stan_calkowity"].ToDecimal() - dr["stan_wz"].ToDecimal() - dr["stan_rezerwacji"].ToDecimal()).ToString(nfi)); break;
					case "#wyprzedaz": pola.Add(wyprzedaz ? "T" : "N"); break;
					// When stan_mp is not requested, its field is empty but its position stays.
					case "#stan_mp": pola.Add(zwrocStanMP ? dr["stan_mp"].ToString() : ""); break;
					case "#komis": pola.Add(zwrocKomisowe ? "T" : "N"); break;
					default:
						// A name missing from the row's table gives null. Convert.ToString turns
						// null and DBNull into "". Decimals use nfi, dates print as yyyy-MM-dd,
						// and '|' inside text becomes '/' so it cannot be mistaken for a
						// separator.
						object v = dr.Table.Columns.Contains(pole) ? dr[pole] : null;
						pola.Add(v is decimal d ? d.ToString(nfi) : v is DateTime t ? t.ToString("yyyy-MM-dd") : Convert.ToString(v).Replace("|", "/"));
						break;
				}
			}
			return string.Join("|", pola);
		}
	}
}
