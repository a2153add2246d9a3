/*
 * Reads and writes turnover and warehouse-value figures in PostgreSQL through the Devart provider,
 * with each method opening its own connection from GetConnectionPostG and sharing no other state.
 * One method carries a per-day warehouse value forward by adding a change to the previous day's
 * stored totals. Another deletes and rebuilds the daily, per-contractor and per-prefix summaries
 * of Obroty for a date range inside one transaction. The rest are reads: the earliest stored
 * warehouse value, and netto/brutto sums over regeneration and service turnover narrowed by
 * optional branch-level, warehouse, manager, caretaker, contractor and prefix filters.
 */
using System;
using System.Linq;
using System.Data;

using Devart.Data.PostgreSql;
using Dapper;
using System.Data.Common;

namespace SelroTro.MotoDB
{
	public partial class SVObroty : SVDBManager
	{
		/// <summary>
		/// Stores a running value for the day of data: it reads the previous day's row, adds netto
		/// and ilosc to it, and writes the sum to the row for data's date, updating it if present
		/// and inserting it otherwise. For example, a previous day of netto 100 and ilosc 5 plus a
		/// call with 20 and 2 stores 120 and 7.
		/// </summary>
		public bool ZapiszPrzyrostWartosciMagazynu(int filia_id, int nr_magazynu, decimal netto, decimal ilosc, DateTime data)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand comm = new PgSqlCommand();
				comm.Connection = conn;

