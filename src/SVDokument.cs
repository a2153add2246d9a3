/*
 * Builds pipe-delimited text rows for sales documents from PostgreSQL, with amounts normalised to
 * a dot decimal separator. Each public method opens its own connection from GetConnectionPostG,
 * runs parameterised SQL, reads rows in order and closes the reader before the connection is
 * disposed. ZwrocNumeryFaktur also fills a caller-supplied map from invoice number to doksp_id,
 * and that id can then be passed to ZwrocPozycjeFaktury. RaportDokumenty assembles its SQL from a
 * base query plus optional UNION branches, adding only the date parameters that the assembled text
 * references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using Devart.Data.PostgreSql;
using System.Data.OleDb;

namespace SelroTro.MotoDB
{
    /// <summary> Zawiera metody obslugujace dokumenty sprzedaży </summary>
    public partial class SVDokument : SVDBManager
    {

        /// <summary>
        /// Zwraca listę zatwierdzonych faktur kontrahenta wystawionych w danym dniu.
        /// </summary>
        /// <param name="data">Data wystawienia</param>
        /// <param name="id_kontrahenta">ID kontrahenta</param>
        /// <param name="lista_id_dok">Słownik wypełniany wartościami: numer faktury i odpowiadające mu doksp_id</param>
        public List<string> ZwrocNumeryFaktur(DateTime data, decimal id_kontrahenta, 
            Dictionary<string, decimal> lista_id_dok)
        {
            List<string> lista_faktur = new List<string>();
            string wiersz_faktury = "";
            string query = @"SELECT numer,						  
									netto,
									vat, 							 	  
									doksp_id,
									skonto							    
								FROM dokument_sp
								WHERE kontr_id=:idkon 
										AND rodzaj = 'F'
										AND status = 'W'
										AND date(data_wystawienia) = :data1";
            using (PgSqlConnection conn = this.GetConnectionPostG())
            {
                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                // The decimal contractor id is bound as a Double parameter, so its value is
                // converted to a floating-point number on binding.
                cmd.Parameters.Add("idkon", PgSqlType.Double).Value = id_kontrahenta;
                cmd.Parameters.Add("data1", PgSqlType.Date).Value = ZwrocDatePolnoc(data);
                PgSqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Each row becomes numer|netto|vat|skonto. Replace turns a culture decimal
                    // comma into a dot, so "123,45" becomes "123.45". doksp_id (column 3) is left
                    // out of the text and goes into the map instead.
                    wiersz_faktury = reader.GetString(0) + '|' + reader.GetValue(1).ToString().Replace(',','.') + '|'
                        + reader.GetValue(2).ToString().Replace(',', '.')+ '|'
                        + reader.GetValue(4).ToString().Replace(',', '.');

                    lista_faktur.Add(wiersz_faktury);
                    // Uses the indexer rather than Add, so a repeated number does not throw: the
                    // later row's doksp_id overwrites the earlier one. Entries already in the
                    // caller's map are kept unless the same number reappears.
                    lista_id_dok[reader.GetString(0)] = reader.GetDecimal(3);
                }
                reader.Close();
            }
            return lista_faktur;
        }

        /// <summary>
        /// Funkcja zwraca pozycje faktury
        /// </summary>
        /// <param name="numer_ksiegowy">Numer księgowy faktury</param>
        /// <param name="id_dokumentu">id_dokumentu czyli doksp_id</param>
        /// <param name="nazwa">Określa czy lista ma zawierac nazwy towarów</param>
        public List<string> ZwrocPozycjeFaktury(string numer_ksiegowy, decimal id_dokumentu, bool nazwa)
        {
            List<string> lista = new List<string>();
            string linia = "";
            // Holds the document id to query. A zero id means the caller did not know it, so it is
            // looked up by numer_ksiegowy below.
            decimal art_id = id_dokumentu;
            string query = @"SELECT 
									a.prefiks,
									a.indeks,
									a.nr_cyvedor,
									p.ilosc,
									round( p.cena * (1-d.skonto/100),2),
									a.nazwa
								FROM pozycja p, artykul a, dokument_sp d
							 WHERE d.doksp_id = :id and p.doksp_id=d.doksp_id 
										AND a.art_id = p.art_id";


            using (PgSqlConnection conn = this.GetConnectionPostG())
            {

                if (art_id == 0)
                {
                    // ExecuteScalar returns the first column of the first row. If several
                    // documents share the number, only one id is used.
                    PgSqlCommand query_id_dokspid = new PgSqlCommand("select doksp_id from dokument_sp where numer=:nr", conn);
                    query_id_dokspid.Parameters.Add("nr", PgSqlType.VarChar, 25).Value = numer_ksiegowy;
                    art_id = decimal.Parse(query_id_dokspid.ExecuteScalar().ToString());
                }

                PgSqlCommand cmd = new PgSqlCommand(query, conn);
                // The resolved id is bound as a Double, in the same way as in ZwrocNumeryFaktur.
                cmd.Parameters.Add("id", PgSqlType.Double).Value = art_id;
                PgSqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Row layout is prefiks|indeks|nr_cyvedor|ilosc|price, with the name appended
                    // as a sixth field only when nazwa is true.
                    linia = reader.GetString(0) + "|" + reader.GetString(1) + "|" +
                        reader.GetString(2) + "|" + reader.GetValue(3).ToString() + "|" + reader.GetValue(4).ToString().Replace(',','.');
                    // With nazwa false there are five fields. The name field is not dot-normalised
                    // because it is text.
                    if (nazwa)
                    {
                        linia += "|" + reader.GetValue(5).ToString();
                    }
                    lista.Add(linia);
                }
                reader.Close();
            }
            return lista;
        }



        /// <summary>
        /// Funkcja zwraca dokumenty sprzedaży
        /// </summary> 
        /// <param name="filtr">Wartosc pola fixs lub skrot kontrahenta</param>
        /// <param name="rodzaj_filtra">"Wartosc nr filtra( 0 - fix, 1-skrót )"</param>
        /// <param name="data_od">Data początkowa zakresu czasowego.</param>
        /// <param name="data_do">Data końcowa zakresu czasowego</param>
        /// <param name="rodzaj_dok">Wartosc rodzaju dokumentow( ('F') dla faktur, ('F', 'K') dla faktur i korekt, ('P') dla pro formy )).</param>
        public string[] RaportDokumenty(string filtr, int rodzaj_filtra, DateTime data_od, DateTime data_do, string rodzaj_dok, int baza)
        {
            // Only a parenthesised list of single-quoted letter codes passes, for example ('F') or
            // ( 'F' , 'K' ). Anything else, including null or F without brackets, throws
            // ArgumentException. This matters because rodzaj_dok is spliced into the SQL text
            // below rather than bound.
            if (rodzaj_dok == null || !Regex.IsMatch(rodzaj_dok, @"^\(\s*'[A-Za-z]+'(\s*,\s*'[A-Za-z]+')*\s*\)$"))
            {
                throw new ArgumentException("Nieprawidłowy rodzaj dokumentu.", "rodzaj_dok");
            }
            List<string> lista = new List<string>();
            PgSqlConnection conn = null;
            string union_faktury_zbiorcze = "";
            string union_faktury_korygujace = "";
            using (conn = GetConnectionPostG())
            {
                // This is an exact string comparison. ('F', 'K') with a space does not match, so
                // it skips the correction unions and goes straight into the main query's IN list.
                if (rodzaj_dok == "('F','K')")
                {
                    // The main query is narrowed to invoices. Corrections then come only from the
                    // UNION branches, each with its own date bounds.
                    rodzaj_dok = "('F')";
                    // The trailing '-', 0, 0, '-' literals pad this branch to the same 14 columns
                    // as the main SELECT, which UNION requires.
                    union_faktury_korygujace = @"union 
                                        SELECT k.skrot as skrot,
                                                        k.fiks, 
                                                        z.numer as numer,
                                                        date(z.data_wystawienia) as data_wystawienia, 
                                                        z.netto as netto, 
                                                        z.vat as vat,
                                                        s_waluta.symbol as symbol, 
                                                        date(z.termin_platnosci) as termin_platnosci,
                                                        z.uwagi,
                                                        z.zbiorcza_id,
                                                        '-',
                                                        0,
                                                        0,
                                                        '-'
                                        FROM kontrahent k, korekta_zbiorcza z, s_waluta
                                        WHERE k.kontr_id = z.kontr_id
                                                AND s_waluta.nr_waluty = z.nr_waluty
                                                AND date(z.data_wystawienia) >= :dataodFKZ
                                                AND date(z.data_wystawienia) < :datadoFKZ ";
                    // This branch is built only when geparts is set and the period starts before
                    // the fixed cutoff. It takes confirmed 'K' rows from dokument_sp for the part
                    // of the range before that cutoff.
                    if (geparts && data_od < new DateTime(2012, 5, 13))
                    {
                        union_faktury_zbiorcze += @"union 
										SELECT k.skrot as skrot,
												k.fiks, 
												d.numer as numer,
												date(d.data_wystawienia) as data_wystawienia, 
												d.netto as netto, 
												d.vat as vat,
												s_waluta.symbol as symbol, 
												date(d.termin_platnosci) as termin_platnosci,
												d.uwagi,
												d.doksp_id,
												nr_fakt_dostawcy as nr_faktury,
												d.skonto,
												d.kurs,
												d.nr_dok_powiazanego
											FROM kontrahent k, dokument_sp d, s_waluta
											WHERE k.kontr_id = d.kontr_id
													AND s_waluta.nr_waluty = d.nr_waluty
													AND d.rodzaj ='K' 
													AND d.status='W'
													AND date(d.data_wystawienia) >= :dataodkor
													AND date(d.data_wystawienia) < :datadokor ";
                    }
                }

                string query = @"SELECT k.skrot as skrot,
													k.fiks, 
													d.numer as numer,
													date(d.data_wystawienia) as data_wystawienia, 
													d.netto as netto, 
													d.vat as vat,
													s_waluta.symbol as symbol, 
													date(d.termin_platnosci) as termin_platnosci,
													d.uwagi,
													d.doksp_id,
													nr_fakt_dostawcy as nr_faktury,
													d.skonto,
													d.kurs,
													d.nr_dok_powiazanego
												FROM kontrahent k, dokument_sp d, s_waluta
												WHERE k.kontr_id = d.kontr_id
														AND s_waluta.nr_waluty = d.nr_waluty
														AND d.rodzaj in " + rodzaj_dok + @"
														AND d.status in ('W', 'P') 
														AND date(d.data_wystawienia) >= :dataod
														AND date(d.data_wystawienia) < :datado ";

                string query_f = "";
                // A rodzaj_filtra other than 0 or 1 adds no contractor filter, so every contractor
                // in the range is returned, although :f is still bound below.
                if (rodzaj_filtra == 0)
                {
                    query_f = " AND k.fiks = :f ";
                }
                else if (rodzaj_filtra == 1)
                {
                    query_f = " AND k.skrot = :f ";
                }
                query += query_f;
                // The same filter is appended to each UNION branch. An empty branch stays empty,
                // so appending to it adds nothing.
                union_faktury_zbiorcze += query_f;
                union_faktury_korygujace += query_f;

                // ORDER BY after the last branch sorts the whole UNION. Plain UNION also drops
                // rows that are identical across all 14 columns.
                string query_order = query + union_faktury_zbiorcze + union_faktury_korygujace + " order by numer desc";


                PgSqlCommand cmd = new PgSqlCommand(query_order, conn);
                cmd.Parameters.Add("f", PgSqlType.VarChar).Value = filtr;
                cmd.Parameters.Add("dataod", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
                // The end bound is exclusive and moved one day forward, so documents from the
                // whole of data_do are included: a data_do of day D gives the condition date <
                // D+1.
                cmd.Parameters.Add("datado", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));

                // Parameters for a branch are bound only when that branch's placeholder occurs in
                // the final text.
                if (query_order.IndexOf(":dataodFKZ") != -1)
                {
                    if (geparts)
                    {
                        // Under geparts the korekta_zbiorcza range starts at the later of data_od
                        // and the fixed cutoff. Together with the dokument_sp branch ending at
                        // that cutoff, the two sources do not overlap.
                        if (data_od > new DateTime(2012, 5, 13))
                        {
                            cmd.Parameters.Add("dataodFKZ", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
                        }
                        else
                        {
                            cmd.Parameters.Add("dataodFKZ", PgSqlType.Date).Value = new DateTime(2012, 5, 13);
                        }
                        cmd.Parameters.Add("datadoFKZ", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));
                    }
                    else
                    {
                        cmd.Parameters.Add("dataodFKZ", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
                        cmd.Parameters.Add("datadoFKZ", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));
                    }
                }

                if (query_order.IndexOf(":dataodkor") != -1)
                {
                    cmd.Parameters.Add("dataodkor", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
                    // The end bound is exclusive, so dokument_sp corrections are taken only up to
                    // data_do or the day before 2012-05-13, whichever comes first.
                    if (data_do.AddDays(1) < new DateTime(2012, 5, 13))
                    {
                        cmd.Parameters.Add("datadokor", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));
                    }
                    else
                    {
                        cmd.Parameters.Add("datadokor", PgSqlType.Date).Value = new DateTime(2012, 5, 13);
                    }
                }


                PgSqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string termin_platnosci = "";
                    // A NULL date yields an empty field rather than an exception. Non-null dates
                    // are written as dd-MM-yyyy.
                    if (!reader.IsDBNull(reader.GetOrdinal("termin_platnosci")))
                    {
                        termin_platnosci = reader.GetDateTime(reader.GetOrdinal("termin_platnosci")).ToString("dd-MM-yyyy");
                    }
                    string data_wystawienia = "";
                    if (!reader.IsDBNull(reader.GetOrdinal("data_wystawienia")))
                    {
                        data_wystawienia = reader.GetDateTime(reader.GetOrdinal("data_wystawienia")).ToString("dd-MM-yyyy");
                    }

                    // In a PostgreSQL UNION the result takes its column names from the first
                    // SELECT. That is why GetOrdinal("nr_faktury") and the other names also
                    // resolve for korekta_zbiorcza rows, whose last four fields appear as -, 0, 0,
                    // -. The row has 14 pipe-separated fields.
                    string s = reader.GetValue(reader.GetOrdinal("skrot")).ToString() + "|" + reader.GetValue(reader.GetOrdinal("fiks")).ToString() + "|"
                            + reader.GetValue(reader.GetOrdinal("numer")).ToString() + "|" + data_wystawienia + "|"
                            + reader.GetValue(reader.GetOrdinal("netto")).ToString().Replace(',', '.') + "|" + reader.GetValue(reader.GetOrdinal("vat")).ToString().Replace(',', '.') + "|"
                            + reader.GetValue(reader.GetOrdinal("symbol")).ToString() + "|" + termin_platnosci + "|"
                            + reader.GetValue(reader.GetOrdinal("uwagi")).ToString() + "|" + reader.GetValue(reader.GetOrdinal("doksp_id")).ToString() + "|"
                            + reader.GetValue(reader.GetOrdinal("nr_faktury")).ToString() + "|"
                            + reader.GetValue(reader.GetOrdinal("skonto")).ToString().Replace(',', '.') + "|" + reader.GetValue(reader.GetOrdinal("kurs")).ToString().Replace(',', '.') + "|"
                            + reader.GetValue(reader.GetOrdinal("nr_dok_powiazanego")).ToString();

                    lista.Add(s);
                }
                reader.Close();
            }

            // The collected rows are returned as an array in the order produced by "order by numer
            // desc".
            string[] lista_faktur = new string[lista.Count];
            lista.CopyTo(lista_faktur, 0);
            return lista_faktur;
        }

        /// <summary>
        /// Appends to the caller's list using the caller's open connection, which this method
        /// neither opens nor disposes. query must bind :f, :dataod and :datado and return at least
        /// six columns in the order read below. data_od and data_do are passed by ref but only
        /// read.
        /// </summary>
        private void DopiszDoListyFakturyPozycje(string filtr, ref DateTime data_od, ref DateTime data_do, List<string> lista, PgSqlConnection conn, string query)
        {
            PgSqlCommand cmd = new PgSqlCommand(query, conn);
            cmd.Parameters.Add("f", PgSqlType.VarChar).Value = filtr;
            cmd.Parameters.Add("dataod", PgSqlType.Date).Value = ZwrocDatePolnoc(data_od);
            // The end date is moved one day forward, as in RaportDokumenty, so an exclusive upper
            // bound still covers the whole of data_do.
            cmd.Parameters.Add("datado", PgSqlType.Date).Value = ZwrocDatePolnoc(data_do.AddDays(1));

            PgSqlDataReader reader = cmd.ExecuteReader();
            // These are fixed column positions rather than names, so the SELECT in query must list
            // its columns in exactly this order.
            int skrot = 0;
            int fiks = 1;
            int numer = 2;
            int data = 3;
            int netto = 4;
            int vat = 5;

            while (reader.Read())
            {
                // Unlike the other methods, amounts are not dot-normalised and the date uses the
                // default ToString format, so the text depends on the current culture.
                string wiersz = reader.GetValue(skrot).ToString() + "|" + reader.GetValue(fiks).ToString() + "|" 
                        + reader.GetValue(numer).ToString() + "|" + reader.GetValue(data).ToString() + "|" 
                        + reader.GetValue(netto).ToString() + "|" + reader.GetValue(vat).ToString();
                lista.Add(wiersz);
            }
            reader.Close();
        }
    }
}
