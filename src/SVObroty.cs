/*
 * Reads turnover sums (netto, brutto, marza, ilosc) from PostgreSQL turnover tables for charts and
 * PDF export, plus a contractor list for the chart's side bar. Each method takes a connection from
 * GetConnectionPostG and builds the SQL text from its filters. Chars, dates and prefixes are bound
 * as named parameters, while numeric ids are written straight into the text. It then reads the
 * rows and closes the connection. In every method rodzaj_obr 'P' sums the _pg columns, 'F' sums
 * each base column minus its _pg column, and any other value sums the base columns. A rodzaj_kontr
 * of 'W' drops the rodzaj_kraj filter.
 */
namespace SelroTro.MotoDB
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Data;

    using Devart.Data.PostgreSql;

    using SelroTro.MotoDB.RODO;

    #endregion

    /// <summary>
    /// Klasa zwracania list obrotow
    /// </summary>
    public partial class SVObroty : SVDBManager
    {
        /// <summary>
        /// kontrahentow wraz z zkladowymi danymi
        /// uzywane w nowym wykresie obrotowym
        /// by pokazac kazdego kontrahenta osobno
        /// haslem bedzie kontrah_id
        /// dane do lewej belki
        /// - nazwa
        /// - salon obslugi, nazwisko opiekuna
        /// </summary>
        public string[] ZwrocKontrahentowObroty(string grupowanie, int? opiekun_id, char rodzaj_kontr)
        {
            // Collects one "SKROT|kontr_id|nazwisko_imie" entry per contractor, in the order the
            // query returns them.
            List<string> lista = new List<string>();

            PgSqlConnection conPostG = GetConnectionPostG();

            try
            {
                // The inner join on nr_obslugi = uzyt_id leaves out contractors with no matching
                // uzytkownik row. Rows whose SKROT is '-' are excluded as well.
                string query = @"select kon.kontr_id, KON.SKROT, u.nazwisko_imie
                                from KONTRAHENT kon,  uzytkownik u
                                where kon.nr_obslugi = u.uzyt_id and KON.SKROT <> '-' ";
                // This check and the one before the parameter binding must stay in step: the
                // :rodzaj placeholder and its parameter are added only when rodzaj_kontr is not
                // 'W'.
                if (rodzaj_kontr != 'W')
                    query += " and kon.rodzaj_kraj = :rodzaj";

                // A null opiekun_id means contractors of every nr_obslugi are returned.
                if (opiekun_id != null)
                {
                    query += " and kon.nr_obslugi = :opid ";
                }

                // The ORDER BY is appended last because the optional conditions must come before
                // it.
                query += " order by KON.SKROT";

                PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
                if (rodzaj_kontr != 'W')
                    cmd.Parameters.AddWithValue("rodzaj", rodzaj_kontr.ToString());
                if (opiekun_id != null)
                {
                    cmd.Parameters.AddWithValue("opid", opiekun_id);
                }

                // Column order in the reader is 0 kontr_id, 1 SKROT, 2 nazwisko_imie.
                PgSqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // SKROT is put first in the entry. For example, the row (15, "ABC", name)
                    // gives "ABC|15|name".
                    lista.Add(reader[1] + "|" + reader[0] + "|" + reader[2]);
                }
                reader.Close();
                return lista.ToArray();
            }
            catch (Exception e)
            {
                // Any exception is logged through SVLog.ZapiszBlad and turned into an empty array,
                // so callers see the same result as when no contractor matches.
                SVLog log = new SVLog();
                log.ZapiszBlad("ZwrocKontrahentowObroty", "Obroty kontrahenta - Tabela obrotow", e);
                return new string[] { };
            }
            finally
            {
                // The finally block also runs after both return statements, so the connection is
                // closed on success and on error.
                conPostG.Close();
            }
        }
        /// <summary>
        /// Metoda do zwracania sumy obrotow zpodzialem na wskazana liste (prefiks/Kontrahent) dla danego czasu uzywana w wykresach obrotu - wykonywana ilosc razy jak powtorzen parametrow dla zadanego okresu
        /// </summary>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="manager_id"></param>
        /// <param name="opiekun_id"></param>
        /// <param name="rodzaj_obr"></param>
        /// <param name="rodzaj_kontr"></param>
        /// <returns>Układ danych obroty netto,obroty brutto,obroty towaru,ilość towaru</returns>
        public decimal[] ZwrocObroty(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id, char rodzaj_obr, char rodzaj_kontr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();

            List<decimal> lisObr = new List<decimal>();
            string query = string.Empty;
            string dane = string.Empty;

            // Picks the four aggregate expressions. For 'F', a row with netto 100 and netto_pg 30
            // adds 70 to the first sum.
            if (rodzaj_obr == 'P')
            {
                dane = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                dane = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                dane = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
            }

            // When rodzaj_kontr is 'W', the source is chosen by precedence: a non-zero manager_id
            // wins over opiekun_id, and with neither set OBROTY_DZIEN is used. None of these three
            // queries contains :rodzaj.
            if (rodzaj_kontr == 'W')
            {
                
                if (manager_id != 0)
                {
                    // Keeps only prefixes that belong to articles with this manager_uzyt_id. The
                    // date() casts make both ends of BETWEEN inclusive whole days.
                    query = @"select " + dane + @" 
                    from OBROTY_PREFIKS 
                    where prefiks in (select distinct prefiks from artykul where manager_uzyt_id =  " + manager_id + @")
                    and netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon) ";
                }
                else if (opiekun_id != null) {
			        // Limits the rows to contractors whose nr_obslugi is this opiekun_id. The id
			        // is written into the text.
			        query = @"select " + dane + @" 
					from obroty_kontrahent where kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id + @")
						and netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon)  ";
		        }else {
			        query = @"select " + dane + @" 
					from OBROTY_DZIEN where netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon)  ";
		        }
            }
            else
            {
                // Every query in this branch contains :rodzaj, which matches the parameter bound
                // only when rodzaj_kontr is not 'W'.
                if (manager_id != 0)
                {
                    // With a manager set, OBROTY is filtered both by the manager's prefixes and by
                    // the contractor's rodzaj_kraj.
                    query = @"select " + dane + @" 
                    from OBROTY
                    where prefiks in (select distinct prefiks from artykul where manager_uzyt_id =  " + manager_id + @")
					and kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj) 	
                    and netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon)  ";
                }
                else if (opiekun_id != null) {
                    query = @"select " + dane + @" 
					from OBROTY_kontrahent where kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id + @" 
																								and rodzaj_kraj = :rodzaj)
																and netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon)  ";
                }
                else
                {
                    query = @"select " + dane + @" 
					from OBROTY_kontrahent where netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon) 
							and kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj)";
                }
            }
            // These conditions are appended after each variant's WHERE clause, so they AND with
            // it. A value of 0 means no filia or magazyn filter.
            if (filia_id != 0) //filia
                query = query + " and filia_id = " + filia_id;
            if (nr_magazynu != 0) //magazyn
                query = query + " and nr_magazynu = " + nr_magazynu;

            PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
            // The query has no GROUP BY, so it yields one aggregate row. When nothing matches, the
            // sums are NULL and these zeros are returned instead.
            decimal netto = 0;
            decimal brutto = 0;
            decimal marza = 0;
            decimal ilosc = 0;

            if (rodzaj_kontr != 'W')
                cmd.Parameters.AddWithValue("rodzaj", rodzaj_kontr.ToString());
            // Only the date part is bound. With date() on both sides, a range from day D to day D
            // covers exactly that one day.
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    // Only the first sum is tested for NULL; the other three are read with
                    // GetDecimal without a check.
                    if (reader[0] != DBNull.Value)
                    {
                        netto = reader.GetDecimal(0);
                        brutto = reader.GetDecimal(1);
                        marza = reader.GetDecimal(2);
                        ilosc = reader.GetDecimal(3);
                    }
                }
            }
            finally
            {
                reader.Close();
                conPostG.Close();
            }
            // The result always has four items, in the order netto, brutto, marza, ilosc.
            lisObr.Add(netto);
            lisObr.Add(brutto);
            lisObr.Add(marza);
            lisObr.Add(ilosc);
            reader.Close();
            conPostG.Close();
            return lisObr.ToArray();
        }

        /// <summary>
        /// Metoda do zwracania sumy obrotow zpodzialem na wskazana liste (prefiks/Kontrahent) dla danego czasu uzywana w wykresach obrotu - wykonywana ilosc razy jak powtorzen parametrow dla zadanego okresu
        /// </summary>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="manager_id"></param>
        /// <param name="opiekun_id"></param>
        /// <param name="poziom"></param>
        /// <param name="rodzaj_obr"></param>
        /// <param name="rodzaj_kontr"></param>
        /// <returns>Dla kazdej daty: obroty netto,obroty brutto,obroty towaru,ilość towaru</returns>
        public Dictionary<DateTime, decimal[]> ZwrocObroty_new(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id, string poziom, char rodzaj_obr, char rodzaj_kontr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();

            Dictionary<DateTime, decimal[]> wynik = new Dictionary<DateTime, decimal[]>();

            string query = "";
            string dane = "";
            // poziom is placed inside a quoted SQL literal, so single quotes are doubled and null
            // becomes an empty string.
            poziom = (poziom ?? string.Empty).Replace("'", "''");

            if (rodzaj_obr == 'P')
            {
                dane = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                dane = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                // The column is qualified as o.marza because every query below aliases its source
                // table as o.
                dane = "sum(netto),sum(brutto),sum(o.marza) , sum(ilosc)";
            }

            // Uses the same precedence as ZwrocObroty: manager_id first, then opiekun_id, then no
            // owner filter.
            if (rodzaj_kontr == 'W')
            {
                if (manager_id != 0)
                {
                    // Each query adds date(data, poziom) as a fifth column. The range here is
                    // half-open (data >= start and data < end), unlike the BETWEEN in ZwrocObroty.
                    // For example, 1 March to 1 April covers March only.
                    query = @"select " + dane + @", date(data,'" + poziom + @"')
                    from OBROTY_PREFIKS o
                    where prefiks in (select distinct prefiks from artykul where manager_uzyt_id =  " + manager_id + @")
                    and netto <> 0 and data >= :data_pocz and data < :data_kon ";
                }
                else if (opiekun_id != null)
                {
		            query = @"select " + dane + @" ,date(data,'" + poziom + @"')
					from obroty_kontrahent  o where kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id + @")
						and netto <> 0 and data >= :data_pocz and data < :data_kon ";
		        }
                else {
			        // This variant compares date(data) rather than data with the bounds. The other
			        // variants compare the raw column.
			        query = @"select " + dane + @"	 ,date(data,'" + poziom + @"')
					from OBROTY_DZIEN o where netto <> 0 and date(data) >= :data_pocz and date(data) < :data_kon ";
		        }
            }
            else
            {
                if (manager_id != 0)
                {
                    query = @"select " + dane + @", date(data,'" + poziom + @"')
                    from OBROTY o
                    where prefiks in (select distinct prefiks from artykul where manager_uzyt_id =  "+ manager_id + @")
					and kontr_id in (select kontr_id from mbiz.kontrahent where rodzaj_kraj = :rodzaj)
                    and netto <> 0 and data >= :data_pocz and data < :data_kon ";
                }
                else if (opiekun_id != null)
                {
                    query = @"select " + dane + @" ,date(data,'" + poziom + @"')
					from obroty_kontrahent o where kontr_id in (select kontr_id from kontrahent where nr_obslugi = " + opiekun_id + @"
																								and rodzaj_kraj = :rodzaj)
																and netto <> 0 and data >= :data_pocz and data < :data_kon ";
                }
                else
                {
                    query = @"select " + dane + @"	 ,date(data,'" + poziom + @"')
					from OBROTY_kontrahent o where netto <> 0 and data >= :data_pocz and data < :data_kon 
										and kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj) ";
                }
            }
            if (filia_id != 0) //filia
                query = query + " and filia_id = " + filia_id;
            if (nr_magazynu != 0) //magazyn
                query = query + " and nr_magazynu = " + nr_magazynu;

            // The GROUP BY repeats the fifth column's expression exactly, so each distinct value
            // yields one row of sums.
            query = query + " group by date(data,'" + poziom + "')";

            PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
            if (rodzaj_kontr != 'W')
                cmd.Parameters.AddWithValue("rodzaj", rodzaj_kontr.ToString());
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    // Groups whose first sum is NULL are skipped, so those dates are missing from
                    // the dictionary instead of being set to zero.
                    if (reader[0] != DBNull.Value)
                    {
                        // Column 4 becomes the key. Dictionary.Add throws on a repeated key, and
                        // the GROUP BY gives each key value only once.
                        wynik.Add(reader.GetDateTime(4), new decimal[] { reader.GetDecimal(0), reader.GetDecimal(1), reader.GetDecimal(2), reader.GetDecimal(3) });
                    }
                }
            }
            finally 
            {
                reader.Close();
                conPostG.Close();
            }
            reader.Close();
            conPostG.Close();
            return wynik;
        }

        /// <summary>
        /// Metoda do zwracania sumy obrotow zpodzialem na wskazana liste (prefiks/Kontrahent) dla danego czasu uzywana w wykresach obrotu - wykonywana ilosc razy jak powtorzen parametrow dla zadanego okresu
        /// </summary>
        /// <param name="contractorIds"></param>
        /// <param name="prefiks"></param>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="manager_id"></param>
        /// <param name="rodzaj_obr"></param>
        /// <returns>Układ danych kontrahent_prefiks,obroty netto,obroty brutto,obroty towaru,ilość towaru</returns>
        public string[] ZwrocObroty(int[] contractorIds, string[] prefiks, DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, char rodzaj_obr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();
            string filia = "";
            // A filia_id or nr_magazynu of 0 leaves its fragment empty.
            if (filia_id != 0)
                filia = " and filia_id = " + filia_id;
            string nr_mag = "";
            if (nr_magazynu != 0)
                nr_mag = " and nr_magazynu = " + nr_magazynu;

            string dane = "";
            if (rodzaj_obr == 'P')
            {
                dane = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                dane = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                dane = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
            }

            //Rozmiary dodatkowych elementow do eliminacji bledow
            int offset = 0;

            List<string> lisObr = new List<string>();

            // The offset counts the grouping columns that are left out. With both lists non-empty,
            // the columns are Kontr_id, prefiks and then the sums at 2..5. Each empty list shifts
            // the sums left by one; for example, with only prefixes given, netto is at index 1.
            string query = "select ";
            // Both arrays must be non-null because .Length is read on each.
            if (contractorIds.Length != 0)
            {
                query += " Kontr_id, ";
            }
            else
            {
                offset++;
            }
            if (prefiks.Length != 0)
            {
                query += " prefiks, ";
            }
            else
            {
                offset++;
            }
            // The date range is inclusive on whole days here. The filia and magazyn fragments
            // follow directly after it.
            query = query + @" " + dane + @"
                    from Obroty 
                    where netto <> 0 and date(data) between date(:data_pocz) and date(:data_kon)  " + filia + nr_mag;
            
            if (contractorIds.Length != 0)
            {
                //Padding contractorIds
                query += " and kontr_id in ( ";
                // Ids are written as integer literals, each followed by a comma, and Remove drops
                // the last comma. For example, {4, 9} gives "kontr_id in (  4, 9 )".
                foreach (int ID in contractorIds)
                    query += " " + ID + ",";
                query = query.Remove(query.Length - 1);
                query += " ) ";
            }            
            if (prefiks.Length != 0)
            {
                query += " and prefiks in ( ";
                int nrPref = 0;
                // Prefixes are bound as :pref0, :pref1 and so on, in the same order as the binding
                // loop before the query runs.
                foreach (string pref in prefiks)
                    query += " :pref" + nrPref++ + ",";
                query = query.Remove(query.Length - 1);
                query += ") ";
            }
            // The manager filter intersects with any prefix list. When both lists are empty, no
            // GROUP BY follows, so a single total row is returned.
            if (manager_id != 0)
            {
                query = query + " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id + ")";
            }

            /*Grupowanie danych*/
            if (prefiks.Length != 0 && contractorIds.Length != 0)
            {
                //Grupuj po obu
                query += " group by Kontr_id, prefiks";
            }
            else if (prefiks.Length != 0)
            {
                //Grupuj po prefiksach
                query += " group by prefiks";
            }
            else if (contractorIds.Length != 0)
            {
                //Grupuj po kontrach
                query += " group by Kontr_id";
            }
            //Grupowanie danych - end

            decimal netto;
            decimal brutto;
            decimal marza;
            decimal ilosc;
            // There is exactly one pref parameter for each placeholder appended above. Extra or
            // missing names would not match the SQL.
            PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
            for (int i = 0; i < prefiks.Length; i++)
                cmd.Parameters.AddWithValue("pref" + i, prefiks[i]);
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    // NULL sums become 0. When offset is 2 there is no key, so the entry starts
                    // with "|".
                    netto = reader[2 - offset] != DBNull.Value ? reader.GetDecimal(2 - offset) : 0;
                    brutto = reader[3 - offset] != DBNull.Value ? reader.GetDecimal(3 - offset) : 0;
                    marza = reader[4 - offset] != DBNull.Value ? reader.GetDecimal(4 - offset) : 0;
                    ilosc = reader[5 - offset] != DBNull.Value ? reader.GetDecimal(5 - offset) : 0;
                    // The entry key is the grouping columns (contractor, prefix) joined by '_',
                    // followed by the four sums separated by '|'.
                    lisObr.Add((offset == 0 ? reader[0] + "_" + reader[1] : offset == 1 ? reader[0].ToString() : "") + "|" + netto + "|" + brutto + "|" + marza + "|"
                        + ilosc);
                }
            }
            finally
            {
                reader.Close();
                conPostG.Close();
            }
            return lisObr.ToArray();
        }

        /// <summary>
        /// Metoda do zwracania obrotow kontrahentow uzywane w eksporcie do pdf
        /// </summary>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="manager_id"></param>
        /// <param name="opiekun_id"></param>
        /// <param name="rodzaj_obr"></param>
        /// <param name="rodzaj_kontr"></param>
        /// <returns>tablica obrotow </returns>
        public string[] ZwrocObrotyKontrahentowEksport(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id, 
            char rodzaj_obr, char rodzaj_kontr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();

            // The condition is qualified with alias o because the query joins two sources.
            string filia = "";
            if (filia_id != 0)
                filia = " and o.filia_id = " + filia_id;
            string nr_mag = "";
            if (nr_magazynu != 0)
                nr_mag = " and nr_magazynu = " + nr_magazynu;

            List<string> lisObr = new List<string>();

            string pozObr = "";
            if (rodzaj_obr == 'P')
            {
                pozObr = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                pozObr = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                pozObr = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
            }

            // Obroty (o) is joined with the source named by RodoDataSources.Contractors (k). The
            // left join keeps contractors with no matching user, giving a null NAZWISKO_IMIE.
            // Columns are 0 kontr_id, 1-4 sums, then 5 skrot through 11 nip. The date range is
            // half-open.
            string query = @"select  o.kontr_id," + pozObr + @" ,  k.skrot, K.NAZWA, K.MIEJSCOWOSC, K.TRASA_KOD,K.RODZAJ_KRAJ, U.NAZWISKO_IMIE, k.nip 
						from Obroty o, " + RodoDataSources.Contractors + @" k left outer join uzytkownik u on k.nr_obslugi = u.uzyt_id
						where o.kontr_id = k.kontr_id 
						and netto <> 0 
						and date(data) >= :data_pocz and date(data) < :data_kon " + filia + nr_mag;
            if (manager_id != 0)
            {
                query = query + " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id + ")";
            }
            // Unlike ZwrocObroty, the manager, opiekun and rodzaj_kraj filters here can all apply
            // at once.
            if (opiekun_id != null)
                query = query + " and o.kontr_id in (select kontr_id from kontrahent where nr_obslugi  = " + opiekun_id + ")";
            if (rodzaj_kontr != 'W')
                query = query + " and o.kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj)";
            // The GROUP BY lists every non-aggregated column, which PostgreSQL requires, and the
            // rows are sorted by skrot.
            query = query + "  group by o.kontr_id ,k.skrot, K.NAZWA, K.MIEJSCOWOSC, K.TRASA_KOD,K.RODZAJ_KRAJ, u.nazwisko_imie, k.nip order by skrot";
            PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
            decimal netto = 0;
            decimal brutto = 0;
            decimal marza = 0;
            decimal ilosc = 0;

            if (rodzaj_kontr != 'W')
                cmd.Parameters.AddWithValue("rodzaj", rodzaj_kontr.ToString());
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader reader = cmd.ExecuteReader();
            string adresStr = "";
            try
            {
                while (reader.Read())
                {
                    // Joins columns 5 to 11 with '$'; kontr_id is not included. For example,
                    // "ABC$Name$Town$T1$K$User$123" is produced, with empty text for NULL values.
                    adresStr = reader[5] + "$" + reader[6] + "$"
                        + reader[7] + "$" + reader[8] + "$" + reader[9] + "$" + reader[10] + "$" + reader[11];

                    // The sums are read without a NULL check. The netto <> 0 filter ensures every
                    // group has at least one row.
                    netto = reader.GetDecimal(1);
                    brutto = reader.GetDecimal(2);
                    marza = reader.GetDecimal(3);
                    ilosc = reader.GetDecimal(4);
                    // CRLF pairs are replaced with a space so each entry stays on one line. '|'
                    // then separates the address from the four sums.
                    lisObr.Add(adresStr.Replace("\r\n", " ") + "|" + netto + "|" + brutto + "|" + marza + "|" + ilosc);
                }
            }
            finally
            {
                reader.Close();
                conPostG.Close();
            }
            return lisObr.ToArray();
        }

        /// <summary>
        /// Metoda do zwracania obrotow prefiksow uzywana w eksporcie do pdf
        /// </summary>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="manager_id"></param>
        /// <param name="opiekun_id"></param>
        /// <param name="rodzaj_obr"></param>
        /// <param name="rodzaj_kontr"></param>
        /// <returns> tablica obrotow</returns>
        public string[] ZwrocObrotyPrefiksowEksport(DateTime dataPocz, DateTime dataKon, int filia_id, int nr_magazynu, int manager_id, int? opiekun_id, 
            char rodzaj_obr, char rodzaj_kontr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();
            string filia = "";
            if (filia_id != 0)
                filia = " and filia_id = " + filia_id;
            string nr_mag = "";
            if (nr_magazynu != 0)
                nr_mag = " and nr_magazynu = " + nr_magazynu;

            List<string> lisObr = new List<string>();

            string pozObr = "";
            if (rodzaj_obr == 'P')
            {
                pozObr = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                pozObr = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                pozObr = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
            }

            // Uses the same half-open date range and filter fragments as the contractor export,
            // grouped and sorted by prefiks.
            string query = @"select prefiks," + pozObr + @"
						from Obroty where netto <> 0 and date(data) >= :data_pocz and date(data) < :data_kon " + filia + nr_mag;
            if (manager_id != 0)
            {
                query = query + " and prefiks in (select distinct(prefiks) from artykul where manager_uzyt_id = " + manager_id + ")";
            }
            // Contractor-based filters reach Obroty through kontr_id subqueries against
            // kontrahent.
            if (opiekun_id != null)
                query = query + " and kontr_id in (select kontr_id from kontrahent where nr_obslugi  = " + opiekun_id + ")";
            if (rodzaj_kontr != 'W')
                query = query + " and kontr_id in (select kontr_id from kontrahent where rodzaj_kraj = :rodzaj)";
            query = query + " group by prefiks order by prefiks";
            PgSqlCommand cmd = new PgSqlCommand(query, conPostG);
            decimal netto = 0;
            decimal brutto = 0;
            decimal marza = 0;
            decimal ilosc = 0;

            if (rodzaj_kontr != 'W')
                cmd.Parameters.AddWithValue("rodzaj", rodzaj_kontr.ToString());
            cmd.Parameters.AddWithValue("data_pocz", dataPocz.Date);
            cmd.Parameters.AddWithValue("data_kon", dataKon.Date);
            PgSqlDataReader reader = cmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    netto = reader.GetDecimal(1);
                    brutto = reader.GetDecimal(2);
                    marza = reader.GetDecimal(3);
                    ilosc = reader.GetDecimal(4);
                    // Each entry has the form "prefiks|netto|brutto|marza|ilosc".
                    lisObr.Add(reader[0] + "|" + netto + "|" + brutto + "|" + marza + "|" + ilosc);
                }
            }
            finally
            {
                reader.Close();
                conPostG.Close();
            }
            return lisObr.ToArray();
        }


        /// <summary>
        /// Metoda do zwracania obrotow kontrahenta danego prefiksu - wykonywana ilosc razy jak powtorzen parametrow dla danego okresu
        /// </summary>
        /// <param name="kontrahent"></param>
        /// <param name="prefiks"></param>
        /// <param name="dataPocz"></param>
        /// <param name="dataKon"></param>
        /// <param name="poziom"></param>
        /// <param name="filia_id"></param>
        /// <param name="nr_magazynu"></param>
        /// <param name="rodzaj_obr"></param>
        /// <returns>Układ danych data,obroty netto,obroty brutto,obroty towaru</returns>
        public string[] ZwrocObroty(int kontrahent, string prefiks, DateTime dataPocz, DateTime dataKon, int poziom, int filia_id, int nr_magazynu, char rodzaj_obr)
        {
            PgSqlConnection conPostG = GetConnectionPostG();
            List<string> lisObr = new List<string>();
            string data_obr = "";
            string query = "";
            // poziom sets the date_trunc unit: 1 for year, 2 for month and 3 for day.
            switch (poziom)
            {
                case 1:
                    data_obr = "'year',data";
                    break;
                case 2:
                    data_obr = "'month',data";
                    break;
                case 3:
                    data_obr = "'day',data";
                    break;
            }

            string dane = "";
            if (rodzaj_obr == 'P')
            {
                dane = "sum(netto_pg),sum(brutto_pg),sum(marza_pg) , sum(ilosc_pg)";
            }
            else if (rodzaj_obr == 'F')
            {
                dane = "sum(netto-netto_pg),sum(brutto-brutto_pg),sum(marza-marza_pg) , sum(ilosc-ilosc_pg)";
            }
            else
            {
                dane = "sum(netto),sum(brutto),sum(marza) , sum(ilosc)";
            }
            string filia = "";
            if (filia_id != 0) //filia
                filia = " and filia_id = " + filia_id;
            string nr_mag = "";
            if (nr_magazynu != 0) //magazyn
                nr_mag = " and nr_magazynu = " + nr_magazynu;

            // The command is created without text so that :idkon or :pref can be added while the
            // query is chosen. The connection and text are set after that.
            PgSqlCommand cmd = new PgSqlCommand();
            // A kontrahent of -1 switches to the prefix query. A value of 0 selects rows with a
            // null kontr_id, and any other value is bound as :idkon.
            if (kontrahent != -1)
            {
                string par_obr = "";
                if (kontrahent == 0)
                {
                    par_obr = " kontr_id is null ";
                }
                else
                {
                    par_obr = " kontr_ID = :idkon ";
                    cmd.Parameters.AddWithValue("idkon", kontrahent);
                }
                // The range is tested on the truncated date, so a period counts when its start
                // falls inside the range. For example, with poziom 2 and a range from 15 Jan to 20
                // Mar, January is excluded while February and all of March are included.
                query = @"select date_trunc(" + data_obr + @"), " + dane + @" 
                            from OBROTY_KONTRAHENT
                        where " + par_obr + @"and date(date_trunc(" + data_obr + @")) between date(:data_pocz) and date(:data_kon)  
                        " + filia + nr_mag + @" 
						group by date_trunc(" + data_obr + ")";
            }
            else if (prefiks.Length != 0)
            {
                query = @"select date_trunc(" + data_obr + @"), " + dane + @" 
                            from Obroty_Prefiks
                            where prefiks = :pref 
                        and date(date_trunc(" + data_obr + @")) between date(:data_pocz) and date(:data_kon) 
						" + filia + nr_mag + @"
                        group by date_trunc(" + data_obr + @")";
                cmd.Parameters.AddWithValue("pref", prefiks);
            }
            cmd.Connection = conPostG;
            cmd.CommandText = query;
            // The full DateTime values are bound here, unlike the .Date used elsewhere. The date()
            // calls in the SQL drop the time part.
            cmd.Parameters.AddWithValue("data_pocz", dataPocz);
            cmd.Parameters.AddWithValue("data_kon", dataKon);
            PgSqlDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The ilosc sum in column 4 is not part of the entry. The date is written by its
                // culture-dependent ToString.
                lisObr.Add(reader[0] + "|" + reader[1] + "|" + reader[2] + "|" + reader[3]); //data, netto, brutto, marza
            }
            reader.Close();
            conPostG.Close();
            return lisObr.ToArray();
        }
    }
}
