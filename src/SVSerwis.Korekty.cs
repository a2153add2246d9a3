/*
 * Reads correction documents (dokument_sp rows with rodzaj 'K') for a contractor: the correction
 * linked to an invoice, a paged header list with its total, one header by id, and the positions of
 * one correction. Each public method opens its own connection through GetConnectionPostG.
 * ZwrocIloscKorekt instead runs on the connection that ZwrocKorekty passes in, so the count and
 * the page are read from one connection. A correction is joined to the document it corrects
 * through id_powiazanego. The gross amount is recomputed in SQL from netto, vat and kurs rather
 * than read from a column.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Serwis.Korekty;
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
		/// Returns the doksp_id of a correction whose id_powiazanego equals fakturaId, or 0 when
		/// there is none. When several corrections match, only the first row the reader returns is
		/// used, and the query sets no ordering.
		/// </summary>
		public int CzyKorektaDoFaktury(
			int fakturaId)
		{
			var command = "select doksp_id from dokument_sp where id_powiazanego = :fakturaId and rodzaj = 'K'";
			using (var connection = GetConnectionPostG())
			{
				using (var cmd = new PgSqlCommand(command, connection))
				{
					cmd.Parameters.Add("fakturaId", fakturaId);

					using (var dr = cmd.ExecuteReader())
					{
						if (dr.Read())
						{
							return dr.GetInt(0);
						}
						else
						{
							return 0;
						}

					}


				}
			}
		}

		/// <summary>
		/// Counts corrections in the date range (dataDo inclusive) that point to an existing
		/// document, with the same filters as ZwrocKorekty.
		/// </summary>
		public int ZwrocIloscKorekt(
			PgSqlConnection polaczenie,
			int kontrId,
			DateTime dataOd,
			DateTime dataDo)
		{
			using (var command = new PgSqlCommand(@"
				select 
					count(1) ilosc_korekt 
				from
					(select *
						from dokument_sp d ,dokument_sp nr
						where d.rodzaj ='K' and d.kontr_id = :kontrId and d.id_powiazanego=nr.doksp_id
							and d.data_wystawienia >= :dataOd and d.data_wystawienia < :dataDo) dane", polaczenie))
			{
				command.Parameters.Add("kontrId", kontrId);
				command.Parameters.Add("dataOd", dataOd.Date);
				// Adding a day and truncating gives the bound for the strict "<": a dataDo of
				// 15:30 on some day becomes midnight of the next day, so the whole last day is
				// included.
				command.Parameters.Add("dataDo", dataDo.AddDays(1).Date);

				using (var dr = command.ExecuteReader())
				{
					// count(1) always yields exactly one row, so the result of Read needs no
					// check; when nothing matches, the method returns 0.
					dr.Read();
					return dr.GetInt(0);

				}
			}
		}

		public List<KorektaNaglowekDto> ZwrocKorekty(
			DateTime dataOd,
			DateTime dataDo,
			int kontrId,
			int offsetStrony,
			int limit,
			string sortNazwaKolumny,
			string sortKierunek,
			out int iloscKorekt)

		{
			// Alias d is the correction and nr the document it corrects, whose numer becomes
			// numer_korygowanej. ilePozycji counts only positions with status 'K'. The @sort
			// placeholder is filled by text replacement, while kontrId, the dates, limit and
			// offset are bound as parameters.
			string sql = @"
					SELECT 
						d.doksp_id, 
						d.numer, 
						nr.numer as numer_korygowanej, 
						d.data_wystawienia, 
						d.netto, 
						d.vat, 
						round((coalesce(d.netto, 0) + coalesce(d.vat, 0)) * coalesce(d.kurs,1),2)  as brutto, 
						d.tytul_korekty, 
						d.uwagi, 
						(SELECT count(1) 
							FROM pozycja 
							WHERE doksp_id = d.doksp_id AND status <> 'S' and status = 'K') ilePozycji 
					FROM dokument_sp d ,dokument_sp nr 
					WHERE d.rodzaj = 'K' AND d.id_powiazanego = nr.doksp_id AND 
						d.kontr_id = :kontrId AND d.data_wystawienia >= :dataOd AND d.data_wystawienia < :dataDo 
					ORDER BY @sort 
					LIMIT :limit OFFSET :offset	";


			var fraza = ZwrocFrazeSortowaniaFaktur(sortNazwaKolumny, sortKierunek);
			// ORDER BY resolves doksp_id and data_wystawienia to output columns of this select.
			// termin_platnosci is not selected, so it would match a column of both d and nr;
			// qualifying it with d removes the ambiguity. The column name comes only from the map
			// or the default in ZwrocFrazeSortowaniaFaktur, never from caller text.
			sql = sql.Replace("@sort", fraza.Replace("termin_platnosci", "d.termin_platnosci"));

			var resultData = new List<KorektaNaglowekDto>();
			using (var connection = GetConnectionPostG())
			{
				// The total is counted before the page query, on the same connection and with the
				// same contractor and date filters, so it matches the rows being paged. Its reader
				// is disposed inside ZwrocIloscKorekt before this command runs.
				iloscKorekt = ZwrocIloscKorekt(connection, kontrId, dataOd, dataDo);
				using (var command = new PgSqlCommand(sql, connection))
				{
					command.Parameters.Add("kontrId", kontrId);
					command.Parameters.Add("limit", limit);
					command.Parameters.Add("dataOd", dataOd.Date);
					command.Parameters.Add("dataDo", dataDo.AddDays(1).Date);
					// offsetStrony is a zero-based page index: page 2 with limit 20 skips 40 rows.
					var offset = offsetStrony * limit;
					command.Parameters.Add("offset", offset);
					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							var dokspId = dr.GetInt(0);
							var numer = dr.GetString(1);
							var numerKorygowanej = dr.GetString(2);
							var dataWystawienia = dr.GetDateTime(3);
							var sumaNetto = dr.GetDecimal(4);
							var sumaVat = dr.GetDecimal(5);
							var sumaBrutto = dr.GetDecimal(6);
							var tytulKorekty = dr.GetString(7);
							var uwagi = dr.GetString(8);
							var ilePozycji = dr.GetInt(9);

							resultData.Add(new KorektaNaglowekDto
							{
								KorektaId = dokspId,
								Numer = numer,
								NumerKorygowanej = numerKorygowanej,
								DataWystawienia = dataWystawienia,
								SumaNetto = sumaNetto,
								SumaVat = sumaVat,
								SumaBrutto = sumaBrutto,
								TytulKorekty = tytulKorekty,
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
		/// Returns the header of correction dokspId, or null when no row matches. That happens when
		/// the id is not a 'K' document, or when its id_powiazanego finds no document, because the
		/// join to nr is inner.
		/// </summary>
		public KorektaNaglowekDto ZwrocNaglowekKorekty(int dokspId)
		{
			using (var connection = GetConnectionPostG())
			{
				using (var command = new PgSqlCommand(@"SELECT 
															d.doksp_id, 
															d.numer, 
															nr.numer as numer_korygowanej, 
															d.data_wystawienia, 
															d.netto, 
															d.vat, 
															round((coalesce(d.netto, 0) + coalesce(d.vat, 0)) * coalesce(d.kurs,1),2)  as brutto, 
															d.tytul_korekty, 
															d.uwagi, 
															(SELECT count(1) 
																FROM pozycja 
																WHERE doksp_id = d.doksp_id AND status <> 'S' and status = 'K') ilePozycji 
															FROM dokument_sp d ,dokument_sp nr 
															WHERE d.rodzaj = 'K' AND d.id_powiazanego = nr.doksp_id AND d.doksp_id = :dokspId", connection))
				{
					command.Parameters.Add("dokspId", dokspId);
					using (var dr = command.ExecuteReader())
					{
						if (!dr.Read())
						{
							return null;
						}
						var doksp_id = dr.GetInt(0);
						var numer = dr.GetString(1);
						var numerKorygowanej = dr.GetString(2);
						var dataWystawienia = dr.GetDateTime(3);
						var sumaNetto = dr.GetDecimal(4);
						var sumaVat = dr.GetDecimal(5);
						var sumaBrutto = dr.GetDecimal(6);
						var tytulKorekty = dr.GetString(7);
						var uwagi = dr.GetString(8);
						var ilePozycji = dr.GetInt(9);
						return new KorektaNaglowekDto
						{
							KorektaId = doksp_id,
							Numer = numer,
							NumerKorygowanej = numerKorygowanej,
							DataWystawienia = dataWystawienia,
							SumaNetto = sumaNetto,
							SumaVat = sumaVat,
							SumaBrutto = sumaBrutto,
							TytulKorekty = tytulKorekty,
							Uwagi = uwagi,
							IlePozycji = ilePozycji
						};
					}
				}
			}
		}

		/// <summary>
		/// Lists the positions of one correction that have status 'K'. Each row carries the
		/// quantity and net price before (ilosc_przed, cena_przed) and after the correction, as
		/// stored, with no difference computed. The inner joins to artykul and s_jednostka_miary
		/// leave out any position whose article or unit row is missing. The header's tytul_korekty
		/// is repeated on every row.
		/// </summary>
		public List<KorektaPozycjaDto> ZwrocPozycjeKorekty(int dokspId)
		{
			var listaPozycji = new List<KorektaPozycjaDto>();
			using (var connection = GetConnectionPostG())
			{
				string sql = @"SELECT 
					p.poz_id, 
					a.prefiks, 
					a.indeks, 
					a.nazwa, 
					p.ilosc_przed, 
					p.ilosc, 
					jm.oznaczenie jm, 
					p.cena_przed, 
					p.cena, 
					d.tytul_korekty 
				FROM pozycja p, artykul a, dokument_sp d, s_jednostka_miary jm 
				WHERE 
					d.doksp_id = :dokspId AND 
					p.doksp_id=d.doksp_id AND 
					a.art_id = p.art_id AND 
					a.nr_jednostki_miary = jm.nr_jednostki_miary AND 
					p.status <> 'S' AND 
					p.status = 'K'";

				using (var command = new PgSqlCommand(sql, connection))
				{
					command.Parameters.Add("dokspId", dokspId);

					using (var dr = command.ExecuteReader())
					{
						while (dr.Read())
						{
							var dokspIdnum = dr.GetInt(0);
							var prefiks = dr.GetString(1);
							var indeks = dr.GetString(2);
							var nazwa = dr.GetString(3);
							var iloscPrzed = dr.GetDecimal(4);
							var ilosc = dr.GetDecimal(5);
							var jednostkaMiary = dr.GetString(6);
							var cenaNettoPrzed = dr.GetDecimal(7);
							var cenaNetto = dr.GetDecimal(8);
							var tytulKorekty = dr.GetString(9);
							listaPozycji.Add(new KorektaPozycjaDto
							{
								PozId = dokspIdnum,
								Prefiks = prefiks,
								Indeks = indeks,
								Nazwa = nazwa,
								IloscPrzed = iloscPrzed,
								Ilosc = ilosc,
								JednostkaMiary = jednostkaMiary,
								CenaNettoPrzed = cenaNettoPrzed,
								CenaNetto = cenaNetto,
								TytulKorekty = tytulKorekty
							});
						}
					}
					return listaPozycji;
				}
			}
		}


	}
}
