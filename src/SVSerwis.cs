/*
 * Reads sales invoices (dokument_sp rows with rodzaj 'F') and correction documents (rodzaj 'K') of
 * a contractor: paged lists, single headers and positions. The list methods turn a StatusSplacenia
 * value into a payment condition and an optional due-date condition, then splice these and a sort
 * phrase from ZwrocFrazeSortowaniaFaktur into the SQL text. They fetch the total through
 * ZwrocIloscFa on the same connection before reading the page. The payment flag compares the
 * summed payments in wierzytelnosc_splata (status other than 'S') with the amount of the
 * receivable in wierzytelnosc. The Binding variants cover corrections and count only positions
 * with status 'K'.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Serwis.Faktury;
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
		/// Holds codes for status values that compare splaconaZnacznik with a single flag; looking
		/// up a value not held here throws KeyNotFoundException. Every method sends ENiesplacone to
		/// defNiesplacone first, so only ESplacone ('T') and ENiesplaconePrzeterminowane ('N')
		/// reach the lookup. The second is an exact match: it leaves out 'C' and adds no due-date
		/// condition.
		/// </summary>
		private readonly Dictionary<StatusSplacenia, string> _splaceniePrzekodowanie = new Dictionary<StatusSplacenia, string>
		{
			{StatusSplacenia.ESplacone, "T" },
			{StatusSplacenia.ENiesplacone, "N" },
			{StatusSplacenia.ENiesplaconePrzeterminowane, "N" },
		};
		/// <summary>
		/// Sort names a caller may pass, mapped to columns of the invoice lists; any other name
		/// falls back to doksp_id.
		/// </summary>
		private readonly Dictionary<string, string> _kolumnySortowaniaFaPrzemapowanie = new Dictionary<string, string>
			{
				{ "id", "doksp_id" },
				{ "data_wystawienia", "data_wystawienia" },
				{ "termin_platnosci", "termin_platnosci" },
			};

		/// <summary>
		/// Unpaid condition shared by several statuses. It accepts both 'N' and 'C', the flag given
		/// to a receivable whose summed payments are smaller in absolute value than its amount.
		/// </summary>
		private const string defNiesplacone = " splaconaZnacznik IN('N','C')";
		/// <summary>
		/// Payment filter chosen by the caller. EWszytkie adds no payment condition, while
		/// ETylkoPrzeterminowane and ETylkoNiesplacone add a due-date test against today.
		/// </summary>
		public enum StatusSplacenia
		{
			ESplacone,
			ENiesplacone,
			ENiesplaconePrzeterminowane,
			EWszytkie,
			ETylkoPrzeterminowane,
			ETylkoNiesplacone,
		}

		/// <summary>
		/// Counts invoices (rodzaj 'F', or the given rodzaj: 'K' for ZwrocFakturyBinding) for the
		/// same filter as the list queries so the caller can page. It runs on the caller's open
		/// connection. The date range is inclusive of dataDo: the upper bound is the next
		/// midnight, used with "&lt;".
		/// </summary>
		public int ZwrocIloscFa(
			PgSqlConnection polaczenie,
			int kontrId,
			DateTime dataOd,
			DateTime dataDo,
			StatusSplacenia statusSplacenia,
			string rodzajDokumentu = "F")
		{
			string warunkiSplacenia;
			string rodzaj = "";
			string terminPlatnosciWarunek = "";
			string terminPlatnosciWarunekNiesplacone = "";
			// The cut-off is today's date from the local clock. Overdue means termin_platnosci
			// before today, so an invoice due today is not yet overdue.
			DateTime dataPorownawczaPrzeterminowane = DateTime.Now.Date;
			// ETylkoPrzeterminowane takes unpaid or partly paid invoices due before today, and
			// ETylkoNiesplacone takes those due today or later. Together the two split the
			// defNiesplacone set by due date.
			if (statusSplacenia == StatusSplacenia.ETylkoPrzeterminowane)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunek = " and sp.termin_platnosci < :terminPlatnosciWarunek";
			}
			else if (statusSplacenia == StatusSplacenia.ETylkoNiesplacone)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunekNiesplacone = " and sp.termin_platnosci >= :terminPlatnosciWarunek";
			}
			else if (statusSplacenia == StatusSplacenia.ENiesplacone)
			{
				// As in ZwrocFaktury: unpaid counts partly paid ('C') invoices too.
				warunkiSplacenia = defNiesplacone;
			}
			else if (statusSplacenia != StatusSplacenia.EWszytkie)
			{
				// Reached only by ESplacone and ENiesplaconePrzeterminowane; the flag is bound as
				// the :rodzaj parameter rather than pasted into the text.
				rodzaj = _splaceniePrzekodowanie[statusSplacenia];
				warunkiSplacenia = " splaconaZnacznik = :rodzaj ";
			}
			else
			{
				// With no payment condition, "1=1" keeps the outer WHERE valid once the
				// placeholder is replaced.
				warunkiSplacenia = " 1=1 ";
			}

			// The payment condition goes in the outer query because splaconaZnacznik is an alias
			// computed in the inner one. Flag example for a receivable of 100: no payments gives
			// w.splacona, payments of 40 give 'C', 100 give 'T', and 120 give 'N'. Replace applies
			// only to the last literal of the concatenation, which is where @rodzaj sits; a
			// placeholder moved into an earlier piece would stay in the SQL.
			using (var command = new PgSqlCommand(@"
					select count(1) ileFaktur from (
					SELECT
					 CASE
						 WHEN wsp.wartosc IS NULL THEN w.splacona
						 WHEN ABS(wsp.wartosc) < ABS(w.wartosc) THEN 'C'
							WHEN wsp.wartosc = w.wartosc THEN 'T'
							ELSE 'N' END as splaconaZnacznik
					FROM
						dokument_sp sp join wierzytelnosc w on sp.doksp_id = w.doksp_id left outer join
						(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc, sum(ws.wartosc_pln)AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty
						FROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id
					WHERE
						w.typ in ('P','W','F') and
						sp.kontr_id = :kontrId 	and sp.rodzaj = :rodzajDokumentu					
						and sp.data_wystawienia >= :dataOd and sp.data_wystawienia < :dataDo 
						" + terminPlatnosciWarunek + @" 
						" + terminPlatnosciWarunekNiesplacone + @" 
						) dane where @rodzaj".Replace("@rodzaj", warunkiSplacenia), polaczenie))
			{
				command.Parameters.Add("kontrId", kontrId);
				command.Parameters.Add("rodzajDokumentu", rodzajDokumentu);
				command.Parameters.Add("dataOd", dataOd.Date);
				command.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
				// Parameters are added only when their placeholder is in the text, so rodzaj and
				// the due-date value are bound only for the branches that use them.
				if (!string.IsNullOrWhiteSpace(rodzaj))
				{
					command.Parameters.Add("rodzaj", rodzaj);
				}

				if (!string.IsNullOrEmpty(terminPlatnosciWarunek) || !string.IsNullOrEmpty(terminPlatnosciWarunekNiesplacone))
				{
					command.Parameters.Add("terminPlatnosciWarunek", dataPorownawczaPrzeterminowane);
				}
				using (var dr = command.ExecuteReader())
				{
					// count(1) over the derived table always returns exactly one row.
					dr.Read();
					return dr.GetInt(0);
				}
			}
		}

		/// <summary>
		/// Returns one page of invoices (rodzaj 'F') and puts the total in iloscFaktur. The status
		/// branches build the same conditions as ZwrocIloscFa, which is called with its default
		/// rodzaj 'F', so the count and the page apply the same filters.
		/// </summary>
		public List<FakturaNaglowekDto> ZwrocFaktury(DateTime dataOd, DateTime dataDo, int kontrId, StatusSplacenia statusSplacenia, int offsetStrony, int limit, string sortNazwaKolumny, string sortKierunek, out int iloscFaktur)
		{
			string warunkiSplacenia = "";
			string rodzaj = "";
			string terminPlatnosciWarunek = "";
			string terminPlatnosciWarunekNiesplacone = "";
			DateTime dataPorownawczaPrzeterminowane = DateTime.Now.Date;
			if (statusSplacenia == StatusSplacenia.ETylkoPrzeterminowane)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunek = " and sp.termin_platnosci < :terminPlatnosciWarunek";
			}
			else if (statusSplacenia == StatusSplacenia.ETylkoNiesplacone)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunekNiesplacone = " and sp.termin_platnosci >= :terminPlatnosciWarunek";
			}
			else if (statusSplacenia != StatusSplacenia.EWszytkie)
			{
				if (statusSplacenia == StatusSplacenia.ENiesplacone) 
				{ 
					warunkiSplacenia = defNiesplacone;
				}
				else
				{
					warunkiSplacenia = " splaconaZnacznik = :rodzaj ";
					rodzaj = _splaceniePrzekodowanie[statusSplacenia];
				}
				
			}
			else
			{
				warunkiSplacenia = " 1=1 ";
			}

			// sumaBrutto is (netto + vat) * kurs rounded to 2 places. A null kurs counts as 1, so
			// the unconverted amount is shown. The joined prints row supplies the optional print id; more than
			// one matching print would duplicate the invoice row.
			var sql = @"
					select * from (
					 SELECT 	
						sp.doksp_id, 
						sp.termin_platnosci, 
						sp.data_wystawienia, 
						sp.numer,	
						sp.netto sumaNetto ,
						sp.vat sumaVat,
						round((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,1),2)  as sumaBrutto,	
						w.splacona_kwota_pln sumaBruttoSplacona,
						CASE 
							WHEN wsp.wartosc IS NULL THEN w.splacona
							WHEN ABS(wsp.wartosc) < ABS(w.wartosc) THEN 'C'
							WHEN wsp.wartosc = w.wartosc THEN 'T'
							ELSE 'N' END as splaconaZnacznik,   
						sp.uwagi,
						(select count(1) from pozycja where doksp_id = sp.doksp_id and status <> 'S') ilePopzycji,
						wdr.id Idwydruku
					FROM 
						dokument_sp sp join wierzytelnosc w on sp.doksp_id = w.doksp_id left outer join
						(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty 
						FROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id
						left outer join prints wdr on wdr.document_id = sp.doksp_id and wdr.document_type = 'F'
					WHERE 
						w.typ in ('P','W','F') and 	 
						sp.kontr_id = :kontrId	and sp.rodzaj = 'F'					
						and sp.data_wystawienia >= :dataOd and sp.data_wystawienia < :dataDo
						" + terminPlatnosciWarunek + @" 
						" + terminPlatnosciWarunekNiesplacone + @" 
					) dane 
					where @rodzaj					
					order by @sort
					limit :limit offset :offset	";

			// Both placeholders are replaced as text before any parameter is bound. ORDER BY
			// applies to the columns of dane, so doksp_id, data_wystawienia and termin_platnosci
			// need no alias.
			sql = sql.Replace("@rodzaj", warunkiSplacenia);
			var fraza = ZwrocFrazeSortowaniaFaktur(sortNazwaKolumny, sortKierunek);
			sql = sql.Replace("@sort", fraza);


			var resultData = new List<FakturaNaglowekDto>();
			using (var connection = GetConnectionPostG())
			{
				// The count runs first on the same connection and disposes its reader before the
				// page command executes.
				iloscFaktur = ZwrocIloscFa(connection, kontrId, dataOd, dataDo, statusSplacenia);
				using (var command = new PgSqlCommand(sql, connection))
				{
					command.Parameters.Add("kontrId", kontrId);
					command.Parameters.Add("limit", limit);
					command.Parameters.Add("dataOd", dataOd.Date);
					command.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
					// Bound only when one of the due-date fragments was added to the text,
					// matching the :terminPlatnosciWarunek placeholder.
					if (!string.IsNullOrEmpty(terminPlatnosciWarunek) || !string.IsNullOrEmpty(terminPlatnosciWarunekNiesplacone))
					{
						command.Parameters.Add("terminPlatnosciWarunek", dataPorownawczaPrzeterminowane);
					}
					// Zero-based page index times page size: page 2 with limit 25 skips 50 rows.
					var offset = offsetStrony * limit;					
					command.Parameters.Add("offset", offset);
					if (!string.IsNullOrWhiteSpace(rodzaj))
					{
						command.Parameters.Add("rodzaj", rodzaj);
					}

					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							var dokspId = dr.GetInt(0);
							var terminPlatnosci = dr.GetDateTime(1);
							var dataWystawienia = dr.GetDateTime(2);
							var numer = dr.GetString(3);
							var sumaNetto = dr.GetDecimal(4);
							var sumaVat = dr.GetDecimal(5);
							var sumaBrutto = dr.GetDecimal(6);
							// Column 7 is w.splacona_kwota_pln, the gross amount already paid. The
							// amount still due is sumaBrutto minus it: 123.00 - 23.00 leaves
							// 100.00.
							var brutto = dr.GetDecimal(7);							
							var splaconaZnacznik = dr.GetString(8);
							var uwagi = dr.GetString(9);
							var ilePozycji = dr.GetInt(10);
							// idWydruku is null when the outer join finds no prints row of
							// document_type 'F'.
							int? idWydruku = dr.IsDBNull(11) ? (int?)null : dr.GetInt(11);
							var sumaDoZaplatyBrutto = sumaBrutto - brutto;
							resultData.Add(new FakturaNaglowekDto
							{
								DataWystawienia = dataWystawienia,
								FakturaId = dokspId,
								Numer = numer,
								SumaBrutto = sumaBrutto,
								SumaDoZaplatyBrutto = sumaDoZaplatyBrutto,
								SumaNetto = sumaNetto,
								SumaVat = sumaVat,
								TerminPlatnosci = terminPlatnosci,
								Uwagi = uwagi,
								IlePozycji = ilePozycji,
								IdWydruku = idWydruku,
							});
						}
					}

					return resultData;

				}
			}

		}

		/// <summary>
		/// Builds the ORDER BY phrase for invoice and correction lists. The direction is ASC only
		/// for a trimmed "asc" in any case, otherwise DESC. An empty or unknown column name gives
		/// doksp_id, so only mapped names reach the SQL text; for example, ("termin_platnosci",
		/// "ASC") gives " termin_platnosci ASC".
		/// </summary>
		private string ZwrocFrazeSortowaniaFaktur(string kolumnaSortowanie, string kierunekSortowania)
		{
			string sortKolumna = "doksp_id";
			kierunekSortowania = !string.IsNullOrWhiteSpace(kierunekSortowania) && kierunekSortowania.Trim().Equals("ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
			if (!string.IsNullOrWhiteSpace(kolumnaSortowanie))
			{
				sortKolumna = _kolumnySortowaniaFaPrzemapowanie.ContainsKey(kolumnaSortowanie) ? _kolumnySortowaniaFaPrzemapowanie[kolumnaSortowanie] : sortKolumna;
			}
			return " " + sortKolumna + " " + kierunekSortowania;
		}
		/// <summary>
		/// Delegates to ZwrocIdFaktury, which matches the number and contractor without checking
		/// rodzaj, so any document type with that number can be returned.
		/// </summary>
		public int ZwrocIdKorekty(string numer, int kontrId)
		{
			return ZwrocIdFaktury(numer, kontrId);
		}


		/// <summary>
		/// Returns true only when the document's rodzaj is exactly "F"; corrections and every other
		/// kind give false.
		/// </summary>
		public bool CzyFaktura(int dokspId)
		{
			bool isFaktura;
			using (var connection = GetConnectionPostG())
			{
				var command = (new PgSqlCommand("select rodzaj from dokument_sp where doksp_id = :dokspId", connection));
				command.Parameters.Add("dokspId", dokspId);
				isFaktura = command.ExecuteScalar().ToString() == "F" ? true : false;
				return isFaktura;

			}
		}
			
			/// <summary>
			/// Same as ZwrocFaktury but for correction documents (rodzaj 'K'), counting only
			/// positions with status 'K'. The total comes from ZwrocIloscFa for rodzaj 'K', with
			/// the same payment status filter as the paged rows.
			/// </summary>
			public List<FakturaNaglowekDto> ZwrocFakturyBinding(DateTime dataOd, DateTime dataDo, int kontrId, StatusSplacenia statusSplacenia, int offsetStrony, int limit, string sortNazwaKolumny, string sortKierunek, out int iloscFaktur)
		{
			string warunkiSplacenia;
			string rodzaj = "";
			string terminPlatnosciWarunek = "";
			string terminPlatnosciWarunekNiesplacone = "";
			DateTime dataPorownawczaPrzeterminowane = DateTime.Now.Date;
			if (statusSplacenia == StatusSplacenia.ETylkoPrzeterminowane)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunek = " and sp.termin_platnosci < :terminPlatnosciWarunek";
			}
			else if (statusSplacenia == StatusSplacenia.ETylkoNiesplacone)
			{
				warunkiSplacenia = defNiesplacone;
				terminPlatnosciWarunekNiesplacone = " and sp.termin_platnosci >= :terminPlatnosciWarunek";
			}
			else if (statusSplacenia != StatusSplacenia.EWszytkie)
			{
				if (statusSplacenia == StatusSplacenia.ENiesplacone)
				{
					warunkiSplacenia = defNiesplacone;
				}
				else
				{
					warunkiSplacenia = " splaconaZnacznik = :rodzaj ";
					rodzaj = _splaceniePrzekodowanie[statusSplacenia];
				}

			}
			else
			{
				warunkiSplacenia = " 1=1 ";
			}

			// Same columns as ZwrocFaktury except the print id, so the reader below reads 11
			// columns. The rodzaj is fixed to 'K' in the text, and ilePopzycji counts only
			// positions with status 'K'.
			var sql = @"
					select * from (
					 SELECT 	
						sp.doksp_id, 
						sp.termin_platnosci, 
						sp.data_wystawienia, 
						sp.numer,	
						sp.netto sumaNetto ,
						sp.vat sumaVat,
						round((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,1),2)  as sumaBrutto,	
						w.splacona_kwota_pln sumaBruttoSplacona,
						CASE 
							WHEN wsp.wartosc IS NULL THEN w.splacona
							WHEN ABS(wsp.wartosc) < ABS(w.wartosc) THEN 'C'
							WHEN wsp.wartosc = w.wartosc THEN 'T'
							ELSE 'N' END as splaconaZnacznik,   
						sp.uwagi,
						(select count(1) from pozycja where doksp_id = sp.doksp_id and status <> 'S' and status = 'K') ilePopzycji	
					FROM 
						dokument_sp sp join wierzytelnosc w on sp.doksp_id = w.doksp_id left outer join
						(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty 
						FROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id
					WHERE 
						w.typ in ('P','W','F') and 	 
						sp.kontr_id = :kontrId	and sp.rodzaj = 'K'  					
						and sp.data_wystawienia >= :dataOd and sp.data_wystawienia < :dataDo 
						" + terminPlatnosciWarunek + @" 
						" + terminPlatnosciWarunekNiesplacone + @" 
					) dane 
					where @rodzaj					
					order by @sort
					limit :limit offset :offset	";

			sql = sql.Replace("@rodzaj", warunkiSplacenia);
			var fraza = ZwrocFrazeSortowaniaFaktur(sortNazwaKolumny, sortKierunek);
			sql = sql.Replace("@sort", fraza);


			var resultData = new List<FakturaNaglowekDto>();
			using (var connection = GetConnectionPostG())
			{
				// Passing "K" makes the count filter on correction documents, like the page query,
				// with the same payment and due-date conditions.
				iloscFaktur = ZwrocIloscFa(connection, kontrId, dataOd, dataDo, statusSplacenia, "K");
				using (var command = new PgSqlCommand(sql, connection))
				{
					command.Parameters.Add("kontrId", kontrId);
					command.Parameters.Add("limit", limit);
					command.Parameters.Add("dataOd", dataOd.Date);
					command.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
					if (!string.IsNullOrEmpty(terminPlatnosciWarunek) || !string.IsNullOrEmpty(terminPlatnosciWarunekNiesplacone))
					{
						command.Parameters.Add("terminPlatnosciWarunek", dataPorownawczaPrzeterminowane);
					}
					var offset = offsetStrony * limit;
					command.Parameters.Add("offset", offset);
					if (!string.IsNullOrWhiteSpace(rodzaj))
					{
						command.Parameters.Add("rodzaj", rodzaj);
					}

					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							var dokspId = dr.GetInt(0);
							var terminPlatnosci = dr.GetDateTime(1);
							var dataWystawienia = dr.GetDateTime(2);
							var numer = dr.GetString(3);
							var sumaNetto = dr.GetDecimal(4);
							var sumaVat = dr.GetDecimal(5);
							var sumaBrutto = dr.GetDecimal(6);
							var brutto = dr.GetDecimal(7);
							var splaconaZnacznik = dr.GetString(8);
							var uwagi = dr.GetString(9);
							var ilePozycji = dr.GetInt(10);
							// The amount still due is the recomputed gross amount minus
							// w.splacona_kwota_pln, as in ZwrocFaktury.
							var sumaDoZaplatyBrutto = sumaBrutto - brutto;
							resultData.Add(new FakturaNaglowekDto
							{
								DataWystawienia = dataWystawienia,
								FakturaId = dokspId,
								Numer = numer,
								SumaBrutto = sumaBrutto,
								SumaDoZaplatyBrutto = sumaDoZaplatyBrutto,
								SumaNetto = sumaNetto,
								SumaVat = sumaVat,
								TerminPlatnosci = terminPlatnosci,
								Uwagi = uwagi,
								IlePozycji = ilePozycji
							});
						}
					}

					return resultData;

				}
			}

		}
		/// <summary>
		/// Loads one header by id without a rodzaj filter and counts only positions with status
		/// 'K'; it returns null when no row matches. When a document has several wierzytelnosc rows
		/// of type P, W or F, only the first row read is used.
		/// </summary>
		public FakturaNaglowekDto ZwrocNaglowekFakturyBinding(int dokspId)
		{
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand(@"SELECT 	
						sp.doksp_id, 
						sp.termin_platnosci, 
						sp.data_wystawienia, 
						sp.numer,	
						sp.netto sumaNetto ,
						sp.vat sumaVat,
						round((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,1),2)  as sumaBrutto,	
						w.splacona_kwota_pln sumaBruttoSplacona,						
						sp.uwagi,
						(select count(1) from pozycja where doksp_id = sp.doksp_id and status <> 'S' and status = 'K') ilePopzycji	
					FROM 
						dokument_sp sp join wierzytelnosc w on sp.doksp_id = w.doksp_id left outer join
						(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty 
						FROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id
					WHERE 
						w.typ in ('P','W','F') 
						and sp.doksp_id = :dokspId", connection))
				{

					command.Parameters.Add("dokspId", dokspId);

					using (var dr = command.ExecuteReader())
					{
						if (!dr.Read())
						{
							return null;
						}
						var doksp_id = dr.GetInt(0);
						var termin_platnosci = dr.GetDateTime(1);
						var data_wystawienia = dr.GetDateTime(2);
						var numer = dr.GetString(3);
						var suma_netto = dr.GetDecimal(4);
						var suma_vat = dr.GetDecimal(5);
						var suma_brutto = dr.GetDecimal(6);
						var brutto = dr.GetDecimal(7);						
						var uwagi = dr.GetString(8);
						var ile_pozycji = dr.GetInt(9);
						// The amount still due: the gross amount recomputed with kurs, minus the
						// paid gross amount from column 7.
						var suma_do_zaplaty_brutto = suma_brutto - brutto;
						return new FakturaNaglowekDto
						{
							DataWystawienia = data_wystawienia,
							FakturaId = doksp_id,
							Numer = numer,
							SumaBrutto = suma_brutto,
							SumaDoZaplatyBrutto = suma_do_zaplaty_brutto,
							SumaNetto = suma_netto,
							SumaVat = suma_vat,
							TerminPlatnosci = termin_platnosci,
							Uwagi = uwagi,
							IlePozycji = ile_pozycji
						};
					}
				}
			}
		}
		/// <summary>
		/// Builds the change each position of a correction makes. When tytul_korekty_id is 2, the
		/// quantity is kept and the net price is the price change; for any other value the price is
		/// kept and the quantity is the change. Amounts are rounded half away from zero to 2
		/// places.
		/// </summary>
		public List<FakturaPozycjaDto> ZwrocPozycjeFakturyBinding(int dokspId)
		{
			var listaPozycji = new List<FakturaPozycjaDto>();
			using (var connection = GetConnectionPostG())
			{
				// cenaNetto applies the header skonto percentage (cena 100 with skonto 5 gives
				// 95.00), while cena_przed is returned as stored. The VAT label comes from the
				// article's rate, not from the position.
				using (var command = new PgSqlCommand(@"SELECT 
								p.poz_Id,
								a.prefiks,
								a.indeks,
								a.nazwa,								
							p.ilosc,
								p.ilosc_przed,
								round( p.cena * (1-d.skonto/100),2) as cenaNetto,
								p.cena_przed,
								sv.oznaczenie stawkaVat,
								jm.oznaczenie jm,
								p.wartosc_vat, 					
								d.tytul_korekty_id
					FROM pozycja p, artykul a, dokument_sp d, s_stawka_vat sv, s_jednostka_miary jm
					WHERE 
								d.doksp_id = :dokspId and 
								p.doksp_id=d.doksp_id AND 
								a.art_id = p.art_id and 
								a.nr_stawki_vat = sv.nr_stawki_vat and
								a.nr_jednostki_miary = jm.nr_jednostki_miary and
								p.status <> 'S' and p.status = 'K'", connection))
				{

					command.Parameters.Add("dokspId", dokspId);
					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							var poz_id = dr.GetInt(0);
							var prefiks = dr.GetString(1);
							var indeks = dr.GetString(2);
							var nazwa = dr.GetString(3);							
							var ilosc = dr.GetDecimal(4);
							var iloscPrzed = dr.GetDecimal(5);
							var cenaNetto = dr.GetDecimal(6);
							var cenaPrzed = dr.GetDecimal(7);
							var stawkaVat = dr.GetString(8);
							var jednostkaMiary = dr.GetString(9);
							var wartoscVat = dr.GetDecimal(10);
							var tytulKorektyId = dr.GetInt(11);
							
							// With tytul_korekty_id 2, cena 10, cena_przed 12 and quantities 3 and
							// 3, the position shows quantity 3 at price -2, so netto is -6.00.
							var iloscPozycji = tytulKorektyId == 2 ? ilosc : (ilosc - iloscPrzed);
							var cenaNettoPozycji = tytulKorektyId == 2 ? (cenaNetto - cenaPrzed) : cenaNetto;
							// The rate is taken from the label by dropping its last character and
							// parsing the rest: "23%" gives 0.23. Decimal.Parse uses the current
							// culture and throws when what remains is not a number.
							var  procentVat = Decimal.Parse(stawkaVat.Remove(stawkaVat.Length - 1)) / 100;
							// SumaVat is the VAT after the correction minus the VAT before it:
							// with the numbers above at 0.23, 6.90 - 8.28 = -1.38, so brutto is
							// -6.00 + -1.38 = -7.38.
							var SumaVat = cenaNetto * procentVat * ilosc - cenaPrzed * procentVat * iloscPrzed;
							// For other titles VAT is price × rate × quantity change: cena 10 with
							// ilosc 2 and ilosc_przed 5 gives 10 × 0.23 × -3 = -6.90, netto -30.00
							// and brutto -36.90.
							decimal wartoscVatDoPozycji = tytulKorektyId == 2  ? SumaVat : (cenaNetto * procentVat * iloscPozycji);
							var sumaNetto = Math.Round(cenaNettoPozycji * iloscPozycji,2, MidpointRounding.AwayFromZero);
							// VAT is rounded before it is added, and KwotaVat uses the same
							// rounded value, so KwotaBrutto always equals KwotaNetto plus
							// KwotaVat.
							var sumaBrutto = sumaNetto + Math.Round(wartoscVatDoPozycji,2, MidpointRounding.AwayFromZero);

							listaPozycji.Add(new FakturaPozycjaDto
							{
								PozId = poz_id,
								Prefiks = prefiks,
								Indeks = indeks,
								Nazwa = nazwa,
								Ilosc = iloscPozycji,
								CenaNetto = cenaNettoPozycji,
								StawkaVat = stawkaVat,
								JednostkaMiary = jednostkaMiary,
								KwotaNetto = sumaNetto,
								KwotaVat = Math.Round(wartoscVatDoPozycji,2, MidpointRounding.AwayFromZero),
								KwotaBrutto = sumaBrutto,
							});
						}
					}
					return listaPozycji;
				}
			}
		}



		/// <summary>
		/// Finds a document id by number for one contractor, ignoring letter case by uppercasing
		/// both sides. It returns 0 when nothing matches and the first row read when several do.
		/// numer must not be null, because ToUpper is called on it.
		/// </summary>
		public int ZwrocIdFaktury(string numer, int kontrId)
		{
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand("select doksp_id from dokument_sp where UPPER(numer) = :numer and kontr_id = :kontrId", connection))
				{
					command.Parameters.Add("numer", numer.ToUpper());
					command.Parameters.Add("kontrId", kontrId);

					using (var dr = command.ExecuteReader())
					{
						if (dr.Read()) { return dr.GetInt(0); }
						else { return 0; }
					}
				}
			}
		}
		/// <summary>
		/// Returns the header of a document of any kind by id, counting every position whose status
		/// is not 'S'; null when no row matches. The amount still due is computed as in the list.
		/// </summary>
		public FakturaNaglowekDto ZwrocNaglowekFaktury(int dokspId)
		{
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand(@"SELECT 	
						sp.doksp_id, 
						sp.termin_platnosci, 
						sp.data_wystawienia, 
						sp.numer,	
						sp.netto sumaNetto ,
						sp.vat sumaVat,
						round((coalesce(sp.netto, 0) + coalesce(sp.vat, 0)) * coalesce(sp.kurs,1),2)  as sumaBrutto,	
						w.splacona_kwota_pln sumaBruttoSplacona,						
						sp.uwagi,
						(select count(1) from pozycja where doksp_id = sp.doksp_id and status <> 'S') ilePopzycji	
					FROM 
						dokument_sp sp join wierzytelnosc w on sp.doksp_id = w.doksp_id left outer join
						(SELECT ws.wierz_id, sum(ws.wartosc) AS wartosc,sum(ws.wartosc_pln) AS wartosc_pln, MAX(ws.data_splaty) AS data_splaty 
						FROM wierzytelnosc_splata ws WHERE WS.STATUS <> 'S' GROUP BY wierz_id) wsp on wsp.wierz_id = w.wierz_id
					WHERE 
						w.typ in ('P','W','F') 
						and sp.doksp_id = :dokspId", connection))
				{

					command.Parameters.Add("dokspId", dokspId);

					using (var dr = command.ExecuteReader())
					{
						if (!dr.Read())
						{
							return null;
						}
						var doksp_id = dr.GetInt(0);
						var termin_platnosci = dr.GetDateTime(1);
						var data_wystawienia = dr.GetDateTime(2);
						var numer = dr.GetString(3);
						var suma_netto = dr.GetDecimal(4);
						var suma_vat = dr.GetDecimal(5);
						var suma_brutto = dr.GetDecimal(6);
						var brutto = dr.GetDecimal(7);						
						var uwagi = dr.GetString(8);
						var ile_pozycji = dr.GetInt(9);
						var suma_do_zaplaty_brutto = suma_brutto - brutto;
						return new FakturaNaglowekDto
						{
							DataWystawienia = data_wystawienia,
							FakturaId = doksp_id,
							Numer = numer,
							SumaBrutto = suma_brutto,
							SumaDoZaplatyBrutto = suma_do_zaplaty_brutto,
							SumaNetto = suma_netto,
							SumaVat = suma_vat,
							TerminPlatnosci = termin_platnosci,
							Uwagi = uwagi,
							IlePozycji = ile_pozycji
						};
					}
				}
			}
		}
		/// <summary>
		/// Lists every position of a document whose status is not 'S', with the header skonto
		/// applied to the price. Netto is price × quantity rounded half away from zero: 33.33 × 1.5
		/// = 49.995 becomes 50.00. Brutto adds the stored wartosc_vat.
		/// </summary>
		public List<FakturaPozycjaDto> ZwrocPozycjeFaktury(int dokspId)
		{
			var listaPozycji = new List<FakturaPozycjaDto>();
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand(@"SELECT 
								p.poz_Id,
								a.prefiks,
								a.indeks,
								a.nazwa,								
								p.ilosc,
								round( p.cena * (1-d.skonto/100),2) as cenaNetto,
								sv.oznaczenie stawkaVat,
								jm.oznaczenie jm,
								p.wartosc_vat 					
					FROM pozycja p, artykul a, dokument_sp d, s_stawka_vat sv, s_jednostka_miary jm
					WHERE 
								d.doksp_id = :dokspId and 
								p.doksp_id=d.doksp_id AND 
								a.art_id = p.art_id and 
								a.nr_stawki_vat = sv.nr_stawki_vat and
								a.nr_jednostki_miary = jm.nr_jednostki_miary and
								p.status <> 'S'", connection))
				{

					command.Parameters.Add("dokspId", dokspId);

					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							int poz_id = dr.GetInt(0);
							string prefiks = dr.GetString(1);
							string indeks = dr.GetString(2);
							string nazwa = dr.GetString(3);
							decimal ilosc = dr.GetDecimal(4);
							decimal cenaNetto = dr.GetDecimal(5);
							string stawkaVat = dr.GetString(6);
							string jednostkaMiary = dr.GetString(7);
							decimal wartoscVat = dr.GetDecimal(8);

							var sumaNetto = Math.Round(cenaNetto * ilosc,2, MidpointRounding.AwayFromZero);
							var sumaBrutto = sumaNetto + wartoscVat;

							listaPozycji.Add(new FakturaPozycjaDto
							{
								PozId = poz_id,
								Prefiks = prefiks,
								Indeks = indeks,
								Nazwa = nazwa,
								Ilosc = ilosc,
								CenaNetto = cenaNetto,
								StawkaVat = stawkaVat,
								JednostkaMiary = jednostkaMiary,
								KwotaNetto = sumaNetto,
								KwotaVat = wartoscVat,
								KwotaBrutto = sumaBrutto,
							});
						}
					}
					return listaPozycji;
				}
			}
		}

	}
}