				try
				{
					comm.CommandText = "select netto,ilosc from Magazyn_wartosc where data = :data and filia_id = :fid and nr_magazynu = :nrm";
					comm.Parameters.AddWithValue("fid", filia_id);
					comm.Parameters.AddWithValue("nrm", nr_magazynu);
					// The lookup uses the previous calendar day and compares data exactly, while
					// the later update compares date(data).
					comm.Parameters.AddWithValue("data", data.Date.AddDays(-1));


					// These stay zero when there is no previous-day row, so the first stored day
					// holds only the change passed in.
					decimal netto_temp = 0;
					decimal ilosc_temp = 0;

					PgSqlDataReader reader = comm.ExecuteReader();
					// Read is called before HasRows, and only the first returned row is used.
					reader.Read();
					if (reader.HasRows)
					{
						// Values go through their string form; a NULL column gives an empty
						// string, which TryParse turns into 0.
						Decimal.TryParse(reader.GetValue(reader.GetOrdinal("netto")).ToString(), out netto_temp);
						Decimal.TryParse(reader.GetValue(reader.GetOrdinal("ilosc")).ToString(), out ilosc_temp);
					}
					reader.Close();

					string update = " update Magazyn_Wartosc set  netto = :netto,\r\n" +
													"\t\t\t\t\t\t\t\t\t\t\t\t\t\t     \t ilosc = :ilosc\t\r\n" +
													"\t\t\t\t\t\t\t\t\t\t\t\t\t\t   where date(data) = :data \r\n" +
													"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t and filia_id = :fid\r\n" +
													"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t and nr_magazynu = :nrm";


					string insert = " insert into Magazyn_wartosc (data, Netto, Ilosc, Filia_id, nr_magazynu)\r\n" +
													"                                                    values (:data,:netto,:ilosc,:fid,:nrm)";

					// The same command is reused, so fid and nrm stay bound and the data parameter
					// is moved from the previous day to the current date; the update and the
					// insert then share the same five parameters.
					comm.CommandText = update;
					comm.Parameters.AddWithValue("netto", netto_temp + netto);
					comm.Parameters.AddWithValue("ilosc", ilosc_temp + ilosc);
					comm.Parameters["data"].Value = data.Date;

					// ExecuteNonQuery returns the number of affected rows, so zero means there is
					// no row for that day yet and one is inserted.
					if (comm.ExecuteNonQuery() == 0)
					{
						comm.CommandText = insert;
						comm.ExecuteNonQuery();
					}
					return true;
				}
				catch
				{
					// Any exception, including a failed connection, is reported to the caller only
					// as false.
					return false;
				}
			}
		}

		/// <summary>
		/// Deletes and then rebuilds three summary tables for the inclusive range dataOd to dataDo,
		/// in a transaction so the deletes and inserts are committed together or rolled back
		/// together.
		/// </summary>
		public bool PodsumujWartoscObotow(DateTime dataOd, DateTime dataDo)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlTransaction t = conn.BeginTransaction();

				try
				{
					// Dapper binds the anonymous object's properties by name to the :dataOd and
					// :dataDo placeholders.
					var parametry = new { dataOd, dataDo };

					// Deleting the range first means that rerunning for the same dates does not
					// duplicate summary rows.
					conn.Execute(@"delete from Obroty_Dzien where date(data) between date(:dataOd) and date(:dataDo)", parametry);
					conn.Execute(@"delete from OBROTY_KONTRAHENT where date(data) between date(:dataOd) and date(:dataDo)", parametry);
					conn.Execute(@"delete from OBROTY_PREFIKS where date(data) between date(:dataOd) and date(:dataDo)", parametry);

					// Grouping is by the full data value rather than date(data), so source rows
					// with different times on the same day produce separate summary rows.
					conn.Execute("insert into Obroty_Dzien \r\n\t\t\t\t\t\t\t\t\t\t    (data,  netto,  brutto,  marza,  ilosc,  netto_pg,  brutto_pg,  marza_pg,  ilosc_pg, \r\n                                                filia_id,  nr_magazynu)\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t(\r\n                                                        select \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    \tdata, sum(netto), sum(brutto), sum(marza), sum(ilosc), sum(netto_pg), \r\n                                                            sum(brutto_pg), sum(marza_pg), sum(ilosc_pg), filia_id, nr_magazynu \r\n\t\t\t\t\t\t\t\t\t                    from Obroty \r\n                                                        where date(data) between date(:dataOd) and date(:dataDo) \r\n                                                        group by data,filia_id,nr_magazynu\r\n                                                    )", parametry);

					// The same sums are produced per contractor, branch and warehouse, through a
					// derived table selected as p.*.
					conn.Execute("insert into Obroty_Kontrahent \r\n\t\t\t\t\t\t\t\t\t\t\t\t(Kontr_id,data, netto, brutto, marza, ilosc, netto_pg, brutto_pg, marza_pg, \r\n                                                ilosc_pg, filia_id, nr_magazynu)\r\n\t\t\t\t\t\t\t\t\t\tselect p.* from \r\n\t\t\t\t\t\t\t\t\t\t\t(\r\n                                                select Kontr_id, data, sum(netto), sum(brutto), sum(marza), sum(ilosc), sum(netto_pg), \r\n                                                sum(brutto_pg), sum(marza_pg), sum(ilosc_pg), filia_id, nr_magazynu \r\n\t\t\t\t\t\t\t\t\t\t        from Obroty where date(data) between date(:dataOd) and date(:dataDo)\r\n                                                group by Kontr_id,data,filia_id,nr_magazynu\r\n                                            ) p", parametry);

					// The same sums are produced per prefix, branch and warehouse.
					conn.Execute("insert into Obroty_Prefiks \r\n\t\t\t\t\t\t\t\t\t\t\t\t(prefiks,data, netto, brutto, marza, ilosc, netto_pg, brutto_pg, marza_pg, ilosc_pg, \r\n                                                filia_id, nr_magazynu)\r\n\t\t\t\t\t\t\t\t\t\t\tselect prefiks,data, sum(netto), sum(brutto), sum(marza), sum(ilosc), sum(netto_pg), \r\n                                                    sum(brutto_pg), sum(marza_pg), sum(ilosc_pg), filia_id, nr_magazynu\r\n\t\t\t\t\t\t\tfrom Obroty where date(data) between date(:dataOd) and date(:dataDo) group by prefiks,data,filia_id,nr_magazynu", parametry);

					t.Commit();
					return true;
				}
				catch
				{
					// On any failure the transaction is undone, leaving the previous summaries in
					// place, and false is returned.
					t.Rollback();
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the earliest row for the warehouse across all branches as strings [data, netto,
		/// ilosc], or today's short date with "0" and "0" when none exists; date text depends on
		/// the current culture.
		/// </summary>
		public string[] ZwrocWartoscPoczatkowaMagazynu(int nr_magazynu)
		{
			string[] result = new string[0];

			using (PgSqlConnection conn = GetConnectionPostG())
			{
				PgSqlCommand comm = new PgSqlCommand("select data, netto,ilosc from MAGAZYN_WARTOSC where nr_magazynu = :nrm order by data", conn);
				comm.Parameters.AddWithValue("nrm", nr_magazynu);

				PgSqlDataReader reader = comm.ExecuteReader();
				reader.Read();
				if (reader.HasRows)
				{
					// Ordering by data makes this first row the earliest one.
					result = new string[] { reader[0].ToString(), reader[1].ToString(), reader[2].ToString() };
				}
				else
				{
					result = new string[] { DateTime.Now.ToShortDateString(), "0", "0" };
				}
				reader.Close();

				return result;
			}
		}

		/// <summary>
		/// Returns [netto, brutto] summed over obroty_regeneracje for the inclusive date range and
		/// branch; zero nr_magazynu or manager_id and a null opiekun_id each skip their filter.
		/// </summary>
		public decimal[] ZwrocObrotyRegeneracjeSuma(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                string sql = @"select sum(netto) netto, sum(brutto) brutto 
                                    from obroty_regeneracje
                                    where date(data) between date(:data_od) and date(:data_do) 
                                    and filia_id = :fid ";

				PgSqlCommand comm = new PgSqlCommand();
				comm.Connection = conn;
				comm.Parameters.AddWithValue("data_od", dataPocz);
				comm.Parameters.AddWithValue("data_do", dataKon);
				comm.Parameters.AddWithValue("fid", filia_id);

				if (nr_magazynu != 0)
				{
					// Only the dates and branch are bound parameters; the optional integer filters
					// are written into the SQL text.
					sql += " and nr_magazynu = " + nr_magazynu.ToString();
				}

				if (manager_id != 0)
				{
					// Keeps rows whose prefix belongs to any article managed by that user.
					sql += " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id.ToString() + ")";
				}

				if (opiekun_id != null)
				{
					// Keeps rows whose contractor has nr_obslugi equal to opiekun_id; unlike the
					// other filters, a value of 0 still filters here.
					sql += " and kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id.ToString() + ")";
				}

				decimal[] results = new decimal[2];

				comm.CommandText = sql;
				PgSqlDataReader reader = comm.ExecuteReader();

				if (reader.Read())
				{
					// An aggregate query returns one row even with no matches, and SUM over no
					// rows is NULL, so the array stays {0, 0} in that case.
					if(!reader.IsDBNull(0))
					{
						results = new decimal[]{
							reader.GetDecimal(0),
							reader.GetDecimal(1)
						};
					}
				}
				reader.Close();

				return results;
			}
		}

		/// <summary>
		/// Same filters and result shape as the regeneration sum, but over obroty_uslugi, with the
		/// reader disposed by its using block.
		/// </summary>
		public decimal[] ZwrocObrotyUslugiSuma(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id)
		{
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                string sql = @"select sum(netto) netto, sum(brutto) brutto 
                              from obroty_uslugi  
                              where date(data) between date(:data_od) and date(:data_do)  
                                and filia_id = :fid ";

				PgSqlCommand comm = new PgSqlCommand();
				comm.Connection = conn;
				comm.Parameters.AddWithValue("data_od", dataPocz);
				comm.Parameters.AddWithValue("data_do", dataKon);
				comm.Parameters.AddWithValue("fid", filia_id);

				if (nr_magazynu != 0)
				{
					sql += " and nr_magazynu = " + nr_magazynu.ToString();
				}

				if (manager_id != 0)
				{
					sql += " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id.ToString() + ")";
				}

				if (opiekun_id != null)
				{
					sql += " and kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id.ToString() + ")";
				}

				comm.CommandText = sql;
				
				using (PgSqlDataReader reader = comm.ExecuteReader())
				{
					decimal[] results = new decimal[2];

					if (reader.Read() && !reader.IsDBNull(0))
					{

						results = new decimal[]{
							reader.GetDecimal(0),
							reader.GetDecimal(1)							
						};						
					}

					return results;
				}
			}
		}

		/* Szczegóły */
		
		#region Szczegóły

		public decimal[] ZwrocObrotyRegeneracjeSzczegoly(DateTime dataPocz, DateTime dataKon, int kontr_id, string prefiks, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id)
		{
			// Adds optional contractor and prefix filters to the regeneration sum; kontr_id 0
			// means all contractors.
			using (PgSqlConnection conn = GetConnectionPostG())
			{
				string sql = @"select sum(netto) netto, sum(brutto) brutto 
                                 from obroty_regeneracje 
                                 where date(data) between date(:data_od) and date(:data_do) and filia_id = :fid ";

				PgSqlCommand comm = new PgSqlCommand();
				comm.Connection = conn;
				comm.Parameters.AddWithValue("data_od", dataPocz);
				comm.Parameters.AddWithValue("data_do", dataKon);
				comm.Parameters.AddWithValue("fid", filia_id);

				if (nr_magazynu != 0)
				{
					sql += " and nr_magazynu =  " + nr_magazynu.ToString();
				}

				if (manager_id != 0)
				{
					sql += " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id.ToString() + ")";
				}

				if (opiekun_id != null)
				{
					sql += " and kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id.ToString() + ")";
				}

				if (kontr_id != 0)
				{
					sql += " and kontr_id = " + kontr_id.ToString();
				}

				// An empty prefix skips the filter, while null passes this check and is bound as
				// "", matching only rows with an empty prefix.
				if (prefiks != "")
				{
					sql += " and prefiks = :prefiks";
					comm.Parameters.AddWithValue("prefiks", prefiks ?? "");
				}

				comm.CommandText = sql;

				decimal[] results = new decimal[2];

				PgSqlDataReader reader = comm.ExecuteReader();
				if (reader.Read() && !reader.IsDBNull(0))
				{
					results = new decimal[]{
										reader.GetDecimal(0),
										reader.GetDecimal(1)
									};
				}
				reader.Close();

				return results;
			}
		}

		public decimal[] ZwrocObrotyUslugiSzczegoly(DateTime dataPocz, DateTime dataKon, int kontr_id, string prefiks, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id)
		{
			// Same as the regeneration details, but over obroty_uslugi.
			using (PgSqlConnection conn = GetConnectionPostG())
			{
                string sql = @"select sum(netto) netto, sum(brutto) brutto 
                                 from obroty_uslugi
                                 where date(data) between date(:data_od) and date(:data_do)  and filia_id = :fid ";


				PgSqlCommand comm = new PgSqlCommand();
				comm.Connection = conn;
				comm.Parameters.AddWithValue("data_od", dataPocz);
				comm.Parameters.AddWithValue("data_do", dataKon);
				comm.Parameters.AddWithValue("fid", filia_id);

				if (nr_magazynu != 0)
				{
					sql += " and nr_magazynu = " + nr_magazynu.ToString();
				}

				if (manager_id != 0)
				{
					sql += " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id.ToString() + ")";
				}

				if (opiekun_id != null)
				{
					sql += " and kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id.ToString() + ")";
				}

				if (kontr_id != 0)
				{
					sql += " and kontr_id = " + kontr_id.ToString();
				}

				// The same empty-versus-null prefix rule applies here.
				if (prefiks != "")
				{
					sql += " and prefiks = :prefiks";
					comm.Parameters.AddWithValue("prefiks", prefiks ?? "");
				}

				comm.CommandText = sql;

				decimal[] results = new decimal[2];

				PgSqlDataReader reader = comm.ExecuteReader();
				// With no matching rows the sums are NULL and {0, 0} is returned.
				if (reader.Read() && !reader.IsDBNull(0))
				{
					results = new decimal[]{
										reader.GetDecimal(0),
										reader.GetDecimal(1)
									};
				}
				reader.Close();

				return results;
			}
		}

		#endregion

	}
}
