/*
 * Reads warehouse documents (dokument_mag rows with rodzaj 'W') of a contractor that still hold
 * unsettled positions, meaning positions with docelowo 'G' or 'F' and no doksp_id. DajIloscWz
 * counts these documents and DajWzLista pages through them with the same grouped query.
 * DajWzSzczegolyNaglowek and DajWzSzczegolyPozycje show one document and its unsettled positions.
 * Documents and positions with status 'S' are excluded, and so are documents with bit value 2 set
 * in znacznik_mag. Sort phrases are built by ZwrocFrazeSortowaniaWz from its column map.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Serwis.Wz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace SelroTro.MotoDB
{
	public partial class SVSerwis : SVDBManager
	{
		/// <summary>
		/// Maps the sort names a caller may pass to columns of the grouped result.
		/// ZwrocFrazeSortowaniaWz turns any name not listed here into dokmag_id.
		/// </summary>
		private readonly Dictionary<string, string> _kolumnySortowaniaWzPrzemapowanie = new Dictionary<string, string>
		{
			{ "id", "dokmag_id" },
			{ "data_wystawienia", "data_wystawienia" },			
		};

		/// <summary>
		/// Counts the documents that DajWzLista pages through. It uses the same WHERE, GROUP BY and
		/// HAVING but has no prints join, so it equals the listed row total only while each
		/// document has at most one prints row. The per-document sums in the inner query do not
		/// change the count.
		/// </summary>
		public int DajIloscWz(int kontrId, DateTime dataOd, DateTime dataDo)
		{
			var command = @"select 
									count(1) ilosc
								from 
									(select 	
										d.dokmag_id,
										d.numer,	
										d.data_wystawienia,
										sum (case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) iloscPozycjiNierozliczonych,	
										sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( p.cena * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyNetto,	
										sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( round( p.cena * (1+v.procent_vat / 100),2) * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyBrutto		
									from 
										DOKUMENT_mag d , pozycja p, s_stawka_vat v
									where 
										D.rodzaj = 'W' and 
										D.Status <> 'S' and 
										p.DOKMAG_ID = d.dokmag_id and 
										p.status <> 'S' and 
										p.nr_stawki_vat = v.NR_STAWKI_VAT
										and (d.znacznik_mag & 2 = 0)
										and d.kontr_id = :kontrId
										and d.data_wystawienia >= :dataOd and d.data_wystawienia < :dataDo
									group by 
										d.dokmag_id, d.numer, d.data_wystawienia
									having sum(case when p.doksp_id is null then 1 else 0 end) > 0
										) dane										
					";

			using (var connection = GetConnectionPostG())
			{
				using (var cmd = new PgSqlCommand(command, connection))
				{
					cmd.Parameters.Add("kontrId", kontrId);
					cmd.Parameters.Add("dataOd", dataOd.Date);
					// The upper bound is the midnight after dataDo, used with "<", so every time
					// on the dataDo day is included.
					cmd.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
					using (var dr = cmd.ExecuteReader())
					{
						// An aggregate over the derived table always returns one row; 0 when no
						// document qualifies.
						dr.Read();
						return dr.GetInt(0);
					}
				}
			}

		}

		/// <summary>
		/// Builds the ORDER BY text for the warehouse document list. The direction is ASC only when
		/// the trimmed argument equals "asc" in any case, and DESC otherwise. The column comes from
		/// the map or defaults to dokmag_id, so caller text never reaches the SQL. Examples:
		/// ("data_wystawienia", " asc ") gives " data_wystawienia ASC", and ("numer", null) gives "
		/// dokmag_id DESC".
		/// </summary>
		private string ZwrocFrazeSortowaniaWz(string kolumnaSortowanie, string kierunekSortowania)
		{
			string sortKolumna = "dokmag_id";
			kierunekSortowania = !string.IsNullOrWhiteSpace(kierunekSortowania) && kierunekSortowania.Trim().Equals("ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
			if (!string.IsNullOrWhiteSpace(kolumnaSortowanie))
			{
				sortKolumna = _kolumnySortowaniaWzPrzemapowanie.ContainsKey(kolumnaSortowanie) ? _kolumnySortowaniaWzPrzemapowanie[kolumnaSortowanie] : sortKolumna;
			}
			return " " + sortKolumna + " " + kierunekSortowania;
		}
		public List<WzNaglowekDto> DajWzLista(int kontrId, DateTime dataOd, DateTime dataDo, string nazwaKolumnySortowania, string kierunekSortowania, int limit, int offsetStrony)
		{
			// Each sum multiplies a 0/1 flag, so only unsettled positions contribute. Netto per
			// position is round(round(cena*ilosc,2)*kurs,2), and brutto rounds the gross unit
			// price first. Example with cena 12.50, ilosc 3, VAT 23% and kurs 1: netto 37.50;
			// gross unit 15.375 rounds to 15.38, so brutto is 46.14 and sumaVat is 8.64. HAVING
			// keeps a document when any position lacks doksp_id, whatever its docelowo, so a
			// listed document can show zero unsettled positions and zero sums.
			var query = @"select 
									dokmag_id, 
									numer,	
									data_wystawienia,
									iloscPozycjiNierozliczonych,	
									sumaDoZaplatyNetto,	
									sumaDoZaplatyBrutto,
									sumaDoZaplatyBrutto - sumaDoZaplatyNetto as sumaVat,
									wdr.id idWydruku
								from 
									(select 	
										d.dokmag_id,
										d.numer,	
										d.data_wystawienia,
										sum (case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) iloscPozycjiNierozliczonych,	
										sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( p.cena * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyNetto,	
										sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( round( p.cena * (1+v.procent_vat / 100),2) * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyBrutto
									from 
										pozycja p, s_stawka_vat v, DOKUMENT_mag d
										
									where 
										D.rodzaj = 'W' and 
										D.Status <> 'S' and 
										p.DOKMAG_ID = d.dokmag_id and 
										p.status <> 'S' and 
										p.nr_stawki_vat = v.NR_STAWKI_VAT 
										and (d.znacznik_mag & 2 = 0) 
										and d.kontr_id = :kontrId 
										and d.data_wystawienia >= :dataOd and d.data_wystawienia < :dataDo 
									group by 
										d.dokmag_id, d.numer, d.data_wystawienia 
									having sum(case when p.doksp_id is null then 1 else 0 end) > 0
										) dane left outer join prints wdr on wdr.document_id = dane.dokmag_id				
									order by @sort
									limit :limit offset :offset
									";

			var fraza = ZwrocFrazeSortowaniaWz(nazwaKolumnySortowania, kierunekSortowania);
			// ORDER BY sits outside the derived table, so the mapped names refer to the columns of
			// dane.
			query = query.Replace("@sort", fraza);
			var resultData = new List<WzNaglowekDto>();
			using (var connection = GetConnectionPostG())
			{
				using (var cmd = new PgSqlCommand(query, connection))
				{
					cmd.Parameters.Add("kontrId", kontrId);
					cmd.Parameters.Add("dataOd", dataOd.Date);
					cmd.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
					cmd.Parameters.Add("limit", limit);
					// A zero-based page index times the page size: page 3 with limit 10 skips 30
					// rows.
					var offset = offsetStrony * limit;
					cmd.Parameters.Add("offset", offset);
					using (var dr = cmd.ExecuteReader())
					{

						while (dr.Read())
						{
							var dokmagId = dr.GetInt(0);
							var numer = dr.GetString(1);
							var dataWystawienia = dr.GetDateTime(2);
							var iloscPozycjiNierozliczonych = dr.GetInt(3);
							var sumaDoZaplatyNetto = dr.GetDecimal(4);
							// Columns are read by position: index 5 is the gross sum and index 6
							// the derived VAT, as in the select list order.
							var sumaDoZaplatyVat = dr.GetDecimal(6);
							var sumaDoZaplatyBrutto = dr.GetDecimal(5);
							// The prints join is outer, so idWydruku is null for a document with
							// no prints row, and a document with several prints rows appears once
							// per row.
							int? idWydruku = dr.IsDBNull(7) ? (int?)null : dr.GetInt(7);
							resultData.Add(new WzNaglowekDto
							{
								DataWystawienia = dataWystawienia,
								Id = dokmagId,
								Numer = numer,
								IloscNierozliczonych = iloscPozycjiNierozliczonych,
								SumaNierozliczonaNetto = sumaDoZaplatyNetto,
								SumaNierozliczonaVAT = sumaDoZaplatyVat,
								SumaNierozliczonaBrutto = sumaDoZaplatyBrutto,
								IdWydruku = idWydruku,
							});
						}
					}
					return resultData;
				}

			}
		}

		/// <summary>
		/// Returns header totals for one document from the same grouped sums as the list, with VAT
		/// computed in C# as brutto minus netto. Id is copied from the argument, not read back from
		/// the row.
		/// </summary>
		public WzNaglowekDto DajWzSzczegolyNaglowek(int dokmagId)
		{
			var query = @"select 						
										d.numer,	
									d.data_wystawienia,
									sum (case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) iloscPozycjiNierozliczonych,	
									sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( p.cena * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyNetto,	
									sum ((case when p.docelowo in  ('G','F') and p.doksp_id is null then 1 else 0 end) * round( round( round( p.cena * (1+v.procent_vat / 100),2) * ilosc,2) * d.kurs, 2)) as sumaDoZaplatyBrutto		
								from 
									DOKUMENT_mag d , pozycja p, s_stawka_vat v
								where 
									D.rodzaj = 'W' and 
									D.Status <> 'S' and 
									p.DOKMAG_ID = d.dokmag_id and 
									p.status <> 'S' and 
									p.nr_stawki_vat = v.NR_STAWKI_VAT
									and (d.znacznik_mag & 2 = 0)					
									and d.dokmag_id = :dokmagId
								group by 
									d.numer, d.data_wystawienia
								having sum(case when p.doksp_id is null then 1 else 0 end) > 0";



			using (var connection = GetConnectionPostG())
			{
				using (var cmd = new PgSqlCommand(query, connection))
				{
					cmd.Parameters.Add("dokmagId", dokmagId);
					using (var dr = cmd.ExecuteReader())
					{

						// The caller must pass a document that the filters and the HAVING clause
						// keep. Otherwise the query returns no row and the getters below have no
						// current row to read.
						dr.Read();

						var numer = dr.GetString(0);
						var dataWystawienia = dr.GetDateTime(1);
						var iloscPozycjiNierozliczonych = dr.GetInt(2);
						var sumaDoZaplatyNetto = dr.GetDecimal(3);
						var sumaDoZaplatyBrutto = dr.GetDecimal(4);
						var sumaDoZaplatyVat = sumaDoZaplatyBrutto - sumaDoZaplatyNetto;
						return new WzNaglowekDto
						{
							DataWystawienia = dataWystawienia,
							Id = dokmagId,
							IloscNierozliczonych = iloscPozycjiNierozliczonych,
							Numer = numer,
							SumaNierozliczonaBrutto = sumaDoZaplatyBrutto,
							SumaNierozliczonaNetto = sumaDoZaplatyNetto,
							SumaNierozliczonaVAT = sumaDoZaplatyVat
						};


					}
				}
			}
		}

		/// <summary>
		/// Returns one document's unsettled positions. The position filters sit in the join
		/// condition with dokument_mag, so only rows with docelowo 'G' or 'F' and no doksp_id
		/// remain: the same positions whose count is shown in the header.
		/// </summary>
		public List<WzPozycjaDTO> DajWzSzczegolyPozycje(int dokmagId)
		{
			string query = @"select 								
					p.poz_id,
					a.prefiks,
					a.indeks, 
					a.nazwa,
					p.ilosc,
					sv.oznaczenie stawkaVat,
					jm.oznaczenie jm,
					p.cena,					
					p.wartosc_vat 															
				from 
					pozycja p join dokument_mag d on 
						D.rodzaj = 'W' and 
						D.Status <> 'S' and 
						p.DOKMAG_ID = d.dokmag_id and 
						p.status <> 'S' and 
						d.znacznik_mag & 2 = 0 and 
						d.dokmag_id = :dokmagId and
						p.docelowo in  ('G','F') and p.doksp_id is null
					join artykul a on a.art_id = p.art_id
					join s_stawka_vat sv on 
						p.nr_stawki_vat = sv.NR_STAWKI_VAT
					join s_jednostka_miary jm on jm.nr_jednostki_miary = a.nr_jednostki_miary	";




			var resultData = new List<WzPozycjaDTO>();
			using (var connection = GetConnectionPostG())
			{
				using (var cmd = new PgSqlCommand(query, connection))
				{
					cmd.Parameters.Add("dokmagId", dokmagId);
					using (var dr = cmd.ExecuteReader())
					{

						while (dr.Read())
						{
							
							var pozId = dr.GetInt(0);
							var prefiks = dr.GetString(1);
							var indeks = dr.GetString(2);
							var nazwa = dr.GetString(3);
							var ilosc = dr.GetDecimal(4);
							var stawkaVat = dr.GetString(5);
							var jednostkaMiary = dr.GetString(6);
							var cenaNetto = dr.GetDecimal(7);							
							var wartoscVat = dr.GetDecimal(8);

							// Netto is rounded half away from zero to 2 places, as round does for
							// PostgreSQL numeric: 3 × 12.345 = 37.035 becomes 37.04. Brutto adds
							// the stored wartosc_vat, so VAT is not recomputed from the rate here.
							var sumaNetto = Math.Round(cenaNetto * ilosc, 2, MidpointRounding.AwayFromZero);
							var sumaBrutto = sumaNetto + wartoscVat;
							resultData.Add(new WzPozycjaDTO
							{
								PozId = pozId,								
								CenaNetto = cenaNetto,
								Ilosc = ilosc,
								Prefiks = prefiks,
								Indeks = indeks,
								StawkaVat = stawkaVat,
								JednostkaMiary = jednostkaMiary,
								Nazwa = nazwa,
								KwotaVat = wartoscVat,
								KwotaNetto = sumaNetto,
								KwotaBrutto = sumaBrutto
							});
						}

					}
					return resultData;
				}
			}

		}

	}
}
