/*
 * Reads and writes article data in PostgreSQL: the GTU codes attached to a sales document,
 * dictionary lists of GTU codes and colour markers, extra article numbers, and the article,
 * contractor, category and attribute tables for the PBR2 export. Methods that query directly get a
 * connection from GetConnectionPostG inside a using block, so no state carries over between calls.
 * The dictionary methods only build a two-column SELECT, with the column order set by a flag, and
 * hand it to ZbudujListeWynikowa. The four PBR2 table methods fill a DataSet through a
 * PgSqlDataAdapter and return its first table, or log the error and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Devart.Data.PostgreSql;
using Dapper;
using ProfiBiznesRynkowy.Sprzedaz;
using ProfiBiznesRynkowy.Sprzedaz.Definitions;
using ProfiBiznesRynkowy.Dostawy;
using SelroTro.MotoDB.Dtos;


namespace SelroTro.MotoDB
{
    public partial class SVImportEksport : SVDBManager
    {
        /// <summary>
        /// Pobiera kody GTU dla danego dokumentu sprzedazowego
        /// </summary>
        public string[] GetGtuCodesOfDocument(int dokId)
        {
            // Only rows with rodzaj 'F' are read, and the document id is bound as the :id
            // parameter rather than formatted into the text.
            string sql = "SELECT kod FROM gtu_dokument WHERE rodzaj = 'F' and dok_id = :id ";

            // The list starts empty, so a document with no GTU rows yields an empty array rather
            // than null.
            List<string> wynik = new List<string>();

            using (PgSqlConnection polaczeniePostG = GetConnectionPostG())
            {
                using (PgSqlCommand cmd = new PgSqlCommand(sql, polaczeniePostG))
                {
                    cmd.Parameters.Add("id", dokId);
                    using (PgSqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string kod = reader.GetString(0);
                            wynik.Add(kod);
                        }
                    }
                }
            }

            return wynik.ToArray();
        }

        /// <summary>
        /// Zwraca listę wszystkich GTU ze słownika.
        /// </summary>
        public string[] DajSlownikGtuArtykul(bool slownikOdwrocony)
        {
            string wyrSelect = "";

            // When slownikOdwrocony is true the code comes first and the generated row number
            // second; when it is false the order is swapped. row_number() over() has no ORDER BY,
            // so the numbers follow whatever order PostgreSQL returns the rows in, not a sorted
            // order.
            if (slownikOdwrocony)
            {
                wyrSelect = " kod, row_number() over() ";
            }
            else
            {
                wyrSelect = " row_number() over(), kod ";
            }

            // wyrSelect is always one of the two fixed literals above, so the formatted query
            // differs only in column order.
            string sql = string.Format("SELECT {0} FROM s_gtu_artykul",
                                       wyrSelect);

            return ZbudujListeWynikowa(sql);
        }

        public void UpdateArticleGtuToNull()
        {
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG())
            {
                // A null kod_gtu fails both tests, because length(null) != 0 evaluates to null.
                // The update therefore touches every 'N' article whose code is not null, including
                // an empty string: '' becomes null, while a row that is already null is left
                // alone.
                var sql = @"update artykul set kod_gtu = null
									 where znacznik_gtu = 'N' and (kod_gtu is not null or length(kod_gtu) != 0); ";
                
                PgSqlCommand cmd = new PgSqlCommand(sql,polaczeniePostG);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Zwraca listę wszystkich smów artykułu ze słownika.
        /// </summary>
        public string[] DajSlownikKolorArtykul(bool slownikOdwrocony)
        {
            // Works like the GTU dictionary, except that the second key is the stored kolor_id and
            // not a generated row number.
            string wyrSelect = "";

            if (slownikOdwrocony)
            {
                wyrSelect = " nazwa, kolor_id ";
            }
            else
            {
                wyrSelect = " kolor_id, nazwa ";
            }

            string sql = string.Format("SELECT {0} FROM s_znacznik_kolor_artykul",
                                       wyrSelect);

            return ZbudujListeWynikowa(sql);
        }

        /// <summary>
        /// Zwraca listę wszystkich smów kontrahenta ze słownika.
        /// </summary>
        public string[] DajSlownikKolorKontrahent(bool slownikOdwrocony)
        {
            string wyrSelect = "";

            if (slownikOdwrocony)
            {
                wyrSelect = " nazwa, kolor_id ";
            }
            else
            {
                wyrSelect = " kolor_id, nazwa ";
            }

            // Same column swapping as the article colour dictionary, but it reads the contractor
            // colour table.
            string sql = string.Format("SELECT {0} FROM s_znacznik_kolor_kontrahent",
                                       wyrSelect);

            return ZbudujListeWynikowa(sql);
        }

        /// <summary>
        /// Dodaje numery do korespondujących artykułów. Kody występujące już w artykule są pomijane.
        /// </summary>
        /// <returns>Zwraca ilość wstawionych kodów do bazy danych po pominięciu tych kodów które już istnieją.</returns>
        public int InsertArticlesNumber(List<ArtykulDodatkowyNumer> artykulyZNumerami, int rodzaj)
        {
            // The check and insert commands are built once with typed parameters and reused for
            // every item by resetting their values. All of this runs on one connection.
            using (PgSqlConnection polaczeniePostG = GetConnectionPostG())
            {
                var sqlCheck = @"SELECT EXISTS(SELECT * FROM artykul_numer WHERE art_id = :artId AND numer = :numer)";
                PgSqlCommand cmdCheck = new PgSqlCommand(sqlCheck, polaczeniePostG);
                cmdCheck.Parameters.Add("artId", PgSqlType.Int);
                cmdCheck.Parameters.Add("numer", PgSqlType.VarChar);

                var sqlInsert = @"INSERT INTO artykul_numer (art_id,numer,rodzaj) VALUES (:artId,:numer,:rodzaj)";
                PgSqlCommand cmdInsert = new PgSqlCommand(sqlInsert, polaczeniePostG);
                cmdInsert.Parameters.Add("artId", PgSqlType.Int);
                cmdInsert.Parameters.Add("numer", PgSqlType.VarChar);
                cmdInsert.Parameters.Add("rodzaj", PgSqlType.Int);

                int wynik = 0;

                foreach (ArtykulDodatkowyNumer item in artykulyZNumerami)
                {
                    cmdCheck.Parameters["artId"].Value = item.ArtykulId;
                    cmdCheck.Parameters["numer"].Value = item.Numer;
                    // The insert runs only when the EXISTS query returns a boolean false; a null
                    // or non-boolean result also skips the item. Because each insert is visible to
                    // the next check, a duplicate inside the input list is skipped too: two
                    // entries with art_id 5 and numer "ABC" give a result of 1.
                    if (cmdCheck.ExecuteScalar() as bool? == false)
                    {
                        cmdInsert.Parameters["artId"].Value = item.ArtykulId;
                        cmdInsert.Parameters["numer"].Value = item.Numer;
                        // Every number inserted in one call gets the same rodzaj.
                        cmdInsert.Parameters["rodzaj"].Value = rodzaj;
                        cmdInsert.ExecuteNonQuery();
                        wynik++;
                    }
                }
                // An empty input list returns 0 without touching the table.
                return wynik;
            }
        }

        /// <summary>
        /// The LEFT JOIN on artykul_atrybut_map gives one row for each mapped attribute. An article
        /// with three attributes appears three times, and an article with none appears once with a
        /// null attributeId. The other lookup columns are null when their joined row is missing.
        /// </summary>
        public DataTable ReturnArticlesToExportPBR2(string prefix, bool onlyActive, bool onlyOffered, bool cargoOnly)
        {
            var sql = @"SELECT
								a.nazwa AS name,
								a.prefiks_indeks AS number,
								a.opis AS description,
								aam.attribute_id AS attributeId,
								sjm.oznaczenie AS measureUnitId,
								a.kod_gtu AS gtuCodeId,
								gia.ee AS ee,
								gia.b_spv AS b_spv,
								sw.symbol AS currency,
								ssv.procent_vat AS vatRate,
								a.cena_bazowa AS baseGrossPrice,
								a.podstawowa_cena_zbytu AS retailGrossPrice
							FROM artykul a
							LEFT JOIN artykul_atrybut_map aam ON aam.art_id = a.art_id
							LEFT JOIN gtu_inne_artykul gia ON gia.art_id = a.art_id
							LEFT JOIN s_jednostka_miary sjm ON sjm.nr_jednostki_miary = a.nr_jednostki_miary
							LEFT JOIN s_waluta sw ON sw.nr_waluty = a.nr_waluty_bazowej
							LEFT JOIN s_stawka_vat ssv ON ssv.nr_stawki_vat = a.nr_stawki_vat
							WHERE a.prefiks = :prefix";

            // Each flag appends a fixed AND condition. A false flag leaves that filter out, so
            // with all three false only the prefix limits the result.
            if (onlyActive) sql += " AND a.aktywny = 'T'";
            if (onlyOffered) sql += " AND a.oferowany = 'T'";
            if (cargoOnly) sql += " AND a.rodzaj = 'T'";

            try
            {
                using (var polaczeniePostG = GetConnectionPostG())
                {
                    DataSet ds = new DataSet();
                    var cmd = new PgSqlCommand(sql, polaczeniePostG);
                    // The prefix is bound as a parameter, while the optional filters above are
                    // literal text with no user input.
                    cmd.Parameters.AddWithValue("prefix", prefix);
                    new PgSqlDataAdapter(cmd).Fill(ds);
                    // The query returns one result set, so Tables[0] holds every selected row.
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                // Any failure, from connecting to filling, is logged under the method name and
                // turned into null, so callers must check for null before reading the table.
                SVLog log = new SVLog();
                log.ZapiszBlad("ReturnArticlesToExportPBR2", "Wystąpił błąd podczas wyciągania danych artykułów do eksportu", ex);
                return null;
            }
        }

        public DataTable ReturnContrahentsToExportPBR2()
        {
            // There is no WHERE clause, so every contractor row is exported.
            var sql = @"SELECT
								nazwa AS name,
								skrot AS shortName,
								nipx AS nip,
								email_1 AS emailAddress,
								telefon AS phoneNumber,
								panstwo AS country,
								miejscowosc AS city,
								kod AS postCode,
								ulica_nr AS streetBuilding,
								rodzaj_kraj AS origin
							FROM kontrahent";
            try
            {
                using (var polaczeniePostG = GetConnectionPostG())
                {
                    DataSet ds = new DataSet();
                    var cmd = new PgSqlCommand(sql, polaczeniePostG);
                    new PgSqlDataAdapter(cmd).Fill(ds);
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ReturnContrahentsToExportPBR2", "Wystąpił błąd podczas wyciągania danych kontrahentów do eksportu", ex);
                return null;
            }
        }

        public string[] ReturnContractorsCountries()
        {
            // Dapper maps the single column to strings. Duplicates are removed and the list is
            // sorted; a null country, if present, becomes a null entry. Unlike the export methods,
            // this one has no catch, so errors reach the caller.
            var sql = @"SELECT DISTINCT(panstwo) FROM kontrahent ORDER BY panstwo";
            using (var polaczeniePostG = GetConnectionPostG())
            {
                return polaczeniePostG.Query<string>(sql).ToArray();
            }
        }


        public DataTable ReturnCategoriesToExportPBR2()
        {
            var sql = @"SELECT
								category_id AS id,
								category_name AS name
							FROM artykul_category";
            try
            {
                using (var polaczeniePostG = GetConnectionPostG())
                {
                    DataSet ds = new DataSet();
                    var cmd = new PgSqlCommand(sql, polaczeniePostG);
                    new PgSqlDataAdapter(cmd).Fill(ds);
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ReturnCategoriesToExportPBR2", "Wystąpił błąd podczas wyciągania danych kategorii do eksportu", ex);
                return null;
            }
        }

        public DataTable ReturnAttributesToExportPBR2()
        {
            // categoryId carries the raw category_id of each attribute, with no join to
            // artykul_category.
            var sql = @"SELECT
								attribute_id AS id,
								attribute_name AS name,
								category_id AS categoryId
							FROM artykul_atrybut";
            try
            {
                using (var polaczeniePostG = GetConnectionPostG())
                {
                    DataSet ds = new DataSet();
                    var cmd = new PgSqlCommand(sql, polaczeniePostG);
                    new PgSqlDataAdapter(cmd).Fill(ds);
                    return ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                SVLog log = new SVLog();
                log.ZapiszBlad("ReturnAttributesToExportPBR2", "Wystąpił błąd podczas wyciągania danych atrybutów do eksportu", ex);
                return null;
            }
        }
    }
}
