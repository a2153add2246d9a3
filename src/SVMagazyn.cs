/*
 * Reads and writes warehouse data in PostgreSQL. Available stock of an article is total minus
 * reserved minus issued (stan_calkowity - stan_rezerwacji - stan_wz). That figure is written onto
 * order lines, either for one branch's main warehouse or for every branch warehouse plus
 * alternative suppliers. Most of these paths show values above 5 as 6 and negatives as 0, and a
 * non-empty NrCyvedorZastepnika replaces the line's own catalogue number. The write methods change
 * s_magazyn rows and run their follow-up steps on the same connection inside one transaction,
 * rolling back and logging on error.
 */
using AutoMapper;
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.API.Model;
using SelroTro.MotoDB.Cls;
using SelroTro.Ogolne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SelroTro.MotoDB
{
	public partial class SVMagazyn : SVDBManager
	{
		private readonly HistoriaLokalizacji hl;
		#region Konstruktor

		public SVMagazyn()
		{
			hl = new HistoriaLokalizacji();
		}
		#endregion

		#region Metoda ZaladujStanArtykulu
		/// <summary>
		/// Ładuje stan artykułu. Metoda wydajna tylko w pętli!!!
		/// </summary>
		/// <param name="art_id">Numer artykułu</param>
		internal Int32 ZaladujStanArtykulu(Decimal art_id, int nr_magazynu, PgSqlConnection conn)
		{
			// Stays 0 when no magazyn row matches the article and warehouse, so a missing row
			// reads as no available stock.
			Int32 iReturn = 0;

			// Runs on the caller's open connection, and the reader is closed before returning so
			// the caller can issue the next command on it.
			PgSqlCommand sq = new PgSqlCommand(@"select stan_calkowity - stan_rezerwacji - stan_wz as stan
																			from magazyn where art_id=:id and nr_magazynu=:nrmag ", conn);
			sq.Parameters.AddWithValue("id", art_id);
			sq.Parameters.AddWithValue("nrmag", nr_magazynu);
			PgSqlDataReader dr = sq.ExecuteReader();
			if (dr.HasRows)
			{
				dr.Read();
				// Parsed through a string into decimal, then truncated toward zero by the cast, so
				// 3.7 becomes 3.
				iReturn = (Int32)decimal.Parse(dr.GetValue(0).ToString());
			}
			dr.Close();
			return iReturn;
		}
		#endregion

		#region Metoda ZwrocStanNaMagazynieNew
		public void ZwrocStanNaMagazynieNew(List<CLZamowienie> lista_cyvedor, DataRow dr_kontr)
		{
			// Keeps the display cap of 6 switched on.
			ZwrocStanNaMagazynieNew(lista_cyvedor, dr_kontr, true);
		}

		public void ZwrocStanNaMagazynieNew(List<CLZamowienie> lista_cyvedor, DataRow dr_kontr, bool pokazMaxSzesc)
		{
			// The branch comes from the contractor row's filia_id column, which must hold an
			// integer or int.Parse throws.
			int fi = int.Parse(dr_kontr["filia_id"].ToString());
			ZwrocStanNaMagazynieNew(lista_cyvedor, pokazMaxSzesc, fi);
		}

		public void ZwrocStanNaMagazynieNewFiliaGlowna(List<CLZamowienie> lista_cyvedor, bool pokazMaxSzesc)
		{
			using (PgSqlConnection conls = GetConnectionPostG())
			{
				// Filia główna
				int fi = 1;
				using (var command = new PgSqlCommand("SELECT filia_id FROM s_filia " +
					" WHERE centrala = 'T'", conls))
				{
					// If no branch has centrala = 'T', ExecuteScalar yields null and
					// Convert.ToInt32 turns that into 0.
					fi = Convert.ToInt32(command.ExecuteScalar());
				}

				// This call opens its own connection while the lookup connection is still held by
				// the using block.
				ZwrocStanNaMagazynieNew(lista_cyvedor, pokazMaxSzesc, fi);
			}
		}

		internal int GetBranchIdbasedOnLocalisationId(int localisationId)
		{
			string query = @"select smag.filia_id from s_lokalizacja slok
							left join s_magazyn smag 
							on smag.nr_magazynu = slok.nr_magazynu
							where lokalizacja_id = :localisationId;";
			var svdbmanager = new SVDBManager();
			using (var connection = svdbmanager.GetConnectionPostG())
			{
				// QuerySingle throws unless the localisation id matches exactly one row.
				return connection.QuerySingle<int>(query, new { localisationId });
			}
		}

		public void ZwrocStanNaMagazynieNew(List<CLZamowienie> lista_cyvedor, bool pokazMaxSzesc, int filiaId)
		{
			using (PgSqlConnection conls = GetConnectionPostG())
			{
				// All lines of the list are checked against this one warehouse of the branch.
				int nrm = ZwrocGlownyMagazynFilii(filiaId, conls);
				// One command is built once and reused for each line; only the nrmoto value
				// changes per iteration.
				PgSqlCommand sn = new PgSqlCommand(@"select stan_calkowity - stan_rezerwacji - stan_wz as stan, a.regeneracja_id 
															from magazyn m, artykul a
														where a.art_id=m.art_id and m.nr_magazynu=:nrm and nr_cyvedor=:nrmoto", conls);
				sn.Parameters.Add("nrmoto", PgSqlType.VarChar);
				sn.Parameters.AddWithValue("nrm", nrm);

				foreach (var zam in lista_cyvedor)
				{
					// Lines priced -1 or -2 are skipped, and their stock fields keep whatever they
					// held before.
					if (zam.CenaDetaliczna == -1 || zam.CenaDetaliczna == -2)
					{
						continue;
					}

					decimal iloscLok = 0;
					// iloscCent is not loaded from the database here, so it stays 0 through the
					// clamping below.
					decimal iloscCent = 0;
					String numerCyvedor = zam.NrCyvedor;
					if (zam.NrCyvedorZastepnika != "")
					{
						numerCyvedor = zam.NrCyvedorZastepnika;
					}

					sn.Parameters["nrmoto"].Value = numerCyvedor;
					// Each reader is closed on both paths before the next iteration, because the
					// connection runs one reader at a time.
					PgSqlDataReader dr = sn.ExecuteReader();
					if (dr.HasRows)
					{
						dr.Read();
						iloscLok = PBExtensions.ToDecimal(dr["stan"]);
						dr.Close();
					}
					else
					{
						dr.Close();
						// With no magazyn row for the number, the line's stock fields are left
						// unchanged.
						continue;
					}
					if (pokazMaxSzesc)
					{
						// For example, 12 available is shown as 6, while 5 stays 5.
						if (iloscLok > 5)
						{
							iloscLok = 6;
						}
						if (iloscCent > 5)
						{
							iloscCent = 6;
						}
					}
					// Reservations and issues larger than the total give a negative figure, e.g.
					// -3, which is shown as 0.
					if (iloscLok < 0)
					{
						iloscLok = 0;
					}
					if (iloscCent < 0)
					{
						iloscCent = 0;
					}
					zam.StanLokalnyPH = iloscLok;
					zam.StanCentralnyPH = iloscCent; // Bez znaczenia
				}
			}
		}
		#endregion

		#region Metoda ZwrocStanNaMagazyniePHFilie
		public void ZwrocStanNaMagazyniePHFilie(List<CLZamowienie> lista_cyvedor)
		{
			using (PgSqlConnection conls = GetConnectionPostG())
			{
				// Each entry is a '|'-separated string; field 2 is the label written to the output
				// and field 3 the warehouse number queried.
				List<string> slownik_filie_magazyny = ZwrocSlownikFilieMagazynyPH(conls);
				string sql_optimax = @"select stan_calkowity - stan_rezerwacji - stan_wz as stan 
                                                from magazyn m, artykul a
                                            where a.art_id=m.art_id and m.nr_magazynu=:nrm and nr_cyvedor=:nrmoto";

				// Sums supplier stock for the catalogue number and tags it with the catalogue
				// warehouse taken from the ustawienia settings row joined to every row.
				string sql_online_suppliers = @"SELECT 
                                                            SUM(assap.stock) AS stock, u.alternative_suppliers_catalog_warehouse AS warehouseId
                                                            FROM alternative_suppliers_stock_and_prices assap
                                                            JOIN artykul a ON a.art_id = assap.art_id
                                                            JOIN ustawienia u ON 1=1
                                                            WHERE a.nr_cyvedor = :nrmoto
                                                            GROUP BY u.alternative_suppliers_catalog_warehouse";

				PgSqlCommand sn = new PgSqlCommand(sql_optimax, conls);
				sn.Parameters.Add("nrmoto", PgSqlType.VarChar);
				sn.Parameters.Add("nrm", PgSqlType.Int);

				PgSqlCommand sn_online_suppliers = new PgSqlCommand(sql_online_suppliers, conls);
				sn_online_suppliers.Parameters.Add("nrmoto", PgSqlType.VarChar);

				foreach (var zam in lista_cyvedor)
				{
					String numerCyvedor = zam.NrCyvedor;
					if (zam.NrCyvedorZastepnika != "")
					{
						numerCyvedor = zam.NrCyvedorZastepnika;
					}

					foreach (var firmaMagazyn in slownik_filie_magazyny)
					{
						var fms = firmaMagazyn.Split(new char[] { '|' });
						var nrm = int.Parse(fms[3]);
						decimal iloscLok = 0;

						sn.Parameters["nrmoto"].Value = numerCyvedor;
						sn.Parameters["nrm"].Value = nrm;

						// cs marks that the warehouse has no stock row for this article.
						bool cs = false;

						object obj = sn.ExecuteScalar();
						// A null or empty scalar means no row, not zero stock.
						if (obj != null && obj.ToString() != "")
						{
							iloscLok = decimal.Parse(obj.ToString());
						}
						else
						{
							cs = true;
						}

						// For example, 8 becomes 6 and -1 becomes 0.
						if (iloscLok > 5)
						{
							iloscLok = 6;
						}
						if (iloscLok < 0)
						{
							iloscLok = 0;
						}

						// Applied after clamping, so a missing row is reported as -2 rather than
						// 0.
						if (cs)
						{
							iloscLok = -2;
						}
						// Appends a label|quantity| pair, with any comma turned into a dot; with
						// two warehouses the text grows like "A|6|B|-2|".
						zam.StanyFiliePH += fms[2] + "|" + iloscLok.ToString().Replace(',', '.') + "|";
					}

					sn_online_suppliers.Parameters["nrmoto"].Value = numerCyvedor;
					using (PgSqlDataReader dr = sn_online_suppliers.ExecuteReader())
					{
						// Only the first grouped row is used; with no supplier stock nothing is
						// appended.
						if (dr.Read())
						{
							int stockIndex = dr.GetOrdinal("stock");
							int warehouseIndex = dr.GetOrdinal("warehouseId");

							// A NULL sum counts as 0 stock, and a NULL warehouse setting as an
							// empty label.
							decimal stock = dr.IsDBNull(stockIndex) ? 0 : dr.GetDecimal(stockIndex);
							string warehouseId = dr.IsDBNull(warehouseIndex) ? "" : dr.GetString(warehouseIndex);

							if (stock > 5) stock = 6;
							if (stock < 0) stock = 0;
							zam.StanyFiliePH += warehouseId + "|" + stock.ToString().Replace(',', '.') + "|";
						}
					}
					// Drops the final '|' left by the last appended pair.
					zam.StanyFiliePH = zam.StanyFiliePH.Substring(0, zam.StanyFiliePH.Length - 1);
				}
			}
		}
		#endregion

		public Dictionary<int, List<StockQuantity>> GetQuantityInEachStorehouse(List<CLZamowienie> orders)
		{
			// Dapper expands the collection bound to :nrm into the IN list, so one query checks
			// every known warehouse.
			var sql_analyze_orders = @"SELECT 
										  m.nr_magazynu, stan_calkowity - stan_rezerwacji - stan_wz AS stan
									FROM magazyn m, artykul a
									WHERE 	
										 a.art_id=m.art_id 
										 AND m.nr_magazynu IN :nrm
										 AND nr_cyvedor=:nrmoto";
			var dictionaryOrdersStorehouses = new Dictionary<int, List<StockQuantity>>();
			using (PgSqlConnection conls = GetConnectionPostG())
			{
				// Maps warehouse numbers to the Loc value reported for each; its keys are the
				// warehouses queried.
				var storehouses = OnlineGetBranchesWithStorehouses();
				DynamicParameters parameters = new DynamicParameters();
				foreach (CLZamowienie order in orders)
				{
					var orderNumber = order.NrCyvedorZastepnika != "" ? order.NrCyvedorZastepnika : order.NrCyvedor;
					parameters = new DynamicParameters();
					parameters.Add(":nrm", storehouses.Keys);
					parameters.Add(":nrmoto", orderNumber);
					// Results are keyed by order.Lp, so a repeated Lp replaces the earlier entry.
					dictionaryOrdersStorehouses[order.Lp] = conls.Query(sql_analyze_orders, parameters)
						.Where(w => ((int)w.stan) > 0)
						.Select(s =>
						{
							var sqResults = new StockQuantity();
							sqResults.Loc = storehouses[s.nr_magazynu];
							sqResults.Stock = ((int)s.stan) > 6 ? 6 : (int)s.stan;
							return sqResults;
						}).ToList();
				}
			}
			return dictionaryOrdersStorehouses;
		}

		#region Metoda ZwrocDaneMagazynow
		public DataTable ZwrocDaneMagazynow(int uzyt_id, int filia_id, bool do_edycji, string upr)
		{
			// A user id of 0 lists warehouses filtered only by the upr purpose, without branch or
			// permission checks.
			if (uzyt_id == 0)
				return ZwrocDaneMagazynow(upr);
			else
				return ZwrocDaneMagazynowUpr(uzyt_id, filia_id, do_edycji, upr);
		}

		private DataTable ZwrocDaneMagazynow(string upr)
		{
			DataSet ds = new DataSet();
			PgSqlConnection conMag = GetConnectionPostG();

			string sel = "select * from s_magazyn ";
			// At most one of these matches, so the query gets at most one WHERE; any other upr
			// value lists every warehouse.
			if (upr == "Zakupy") sel += " where do_zakupow = 'T' ";
			if (upr == "Sprzedaz") sel += " where do_sprzedazy = 'T' ";
			if (upr == "RW") sel += " where DO_ROZCHOD_WEW = 'T' ";
			sel += " order by priorytet";

			PgSqlDataAdapter da = new PgSqlDataAdapter(sel, conMag);
			da.Fill(ds);
			conMag.Close();
			return ds.Tables[0];
		}

		private DataTable ZwrocDaneMagazynowUpr(int uzyt_id, int filia_id, bool do_edycji, string upr)
		{
			DataSet ds = new DataSet();
			PgSqlConnection conMag = GetConnectionPostG();

			// Editing accepts only the 'F' permission; viewing accepts 'F' or 'R'.
			String lista_upr = (do_edycji) ? "('F')" : "('F','R')";

			string warunek = "";
			if (upr == "Zakupy") warunek += " and do_zakupow = 'T' ";
			if (upr == "Sprzedaz") warunek += " and do_sprzedazy = 'T' ";
			if (upr == "RW") warunek += " and DO_ROZCHOD_WEW = 'T' ";

			string sel = "";

			// User 2 gets every warehouse of the branch with no permission join and no upr filter.
			if (uzyt_id == 2)
			{
				sel = @"select mag.* from s_magazyn mag ,s_filia f 
								where mag.FILIA_ID = F.FILIA_ID 
								  and F.FILIA_ID =:fid 	 
		    					  order by priorytet, nr_magazynu";
			}
			else
			{
				sel = @"select mag.* from s_magazyn mag ,s_filia f,UZYT_FILIA uf 
								where mag.FILIA_ID = F.FILIA_ID 
								  and F.FILIA_ID =:fid 	 
		    					  and UF.FILIA_ID = f.filia_id and Uf.UZYT_ID = :uzid 
								and UF.UPRAWNIENIE in  " + lista_upr + warunek +
								@" order by priorytet, nr_magazynu";
			}

			PgSqlCommand com = new PgSqlCommand(sel, conMag);
			// uzid is bound only when the query text contains it.
			if (uzyt_id != 2) com.Parameters.AddWithValue("uzid", uzyt_id);
			com.Parameters.AddWithValue("fid", filia_id);
			PgSqlDataAdapter da = new PgSqlDataAdapter(com);
			da.Fill(ds);
			conMag.Close();
			return ds.Tables[0];
		}
		#endregion

		#region Metoda ZapiszMagazyn
		/// <summary>
		/// Returns 'o' after a committed insert and 'b' on a rejected number or a rolled-back
		/// error.
		/// </summary>
		public char ZapiszMagazyn(List<string> ListaInsert)
		{
			using (PgSqlConnection conls = GetConnectionPostG())
			{
				PgSqlCommand coMax = new PgSqlCommand("select max(nr_magazynu) from s_magazyn ", conls);
				// max over an empty table gives DBNull; its empty text fails TryParse, so
				// numbering starts at 1, while a max of 7 gives 8.
				object maxNr = coMax.ExecuteScalar();
				int nrm = 0;
				int.TryParse(maxNr.ToString(), out nrm);
				nrm++;

				string komenda = "insert into s_magazyn (nr_magazynu,";
				// Each entry is column|value|type; the column name goes into the SQL text after
				// the SprawdzSQLInjection check.
				foreach (string kol in ListaInsert)
				{
					SprawdzSQLInjection(kol);
					string[] ko = kol.Split(new char[] { '|' });
					komenda += ko[0] + ",";
				}
				komenda = komenda.Substring(0, komenda.Length - 1);
				komenda += ") values (:nrm,";

				List<string> wartosci = new List<string>();
				foreach (string w in ListaInsert)
				{
					string[] ww = w.Split(new char[] { '|' });
					// Text types s and c are bound as :w0, :w1 and so on, in list order, so the
					// parameter numbering follows wartosci.Count.
					if (ww[2] == "s" || ww[2] == "c")
					{
						komenda += ":w" + wartosci.Count.ToString() + ",";
						wartosci.Add(ww[1]);
					}
					// Numeric types f and i go into the SQL as literals, so they must pass
					// JestLiczbaSql first; f changes a decimal comma to a dot.
					if (ww[2] == "f" || ww[2] == "i")
					{
						string liczba = (ww[2] == "f") ? ww[1].Replace(',', '.') : ww[1];
						if (!JestLiczbaSql(liczba))
						{
							// Rejected before any statement runs, so nothing is written.
							return 'b';
						}
						komenda += liczba + ",";
					}
				}
				komenda = komenda.Substring(0, komenda.Length - 1);
				komenda += ")";

				coMax = new PgSqlCommand(komenda, conls);
				coMax.Parameters.AddWithValue("nrm", nrm);
				for (int i = 0; i < wartosci.Count; i++)
				{
					coMax.Parameters.AddWithValue("w" + i.ToString(), wartosci[i]);
				}

				// The insert, the main-warehouse reset and ZapiszDaneMagazynowe for the new number
				// commit or roll back together.
				PgSqlTransaction pgt = conls.BeginTransaction();
				try
				{
					coMax.ExecuteNonQuery();
					SprawdzUstawGlownyDlaFilii(nrm, conls);
					ZapiszDaneMagazynowe(nrm, 1, false, conls);
					pgt.Commit();
					return 'o';
				}
				catch (Exception ex)
				{
					pgt.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("ZapiszMagazyn", "numer magazynu = " + nrm.ToString(), ex);
				}
				return 'b';
			}
		}

		/// <summary>
		/// Accepts "null" in any letter case, trimmed, or an invariant-culture number such as
		/// "12.5", "-3" or "1e3"; "12,5" is rejected.
		/// </summary>
		private static bool JestLiczbaSql(string tekst)
		{
			if (tekst == null) return false;
			if (string.Equals(tekst.Trim(), "null", StringComparison.OrdinalIgnoreCase)) return true;
			decimal d;
			return decimal.TryParse(tekst, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}

		private void SprawdzUstawGlownyDlaFilii(int nrmag, PgSqlConnection conn)
		{
			// If warehouse 9 of branch 3 is flagged main, every other warehouse of branch 3 is set
			// to 'N', so the branch keeps one main warehouse.
			PgSqlDataAdapter da = new PgSqlDataAdapter(@"select filia_id, glowny_dla_filii from s_magazyn 
													where glowny_dla_filii='T' and nr_magazynu=" + nrmag.ToString(), conn);
			DataSet ds = new DataSet();
			da.Fill(ds);
			// Jeżeli zapisywany/modyfikowany magazyn jest główny dla filii to pozostałe magazyny filii ustaw jako niegłówne
			if (ds.Tables[0].Rows.Count > 0)
			{
				int filia_id = int.Parse(ds.Tables[0].Rows[0]["filia_id"].ToString());
				PgSqlCommand co = new PgSqlCommand(@"update s_magazyn set glowny_dla_filii='N' where nr_magazynu<>" +
									nrmag.ToString() + " and filia_id=" + filia_id.ToString(), conn);
				co.ExecuteNonQuery();
			}
		}
		#endregion

		#region Metoda AktualizujMagazyn
		/// <summary>
		/// Returns 'o' after a committed update and 'b' after a rolled-back error.
		/// </summary>
		public char AktualizujMagazyn(List<string> ListaUpdate, int nr_mag)
		{

			using (PgSqlConnection conls = GetConnectionPostG())
			{
				PgSqlCommand coMax = null;
				string komenda = "update s_magazyn set ";
				foreach (string kol in ListaUpdate)
				{
					SprawdzSQLInjection(kol);
					string[] ko = kol.Split(new char[] { '|' });
					if (ko.Length == 3)
					{
						komenda += ko[0] + "=:" + ko[0] + ","; //Jeżeli jest 3 to znaczy, że reszta "nic nie ma" i tak NULL będzie
					}
					else
					{
						// Without exactly three parts the first segment is written as it stands,
						// so it must carry its own column=value assignment.
						komenda += ko[0] + ",";
					}
				}
				komenda = komenda.Substring(0, komenda.Length - 1);
				komenda = komenda + " where nr_magazynu= '" + nr_mag.ToString() + "'";

				coMax = new PgSqlCommand(komenda, conls);
				// A second pass binds DBNull for each three-part entry under the column's own
				// name, matching the placeholders built above.
				foreach (string kol in ListaUpdate)
				{
					string[] ko = kol.Split(new char[] { '|' });
					if (ko.Length == 3) coMax.Parameters.AddWithValue(ko[0], DBNull.Value);
				}

				// The update and the main-warehouse reset commit or roll back together.
				PgSqlTransaction pgt = conls.BeginTransaction();
				try
				{
					coMax.ExecuteNonQuery();
					SprawdzUstawGlownyDlaFilii(nr_mag, conls);
					pgt.Commit();
					return 'o';
				}
				catch (Exception ex)
				{
					pgt.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("AktualizujMagazyn", "magazyn = " + nr_mag.ToString(), ex);
				}
				return 'b';
			}
		}
		#endregion

		#region Metoda UsunMagazyn
		public Boolean UsunMagazyn(int nr_mag)
		{

			using (PgSqlConnection conls = GetConnectionPostG())
			{
				// The related data and the s_magazyn row are removed in one transaction, so an
				// error in either leaves both unchanged and returns false.
				PgSqlTransaction pgt = conls.BeginTransaction();
				PgSqlCommand delPowiaz = new PgSqlCommand("delete from s_magazyn where nr_magazynu = :nrm", conls);
				delPowiaz.Parameters.AddWithValue("nrm", nr_mag);

				try
				{
					UsunDaneMagazynowe(nr_mag, conls);
					delPowiaz.ExecuteNonQuery();
					pgt.Commit();
					return true;
				}
				catch (Exception ex)
				{
					pgt.Rollback();
					SVLog log = new SVLog();
					log.ZapiszBlad("UsunMagazyn", "numer magazynu = " + nr_mag.ToString(), ex);
					return false;
				}
			}
		}
		#endregion
	}
}
