/*
 * Builds sales and warehouse reports against PostgreSQL and returns them as DataTables or, for the
 * sales-document summary, as tab-separated lines. Most methods build SQL text step by step with
 * optional filters. Each filter is added together with its named parameter under the same
 * condition, so every placeholder in the final text has a value. The sales-document summary works
 * differently: it fetches rows through TurnoversRepository, lets TurnoverGenerator fill their
 * calculation outputs, and then formats those outputs. Every method opens and disposes its own
 * connection from GetConnectionPostG, so nothing is carried over between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.MotoDB.GeneratorObrotow;
using SelroTro.MotoDB.GeneratorObrotow.Calculators;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.MotoDB.Reports.SalesDocuments;
using SelroTro.MotoDB.RODO;
using SelroTro.Ogolne.DataTypes;
using SelroTro.Ogolne.Exceptions;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Sprzedaz;

namespace SelroTro.MotoDB
{
    public partial class SVRaport : SVDBManager
    {
        /// <summary>
        /// Raport dokumentów sprzedaży wszystkich
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="contractorId"></param>
        /// <param name="prefix"></param>
        /// <param name="branchesIds"></param>
        /// <param name="sellerId"></param>
        /// <returns></returns>
        public string[] RaportDokumentySprzedazy(DateTime fromDate, DateTime toDate, int contractorId, string prefix, int[] branchesIds, int sellerId)
        {
            // One connection serves both the purchase-price repository inside the generator and
            // the turnover repository, and it stays open until the formatted array exists.
            using (var cn = this.GetConnectionPostG())
            {
                // The generator is wired by hand: the factory gets a margin calculator and a
                // purchase-worth calculator, and the latter reads purchase prices through the same
                // connection.
                var turnoverGenerator = new TurnoverGenerator(
                    new TurnoverCalculatorFactory(
                        new MarginCalculator(),
                        new PurchaseWorthCalculator(
                            new PurchasePriceRepository(cn)
                        )
                    )
                );

                // The same period object bounds both the repository query and the Generate call,
                // so the rows fetched and the period they are calculated for match.
                var period = new DatePeriod(fromDate, toDate);
                var queryRepositoryParameters = new QueryEntriesForTurnoverGeneratorParams(period, contractorId, prefix, branchesIds, sellerId);
                var turnoverRepository = new TurnoversRepository(cn);
                // The returned parameter set holds the separate entry lists (invoices, receipts,
                // their corrections and cancelled documents) that the formatter later
                // concatenates.
                var paramsDataSet = turnoverRepository.QueryEntriesForTurnoverGenerator(queryRepositoryParameters);

                // Generate must run before the formatting step, because the formatter reads each
                // row's Output, and these calls are what fill it in.
                turnoverGenerator.Generate(period, paramsDataSet); //for mutating side-effects in paramsDataSet

                // The formatter already materialises its lines, so this ToArray only copies them
                // into a string array before the connection is disposed.
                return FormatSalesDocumentReportSummary(paramsDataSet).ToArray();
            }
        }

        /// <summary>
        /// Produces one tab-separated line per row: document number, quantity, net turnover, gross
        /// worth after percent discount, margin, purchase worth and margin percent.
        /// </summary>
        private static IEnumerable<string> FormatSalesDocumentReportSummary(TurnoverGeneratorParams dataSet)
        {
            // This margin-percent calculator comes from the Ogolne.Sales namespace and is separate
            // from the MarginCalculator used by the generator.
            var marginPercentCalculator = new Ogolne.Sales.MarginCalculator();

            // Rows come out in a fixed order: invoices, receipts, invoice corrections, receipt
            // corrections, then cancelled documents. Cast throws InvalidCastException if any entry
            // is not a TurnoversCalculationRow. Purchase worth is derived, not read: with a net
            // worth of 100 and a margin of 25 it is 75, and the margin percent is computed from
            // 100 and 75. Numbers are written with their default ToString formatting.
            return (from row in dataSet.EntriesFromInvoices
                        .Concat(dataSet.EntriesFromReceipts)
                        .Concat(dataSet.EntriesFromInvoicesCorrections)
                        .Concat(dataSet.EntriesFromReceiptsCorrections)
                        .Concat(dataSet.EntriesFromCancelledDocuments)
                        .Cast<TurnoversCalculationRow>()
                    let calcOutput = row.Output
                    let purchaseWorth = calcOutput.NetWorth - calcOutput.Margin
                    let marginPercent = marginPercentCalculator.CalculateMarginPercent(calcOutput.NetWorth, purchaseWorth)
                    select $"{row.SalesDocumentNumber}\t{calcOutput.Quantity}\t{calcOutput.NetWorth}\t{calcOutput.GrossWorth}\t{calcOutput.Margin}\t{purchaseWorth}\t{marginPercent}"
            ).ToArray();
        }

        /// <summary>
        /// Raport naglowki dokumentow sprzedazy
        /// </summary>
        /// <param name="dataOd"></param>
        /// <param name="dataDo"></param>
        /// <param name="kontr_id"></param>
        /// <param name="prefiksy"></param>
        /// <param name="paragony"></param>
        /// <param name="kontr_rodzaj"></param>
        /// <param name="kontr_fiks"></param>
        /// <param name="nr_filii"></param>
        /// <returns></returns>
        public DataTable RaportNaglowkiDokumentowSprzedazy(DateTime dataOd, DateTime dataDo, int kontr_id, List<string> prefiksy, bool paragony, string kontr_rodzaj, string kontr_fiks, int nr_filii)
        {
            // The query is a UNION ALL of two halves: ordinary sales document headers from
            // dokument_sp, then collective correction headers from korekta_zbiorcza. Both halves
            // use the same named parameters.
            using (var cn = this.GetConnectionPostG())
            {
                var dataSet = new DataSet();
                var cmd = new PgSqlCommand();

                cmd.Connection = cn;

                // The left joins to positions and articles can repeat one document once per
                // position, and distinct folds these repeats back to one header row. The "is null"
                // alternatives keep documents whose position join found nothing. The contractor
                // source table name comes from RodoDataSources.Contractors.
                var query = @"select distinct ds.doksp_id, kon.skrot, kon.fiks, kon.nip, 
                                        ds.numer, date(ds.data_wystawienia) as data_wystawienia,
                                        ds.netto, ds.vat, 
                                        w.symbol, ds.termin_platnosci, ds.rodzaj as rodzaj, ds.status,
                                        ds.kurs as kurs, tk.numer_tabeli as numer_tabeli, tk.data_obowiazywania as data_obowiazywania, ds.uwagi
					   from dokument_sp ds
						left outer join pozycja poz on ds.doksp_id = poz.doksp_id
						left outer join " + RodoDataSources.Contractors.ToString() + @" kon on ds.kontr_id = kon.kontr_id
						left outer join s_waluta w on ds.nr_waluty = w.nr_waluty
                    left outer join tabela_kursow tk on ds.id_tabeli_kursu = tk.id_tabeli
						left outer join artykul art on poz.art_id  = art.art_id
                                        
			where 
                               (poz.zrodlo = 'F' or poz.zrodlo is null)
                                and (poz.status <> 'S' or poz.status is null) ";

                // With paragony set, document kinds F, G and T are included; otherwise only kind
                // F.
                if (paragony)
                    query += " and ds.rodzaj in ('F','G','T') ";
                else
                    query += " and ds.rodzaj = 'F' ";

                // date() drops the time of day on both sides, so every document issued on the
                // dataDo day is still included.
                query += @" and ds.status in ('W','Z')
							and date(ds.data_wystawienia) >= :dataOd
							and date(ds.data_wystawienia) <= :dataDo ";


                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);

                // A non-zero kontr_id takes precedence over kontr_fiks. The values for :kid, :fiks
                // and :filia are bound only once, in the second half, and one bound value serves
                // both halves because they use the same names.
                if (kontr_id != 0)
                {
                    query += " and kon.kontr_id = :kid ";
                }
                else if (kontr_fiks != "")
                {
                    query += " and kon.fiks = :fiks ";
                }

                if (nr_filii != 0)
                    query += " and kon.filia_id = :filia ";

                string klauzulaKraj = "";

                // kontr_rodzaj is read as three positional flags and must have at least three
                // characters. For example, "KxN" yields "'K','N'" and so "in ('K','N')". If no
                // flag matches, no country-kind filter is added.
                if (kontr_rodzaj[0] == 'K')
                    klauzulaKraj = "'K'";

                if (kontr_rodzaj[1] == 'U')
                    klauzulaKraj = klauzulaKraj.Length > 0 ? (klauzulaKraj + ",'U'") : "'U'";

                if (kontr_rodzaj[2] == 'N')
                    klauzulaKraj = klauzulaKraj.Length > 0 ? klauzulaKraj + ",'N'" : "'N'";

                if (klauzulaKraj.Length > 0)
                    query += " and kon.rodzaj_kraj in (" + klauzulaKraj + ") ";

                //prefiks
                string todejPasuje = "";
                // Each prefix gets its own parameter. The list ["AB","CD"] binds pref0 and pref1
                // and appends " and art.prefiks in (:pref0,:pref1) ". Because the filter tests the
                // left-joined article, documents with no matching position drop out.
                if (prefiksy != null && prefiksy.Count > 0)
                {
                    int nrPrefiksu = 0;
                    foreach (var prefiks in prefiksy)
                    {
                        var nazwaParametru = "pref" + nrPrefiksu++;
                        cmd.Parameters.AddWithValue(nazwaParametru, prefiks.ToString());

                        if (todejPasuje.Length == 0)
                            todejPasuje = todejPasuje + ":" + nazwaParametru;
                        else
                            todejPasuje = todejPasuje + ",:" + nazwaParametru;
                    }

                    // The clause is placed after the other first-half filters and before the union
                    // keyword appended next.
                    todejPasuje = " and art.prefiks in (" + todejPasuje + ") ";
                    query += todejPasuje;
                }

                // The second half must keep the same column count and order as the first. Columns
                // that collective corrections do not have are filled with constants: rodzaj '@',
                // rate 1, table number '-' and a minimal timestamp. Positions, articles and
                // exchange tables are attached with comma joins, and distinct folds any repeated
                // rows.
                query += @"union all

                                select distinct korzb.zbiorcza_id, kon.skrot, kon.fiks, kon.nip, 
                                        korzb.numer, date(korzb.data_wystawienia) as data_wystawienia,
                                        korzb.netto, korzb.vat, 
                                        w.symbol, korzb.termin_platnosci, '@' as rodzaj, korzb.status,
                                        1 as kurs, '-' as numer_tabeli, '0001-01-01'::timestamp as data_obowiazywania, korzb.uwagi
					   from dokument_sp dsp 
								left outer join korekta_zbiorcza korzb on dsp.zbiorcza_id = korzb.zbiorcza_id
								left outer join s_waluta w on korzb.nr_waluty = w.nr_waluty
								left outer join " + RodoDataSources.Contractors.ToString() + @" kon on korzb.kontr_id = kon.kontr_id,
								
								pozycja poz
								left outer join artykul art on poz.art_id  = art.art_id,
                        tabela_kursow tk
					where poz.doksp_id = dsp.doksp_id
                                and (poz.zrodlo = 'F' or poz.zrodlo is null)
                                and (poz.status <> 'S' or poz.status is null) 
                ";

                // The date window reuses :dataOd and :dataDo, which were bound once for both
                // halves.
                query += @" and korzb.status in ('W','Z')
							and date(korzb.data_wystawienia) >= :dataOd
							and date(korzb.data_wystawienia) <= :dataDo ";

                // The condition chain mirrors the first half exactly. If the two chains ever
                // differed, a placeholder could appear in the text without a bound value.
                if (kontr_id != 0)
                {
                    query += " and kon.kontr_id = :kid ";
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                }
                else if (kontr_fiks != "")
                {
                    query += " and kon.fiks = :fiks ";
                    cmd.Parameters.AddWithValue("fiks", kontr_fiks);
                }
                if (nr_filii != 0)
                {
                    query += " and kon.filia_id = :filia ";
                    cmd.Parameters.AddWithValue("filia", nr_filii);
                }

                // The country-kind clause is rebuilt from scratch with the same three flags, so
                // both halves filter on the same kinds.
                klauzulaKraj = "";
                if (kontr_rodzaj[0] == 'K')
                    klauzulaKraj = "'K'";

                if (kontr_rodzaj[1] == 'U')
                    klauzulaKraj = klauzulaKraj.Length > 0 ? (klauzulaKraj + ",'U'") : "'U'";

                if (kontr_rodzaj[2] == 'N')
                    klauzulaKraj = klauzulaKraj.Length > 0 ? klauzulaKraj + ",'N'" : "'N'";

                if (klauzulaKraj.Length > 0)
                    query += " and kon.rodzaj_kraj in (" + klauzulaKraj + ") ";

                //prefiks
                todejPasuje = "";
                // No values are added in this loop. The counter restarts at zero and walks the
                // list in the same order, so it produces the same pref0, pref1 names already bound
                // by the first loop.
                if (prefiksy != null && prefiksy.Count > 0)
                {
                    int nrPrefiksu = 0;
                    foreach (var prefiks in prefiksy)
                    {
                        var nazwaParametru = "pref" + nrPrefiksu++;

                        if (todejPasuje.Length == 0)
                            todejPasuje = todejPasuje + ":" + nazwaParametru;
                        else
                            todejPasuje = todejPasuje + ",:" + nazwaParametru;
                    }

                    todejPasuje = " and art.prefiks in (" + todejPasuje + ") ";
                    query += todejPasuje;
                }

                cmd.CommandText = query;
                // The adapter fills the union result into the first table of the data set, and
                // that table is returned.
                new PgSqlDataAdapter(cmd).Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Passing -1 for uzytkownik_id or filia_id turns that filter off. The dates are compared
        /// with their time of day, unlike most methods here, which use .Date.
        /// </summary>
        public DataTable RaportWydanieTowaru(DateTime dataOd, DateTime dataDo, int uzytkownik_id, int filia_id)
        {
            // The inner joins keep only positions that have a scan record in
            // wydanie_wz_poz_term_skan together with their user, article and contractor. Location
            // and block data are left-joined and may be null. The quoted aliases become the column
            // headers of the returned table.
            string query = @"SELECT 
                   a.prefiks as ""Prefiks"", a.indeks as ""Indeks"", wyd.ilosc as ""Ilość"", dok_mag.numer as ""Numer Wz"", 
                   k.skrot as ""Skrót Kontr"", dok_mag.data_wprowadzenia as ""Data utworzenia Wz"", wz_blok.obsluzono as ""Status skanowania"", 
                   wyd.data_skanu as ""Data i godzina skanowania Wz"", dok_mag.data_wprowadzenia ""Data i godzina skanowania pozycji"", 
                   u.nazwisko_imie as ""Użytkownik"", lok.nazwa as ""Lokalizacja"", lok.komis as ""Komis""   

                   FROM dokument_mag dok_mag 

                   JOIN kontrahent k 
                   ON dok_mag.kontr_id = k.kontr_id 

                   JOIN pozycja p 
                   ON dok_mag.dokmag_id = p.dokmag_id 

                   JOIN wydanie_wz_poz_term_skan wyd 
                   ON p.poz_id = wyd.poz_id 

                   LEFT JOIN s_lokalizacja lok 
                   ON wyd.lokalizacja_id = lok.lokalizacja_id 

                   JOIN uzytkownik u 
                   ON wyd.uzyt_id = u.uzyt_id 

                   JOIN artykul a 
                   ON p.art_id = a.art_id 

                   LEFT JOIN wydanie_wz_blokada wz_blok 
                   ON dok_mag.dokmag_id = wz_blok.dokmag_id 

                   WHERE dok_mag.data_wystawienia >= :data_od 
                   AND dok_mag.data_wystawienia <= :data_do";

            // The user and branch clauses are appended under the same -1 tests that later decide
            // whether their parameters are bound.
            if (uzytkownik_id != -1)
            {
                query += " AND wyd.uzyt_id = :uzytkownik_id";
            }

            if (filia_id != -1)
            {
                query += " AND dok_mag.filia_id = :filia_id";
            }

            // The table is created with a name and filled directly, without an intermediate
            // DataSet.
            DataTable dataTable = new DataTable("RaportWydanieTowaru");

            using (Devart.Data.PostgreSql.PgSqlConnection cn = this.GetConnectionPostG())
            {
                using (Devart.Data.PostgreSql.PgSqlCommand command = new Devart.Data.PostgreSql.PgSqlCommand(query, cn))
                {
                    command.Parameters.AddWithValue("data_od", dataOd);
                    command.Parameters.AddWithValue("data_do", dataDo);

                    if (uzytkownik_id != -1)
                    {
                        command.Parameters.AddWithValue("uzytkownik_id", uzytkownik_id);
                    }

                    if (filia_id != -1)
                    {
                        command.Parameters.AddWithValue("filia_id", filia_id);
                    }

                    Devart.Data.PostgreSql.PgSqlDataAdapter adapter = new Devart.Data.PostgreSql.PgSqlDataAdapter(command);
                    adapter.Fill(dataTable);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Raport artykulow ktore nie obrocily sie w okresie
        /// </summary>
        /// <param name="dataOd"></param>
        /// <param name="dataDo"></param>
        /// <param name="prefiks"></param>
        /// <param name="tylko_niezerowe"></param>
        /// <returns></returns>
        public DataTable RaportNierotujaceArtykuly(DateTime dataOd, DateTime dataDo, string prefiks, bool tylko_niezerowe, int[] filie, int nrMag)
        {
            // The report lists active articles that had an incoming warehouse document (kinds P,
            // B, A or 4) within the period and no issued F or G sales document. The sales check
            // has only the lower bound dataOd, so sales after dataDo also exclude an article.
            using (var cn = this.GetConnectionPostG())
            {
                var dataSet = new DataSet();
                var cmd = new PgSqlCommand();

                cmd.Connection = cn;

                // s_magazyn is added to FROM only when branches are given, because only the @filia
                // replacement refers to the alias sm.
                string zmiennaSzablon1 = "";

                if (filie != null)
                {
                    zmiennaSzablon1 = ",s_magazyn sm ";
                }

                // The tokens @nrMagazynuD, @filiaD, @nrMagazynu and @filia are placeholders that
                // are later replaced as plain text. The tokens ending in D sit inside both
                // subqueries and use the document alias d.
                string query = @" select
								art.prefiks,
								art.indeks,
								art.nazwa,
								mag.stan_calkowity,
								mag.cena_zakupu_srednia
							from
								artykul art
								join magazyn mag on (art.art_id = mag.art_id)				
								" + zmiennaSzablon1 + @"
							where
								art.aktywny = 'T'								
								and exists (select 1 from dokument_mag d,
													pozycja pp
										where d.rodzaj in ('P','B','A','4')
											and d.dokmag_id=pp.dokmag_id
											and d.data_wystawienia >= :dataOd
											and d.data_wystawienia <= :dataDo
											and pp.art_id = art.art_id @nrMagazynuD @filiaD )
								and not exists (select 1 from pozycja poz,
										dokument_sp ds, dokument_mag d
							where poz.doksp_id = ds.doksp_id and d.dokmag_id = poz.dokmag_id
									and ds.rodzaj in ('F','G') and ds.status = 'W'
                        				and ds.data_wystawienia >= :dataOd
											and poz.art_id = art.art_id @nrMagazynuD @filiaD ) @nrMagazynu @filia
							";

                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date);

                // These filters are appended after the closing placeholders, so they apply to the
                // outer query. prefiks must not be null, because its Length is read.
                if (tylko_niezerowe)
                    query += " and stan_calkowity > 0 ";

                if (prefiks.Length != 0)
                {
                    query = query + " and art.prefiks = :pref";
                    cmd.Parameters.AddWithValue("pref", prefiks);
                }

                // The longer tokens ending in D are replaced first. Replacing @nrMagazynu first
                // would also match inside @nrMagazynuD and leave a stray "D" in the SQL. The same
                // order is needed for @filiaD and @filia.
                if (nrMag != 0)
                {
                    // The warehouse number is written into the text as an integer literal, for
                    // example 3 becomes " and d.nr_magazynu = 3". Two replacements are needed
                    // because the token appears in both subqueries.
                    query = query.Replace("@nrMagazynuD", string.Format(" and d.nr_magazynu = {0}", nrMag));
                    query = query.Replace("@nrMagazynu", string.Format(" and mag.nr_magazynu = {0}", nrMag));
                }
                else
                {
                    query = query.Replace("@nrMagazynuD", "");
                    query = query.Replace("@nrMagazynu", "");
                }

                if (filie != null)
                {
                    // The result of ConcatBranchesIdsFor is placed inside the in (...) lists of
                    // both the subquery filter and the outer filter.
                    string oddzielniki = ConcatBranchesIdsFor(filie);

                    query = query.Replace("@filiaD", " and (d.filia_id in (" + oddzielniki + "))");
                    // The outer filter also ties the extra s_magazyn row to the stock row's
                    // warehouse number.
                    query = query.Replace("@filia", " and (sm.filia_id in (" + oddzielniki + ") and sm.nr_magazynu = mag.nr_magazynu)");
                }
                else
                {
                    query = query.Replace("@filiaD", "");
                    query = query.Replace("@filia", "");
                }

                // The ordering is appended last, after every filter.
                query += " order by prefiks_indeks";

                cmd.CommandText = query;
                new PgSqlDataAdapter(cmd).Fill(dataSet);

                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Raport Towarów na Lokalizacji
        /// </summary>
        /// <param name="nr_mag"></param>
        /// <returns></returns>
        public DataTable RaportTowarNaLokalizacje(int nr_mag, int idLokalizacja, bool pokazujTylkoNiezerowe, bool pokazujTylkoTowaryWydaneBezLokalizacji)
        {
            // The report lists stock per location. Location names come from mag.lokalizacja in
            // this overload and from s_lok.nazwa in the name-based overload.
            string query = @"select a.prefiks Prefiks, a.indeks Indeks, mag_lok.stan_calkowity Ilość, mag.lokalizacja Lokalizacja, s_lok.komis Komis, mag_lok.domyslna Domyślna  
                        FROM mag_lokalizacja mag_lok 
                        JOIN artykul a 
                        ON a.art_id = mag_lok.art_id 

                        JOIN magazyn mag 
                        ON mag.mag_id = mag_lok.mag_id 

                        JOIN s_lokalizacja s_lok 
                        ON s_lok.lokalizacja_id = mag_lok.lokalizacja_id ";

            // -1 means all warehouses. A location id is applied only when a warehouse is given, so
            // a location id passed with -1 is ignored.
            if (nr_mag != -1)
            {

                query += " WHERE s_lok.nr_magazynu = :nr_mag";

                if (idLokalizacja != -1)
                {
                    query += " AND mag_lok.lokalizacja_id = :id_lok";
                }
              
            }

            // Whether to start a WHERE or add an AND is decided by searching the text for "WHERE".
            // This works only as long as the base query contains no uppercase WHERE of its own.
            if (pokazujTylkoNiezerowe)
            {
                if(!query.Contains("WHERE"))
                {
                    query += " WHERE mag_lok.stan_calkowity > 0";
                }
                else
                {
                    query += " AND mag_lok.stan_calkowity > 0";
                }
                
            }

            if (pokazujTylkoTowaryWydaneBezLokalizacji)
            {
                if (!query.Contains("WHERE"))
                {
                    // Only stock without a location on the warehouse row, and with more stock than
                    // WZ quantity, is kept. For example, stan_calkowity 10 and stan_wz 4 give 6,
                    // which is above zero.
                    query += " WHERE (mag.lokalizacja IS NULL OR mag.lokalizacja = '') AND mag.stan_calkowity - mag.stan_wz > 0";
                }
                else
                {
                    query += " AND (mag.lokalizacja IS NULL OR mag.lokalizacja = '') AND mag.stan_calkowity - mag.stan_wz > 0";
                }
            }

            var dataTable = new DataTable("RaportTowaruNaLokalizacje");

            using (var cn = this.GetConnectionPostG())
            {
                using (var command = new PgSqlCommand(query, cn))
                {
                    if (nr_mag != -1)
                    {
                        command.Parameters.AddWithValue("nr_mag", nr_mag);

                        if (idLokalizacja != -1)
                        {
                            command.Parameters.AddWithValue("id_lok", idLokalizacja);
                        }
                           
                    }


                    var adapter = new PgSqlDataAdapter(command);
                    adapter.Fill(dataTable);
                }
            }

            return dataTable;
        }

        public DataTable RaportTowarNaLokalizacje(int nr_mag, string lokalizacja_nazwa, bool pokazujTylkoNiezerowe, bool pokazujTylkoTowaryWydaneBezLokalizacji)
        {
            // Joins are left joins here. The base query always keeps only locations in active
            // warehouses, so every later filter is joined with AND.
            string query = @"select a.prefiks Prefiks, a.indeks Indeks, mag_lok.stan_calkowity Ilość, s_lok.nazwa Lokalizacja, s_lok.komis Komis, mag_lok.domyslna Domyślna  
                        FROM mag_lokalizacja mag_lok 
                        LEFT JOIN artykul a 
                        ON a.art_id = mag_lok.art_id 

                        LEFT JOIN s_lokalizacja s_lok 
                        ON s_lok.lokalizacja_id = mag_lok.lokalizacja_id 

                        LEFT JOIN magazyn mag 
                        ON mag.mag_id = mag_lok.mag_id 

                        WHERE s_lok.nr_magazynu IN 
                            (SELECT nr_magazynu 
                             FROM s_magazyn s_mag2
                             WHERE aktywny ='T')";

            // The location name filter, like the id in the other overload, takes effect only when
            // nr_mag is not -1, and an empty or null name skips it.
            if (nr_mag != -1)
            {
                query += " AND s_lok.nr_magazynu = :nr_mag";

                if (!string.IsNullOrEmpty(lokalizacja_nazwa))
                {
                    query += " AND s_lok.nazwa = :lokalizacja_nazwa";
                }
              
            }

            if (pokazujTylkoNiezerowe)
            {
                query += " AND mag_lok.stan_calkowity > 0";
            }

            // This applies the same no-location test as the other overload, for example
            // stan_calkowity 10 and stan_wz 4 give 6, so the row is kept.
            if (pokazujTylkoTowaryWydaneBezLokalizacji)
            {
                query += " AND (mag.lokalizacja IS NULL OR mag.lokalizacja = '') AND mag.stan_calkowity - mag.stan_wz > 0";
            }

            var dataTable = new DataTable("RaportTowaruNaLokalizacje");

            using (var cn = this.GetConnectionPostG())
            {
                using (var command = new PgSqlCommand(query, cn))
                {
                    if (nr_mag != -1)
                    {
                        command.Parameters.AddWithValue("nr_mag", nr_mag);

                        if (!string.IsNullOrEmpty(lokalizacja_nazwa))
                        {
                            command.Parameters.AddWithValue("lokalizacja_nazwa", lokalizacja_nazwa);
                        }
                    }

                    var adapter = new PgSqlDataAdapter(command);
                    adapter.Fill(dataTable);
                }
            }

            return dataTable;
        }



        /// <summary>
        /// Raport towarów utraconych na sprzedaży
        /// </summary>
        /// <param name="dataOd"></param>
        /// <param name="dataDo"></param>
        /// <param name="prefiks"></param>
        /// <param name="kontr_id"></param>
        /// <returns></returns>
        public DataTable RaportUtraconaSprzedaz(DateTime dataOd, DateTime dataDo, string prefiks, int kontr_id)
        {
            // Lost sales in the window are listed with article, contractor and user data.
            // Contractor and user are left-joined, so rows without them still appear.
            using (var cn = this.GetConnectionPostG())
            {
                var dataSet = new DataSet();
                var cmd = new PgSqlCommand();

                cmd.Connection = cn;


                // su.data_utraty is compared inclusively at the lower end and strictly at the upper end.
                string query = @"select art.prefiks,indeks,art.nazwa,data_utraty, ilosc, su.netto_zakup,su.netto_zbyt, kon.skrot,U.NAZWISKO_IMIE 
				 from sprzedaz_utracona su left outer join kontrahent kon on su.kontr_id = kon.kontr_id
													left outer join uzytkownik u on SU.UZYT_ID = U.UZYT_ID,
						artykul art
				 where su.art_id = art.art_id 
				 and su.data_utraty >= :dataOd and su.data_utraty < :dataDo";

                // The upper parameter is the day after dataDo. Combined with the strict upper
                // comparison, this includes every time of day on the dataDo date.
                cmd.Parameters.AddWithValue("dataOd", dataOd.Date);
                cmd.Parameters.AddWithValue("dataDo", dataDo.Date.AddDays(1));

                // prefiks must not be null. An empty prefix means all prefixes.
                if (prefiks.Length != 0)
                {
                    query += " and art.prefiks = :pref ";
                    cmd.Parameters.AddWithValue("pref", prefiks);
                }

                // A kontr_id of 0 turns the contractor filter off.
                if (kontr_id != 0)
                {
                    query += " and su.kontr_id = :kid ";
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                }

                // Ordering is added only when no prefix filter was applied.
                if (prefiks.Length == 0)
                {
                    query += " order by prefiks_indeks";
                }

                cmd.CommandText = query;
                new PgSqlDataAdapter(cmd).Fill(dataSet);

                return dataSet.Tables[0];
            }
        }


        /// <summary>
        /// Raport pozycji magazynowych
        /// </summary>
        /// <param name="prefiks"></param>
        /// <param name="nrMag"></param>
        /// <param name="niezerowe"></param>
        /// <returns></returns>
        public DataTable RaportMagazynPodsumowanie(string prefiks, int nrMag, bool niezerowe)
        {
            // The result is one summary row for one warehouse: the stock value and the total
            // quantity.
            var result = new DataSet();

            using (var cn = this.GetConnectionPostG())
            {
                var cmd = new PgSqlCommand();
                cmd.Connection = cn;

                // Each stock row's value is rounded to two places before summing. For example,
                // price 1.333 times quantity 3 gives 3.999, which is rounded to 4.00 and then
                // added.
                var q = @"select sum(ROUND(m.cena_zakupu_srednia * m.stan_calkowity ,2)) srednia_cena, sum(m.stan_calkowity) stancalkowity
								   from magazyn m, artykul a 
								  where m.art_id = a.art_id and m.nr_magazynu = :nrMag ";

                // nrMag is always bound and filtered on. Unlike other methods here, 0 does not
                // mean all warehouses.
                cmd.Parameters.AddWithValue("nrMag", nrMag);

                if (prefiks.Length != 0)
                {
                    var nazwyParametrow = new List<string>();
                    int nrPrefiksu = 0;
                    // Each value from the comma list becomes pref0, pref1 and so on. For example,
                    // "'AB', CD" binds AB and CD and appends " and a.prefiks in (:pref0,:pref1) ".
                    foreach (var wartosc in RozdzielListePrefiksow(prefiks))
                    {
                        var nazwaParametru = "pref" + nrPrefiksu++;
                        cmd.Parameters.AddWithValue(nazwaParametru, wartosc);
                        nazwyParametrow.Add(":" + nazwaParametru);
                    }

                    q = q + string.Format(" and a.prefiks in ({0}) ", string.Join(",", nazwyParametrow));
                }

                // The non-zero filter is appended after the prefix clause, so it is still inside
                // the same WHERE.
                if (niezerowe)
                    q = q + " and stan_calkowity > 0";

                cmd.CommandText = q;
                new PgSqlDataAdapter(cmd).Fill(result);

                return result.Tables[0];
            }
        }

        /// <summary>
        /// The helper is a lazy iterator: splitting happens only while the caller enumerates it,
        /// which happens once in the loop above.
        /// </summary>
        private static IEnumerable<string> RozdzielListePrefiksow(string lista)
        {
            // Every comma splits, including commas inside quotes. Empty entries are kept, so
            // "AB,," yields "AB", "" and "".
            foreach (var element in lista.Split(','))
            {
                var wartosc = element.Trim();
                // One pair of surrounding single quotes is stripped, and doubled quotes become
                // single quotes. For example, 'O''B' becomes O'B. A lone "'" is shorter than two
                // characters and is returned unchanged.
                if (wartosc.Length >= 2 && wartosc[0] == '\'' && wartosc[wartosc.Length - 1] == '\'')
                    wartosc = wartosc.Substring(1, wartosc.Length - 2).Replace("''", "'");
                yield return wartosc;
            }
        }
    }
}
