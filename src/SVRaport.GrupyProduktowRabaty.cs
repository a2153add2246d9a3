/*
 * Builds the SVRaport report queries and the price arithmetic that sales documents and corrections
 * rely on. Most report methods open their own PostgreSQL connection, build SQL text with optional
 * filters added only for non-zero or non-null arguments, fill a DataSet and return its first
 * table. The product-group sales report instead passes one connection through a repository, a
 * turnover generator and a summary generator, in that order. The static Wylicz_* helpers round
 * every intermediate step to two decimals, away from zero, and the correction method combines them
 * to compare a before state with an after state.
 */
namespace SelroTro.MotoDB
{
    using Devart.Data.PostgreSql;
    using SelroTro.MotoDB.Extensions;
    using SelroTro.MotoDB.Reports;
    using SelroTro.MotoDB.Reports.ProductGroupSales;
    using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Params;
    using SelroTro.MotoDB.GeneratorObrotow;
    using SelroTro.MotoDB.GeneratorObrotow.Calculators;
    using SelroTro.MotoDB.GeneratorObrotow.Services;
    using SelroTro.MotoDB.Sprzedaz;
    using SelroTro.Ogolne;
    using SelroTro.Ogolne.Consts;
    using SelroTro.Ogolne.DataTypes;
    using System;
    using System.Data;
    using SelroTro.MotoDB.Reports.ProductGroupSales.Models.Enums;
    using SelroTro.MotoDB.RODO;

    public partial class SVRaport : SVDBManager
    {
        /// <summary>
        /// Zwraca dokumenty płatności wraz z informacją o sposobie płatnoś dla podanych kryteriów w zakresie dataOd - dataDo
        /// dla podanego kontrahenta, filii oraz dzielone wg sposobu płatności 
        /// </summary>
        /// <param name="dataOd">Zakres daty od dataOd - dataDo</param>
        /// <param name="dataDo">Zakres daty od dataOd - dataDo</param>
        /// <param name="kontr_id">Kontrahent pobrany z alia</param>
        /// <param name="filia">Numer filii pobrany z alfa</param>
        /// <param name="sposobPlatnosci">Numer sposobu płatności z Alfa</param>
        /// <returns>Tablea z wynikami</returns>
        public DataTable ZwrocDokumentyPlatnosci(DateTime dataOd, DateTime dataDo, int kontr_id, int[] filia, int sposobPlatnosci)
        {
            // The adapter fills this set, and only its first table is returned; the connection is
            // disposed on return, but the filled table stays usable.
            var dataset = new DataSet();
            using (var conn = this.GetConnectionPostG())
            {
                var cmd = new PgSqlCommand();
                cmd.Connection = conn;
                //Zapytanie agregacji danych do raportu platnoci
                string query = @"select ds.numer,ds.data_wystawienia,ds.netto * ds.kurs ,(ds.netto + ds.vat)* ds.kurs as brutto,sp.nazwa,kon.skrot,ds.uwagi 
									from dokument_sp ds left outer join kontrahent kon on ds.kontr_id = kon.kontr_id, s_sposob_platnosci sp
									where 
									ds.nr_sposobu_platnosci = sp.nr_sposobu_platnosci
									and date(ds.data_wystawienia) >= :dataOd 
									and date(ds.data_wystawienia) <= :dataDo
									and ds.rodzaj in ('F','K','G','T')
									and ds.status = 'W'
                                    AND " + SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("ds.znacznik");
                cmd.Parameters.AddWithValue("dataOd", dataOd);
                cmd.Parameters.AddWithValue("dataDo", dataDo);
                // Zero means no contractor filter, so every contractor's documents are returned.
                if (kontr_id != 0)
                {
                    query += " and ds.kontr_id = :kid ";
                    cmd.Parameters.AddWithValue("kid", kontr_id);
                }
                // Branch ids are written into the SQL text as a list instead of being bound as
                // parameters; null means all branches.
                if (filia != null)
                {
                    string inList = this.ConcatBranchesIdsFor(filia);
                    query += string.Format(" and DS.FILIA_ID in ({0}) ", inList);
                }
                // Zero means any payment method.
                if (sposobPlatnosci != 0)
                {
                    query += " and DS.nr_sposobu_platnosci = :spl ";
                    cmd.Parameters.AddWithValue("spl", sposobPlatnosci);
                }
                // The ORDER BY must be appended after every optional filter, because SQL does not
                // accept a condition after it.
                query += " order by sp.nr_sposobu_platnosci,ds.doksp_id ";
                cmd.CommandText = query;
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dataset);
                return dataset.Tables[0];
            }
        }

        /// <summary>
        /// isSummaryByFiksNumber and filterByStaff do not go into the repository constraints; only
        /// the summary generator receives them.
        /// </summary>
        public string[] ProductGroupsSalesReport(DateTime fromDate, DateTime toDate, string prefixes, int[] branchesIds, ProductGroupsSalesReportDocumentsTypeConstraint documentsTypeConstraint,
                                                 bool includeServices, bool includeDiscounts, bool includeRegenerationArticles, int serviceAgentId, bool isSummaryByFiksNumber,
                                                 ProductGroupsSalesReportGrouping groupingType, ContractorType[] contractorTypes, ContractorKind contractorKind, bool filterByStaff)
        {
            using (var conn = this.GetConnectionPostG())
            {             
                var queryParams = new ProductGroupsSalesReportRepositoryQueryConstraints
                {
                    FromDate = fromDate,
                    ToDate = toDate,
                    BranchesIds = branchesIds,
                    Prefixes = prefixes,
                    IncludeDiscounts = includeDiscounts,
                    IncludeRegenerationArticles = includeRegenerationArticles,
                    IncludeServices = includeServices,
                    GroupingType = groupingType,
                    ContractorKind = contractorKind,
                    ContractorTypes = contractorTypes,
                    ServiceAgentId = serviceAgentId,
                    DocumentsTypeConstraint = documentsTypeConstraint
                };
                // All three collaborators share this one connection, so the summary is formatted
                // inside the using block, before the connection is disposed.
                var reportRepository = new ProductGroupsSalesReportRepository(new ProductGroupsSalesReportRepositoryQueryPartsFormatter(), conn);
                // The repository turns the constraints into one parameter object, which is handed
                // first to the turnover generator and then to the summary generator.
                var turnoverGeneratorParams = reportRepository.GetTurnoverGeneratorParams(queryParams);
                var turnoverGenerator = new TurnoverGenerator(new TurnoverCalculatorFactory(new MarginCalculator(), new PurchaseWorthCalculator(new PurchasePriceRepository(conn))));
                // Generation runs over the same date range used for the query, before the summary
                // is built from the same parameter object.
                turnoverGenerator.Generate(new DatePeriod(fromDate, toDate), turnoverGeneratorParams);
                var summaryGenerator = new ProductGroupsSalesReportSummaryGenerator(new ProductGroupsSalesReportSummaryGeneratorParams() { IsSummaryByFiksNumber = isSummaryByFiksNumber, GroupingType = groupingType }, new ContractorRepository(conn));

                return summaryGenerator.FormatSummary(summaryGenerator.Generate(turnoverGeneratorParams, filterByStaff));
            }            
        }

        /// <summary>
        /// Computes net, gross, margin and quantity for a corrected line as differences between the
        /// after (po) and before (przed) states. Both states use the after discount, rate and VAT,
        /// and the same purchase price. Example, with the invoice branch, price 10, discount 0,
        /// rate 1, VAT 23, purchase price 6, before quantity 5 and after quantity 3: net after 30
        /// minus before 50 gives -20, margin 12 minus 20 gives -8, gross 36.90 minus 61.50 gives
        /// -24.60, and ilosc_korekta is 5 - 3 = 2.
        /// </summary>
        public static void Wylicz_Netto_Brutto_Marza_Ilosc_Korekta(decimal ilosc_po, decimal cena_po, decimal skonto_po, decimal kurs_po, 
                                                                   decimal cena_zak_kor, decimal vat, decimal wart_brutto_po, DocumentType rodzaj,
                                                                   PricesConversionMethodForSaleDocument sposob_przelicz, decimal cena_przed, 
                                                                   decimal ilosc_przed, out decimal pozycjeNetto, out decimal pozycjeBrutto,
                                                                   out decimal marzaWartosc, out decimal ilosc_korekta)
        {

            decimal wart_zakupu_netto_po,
                         wart_netto_po = 0,
                         wart_brutto_KORPOS_po = 0,
                         wart_netto_KORPOS_po = 0,
                         wart_zakupu_netto_przed,
                         wart_netto_przed = 0;
            // Only sales invoices using NetsWithHighestRounding build net and gross from price ×
            // quantity; every other case takes the supplied after gross and works back to net.
            if (rodzaj == DocumentType.InvoiceSales && sposob_przelicz == PricesConversionMethodForSaleDocument.NetsWithHighestRounding)
            {
                wart_netto_po = Wylicz_wart_netto_FV(ilosc_po, cena_po, skonto_po, kurs_po);
                wart_brutto_KORPOS_po = Wylicz_wart_brutto_FV(vat, ilosc_po, cena_po, skonto_po, kurs_po);
            }
            else
            {
                wart_brutto_KORPOS_po = wart_brutto_po;
                wart_netto_po = Wylicz_Wartosc_Netto_PG(vat, wart_brutto_KORPOS_po);
            }

            wart_zakupu_netto_po = Wylicz_wart_zakupu_netto(ilosc_po, cena_zak_kor);
            decimal marza_po = wart_netto_po - wart_zakupu_netto_po;

            // This gross before value is what the non-invoice branch uses, for both the before net
            // and the gross difference.
            decimal wart_brutto_przed = Wylicz_WartoscBrutto_PG(ilosc_przed, cena_przed, skonto_po, kurs_po, vat);
            if (rodzaj == DocumentType.InvoiceSales && sposob_przelicz == PricesConversionMethodForSaleDocument.NetsWithHighestRounding)
            {
                wart_netto_przed = Wylicz_wart_netto_FV(ilosc_przed, cena_przed, skonto_po, kurs_po);
                // Despite the name, this variable holds the before gross value, which is
                // subtracted from the after gross at the end.
                wart_netto_KORPOS_po = Wylicz_wart_brutto_FV(vat, ilosc_przed, cena_przed, skonto_po, kurs_po);
            }
            else
            {
                wart_netto_przed = Wylicz_Wartosc_Netto_PG(vat, wart_brutto_przed);
                wart_netto_KORPOS_po = wart_brutto_przed;
            }
            
            wart_zakupu_netto_przed = Wylicz_wart_zakupu_netto(ilosc_przed, cena_zak_kor);
            decimal marza_przed = wart_netto_przed - wart_zakupu_netto_przed;
           
            // The value differences are after minus before, so a reduced quantity gives negative
            // amounts.
            pozycjeNetto = wart_netto_po - wart_netto_przed;
            
            marzaWartosc = marza_po - marza_przed;
            pozycjeBrutto = wart_brutto_KORPOS_po - wart_netto_KORPOS_po;
            
            // The quantity is the other way round, before minus after, so a reduced quantity gives
            // a positive ilosc_korekta.
            ilosc_korekta = ilosc_przed - ilosc_po;
            
        }

        /// <summary>
        /// Wylicz wartość netto pozycji w walucie
        /// </summary>
        /// <param name="ilosc">Ilość z pozycji wyrażona w jednostce</param>
        /// <param name="cena">Cena netto wyrażona w walucie</param>
        /// <param name="skonto">Skonto z pozycji w jednostce %</param>
        /// <param name="kurs">Kurs waluty dodatnia wartość - mnożnik np. 4.1517 / zwykły kurs waluty powyżej 1 lub ujemna mnożnik np. -0.2410 -  0,2410 EUR = 1 PLN</param>
        /// <returns></returns>
        public static decimal Wylicz_wart_netto_FV_Do_Waluty(decimal ilosc, decimal cena, decimal skonto, decimal kurs)
        {
            // Discounted unit price first, then line value, then division by the rate, each
            // rounded. Example: price 10.005, discount 0 gives 10.01; quantity 3 gives 30.03; rate
            // 4 gives 7.5075, which rounds to 7.51. A rate of 0 throws DivideByZeroException.
            decimal cena_do_waluty = Math.Round(cena * ((decimal.One) - (skonto / 100)), 2, MidpointRounding.AwayFromZero);
            return Math.Round(((Math.Round(cena_do_waluty * ilosc, 2, MidpointRounding.AwayFromZero)) / kurs), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Wylicz cene netto w pln pozycji
        /// </summary>
        /// <param name="kurs">Kurs waluty dodatnia wartość - mnożnik np. 4.1517 / zwykły kurs waluty powyżej 1 lub ujemna mnożnik np. -0.2410 -  0,2410 EUR = 1 PLN</param>
        /// <param name="cena">Cena netto wyrażona w walucie</param>
        /// <param name="skonto">Skonto z pozycji w jednostce %</param>
        /// <returns>Cena netto w PLN</returns>
        public static decimal Wylicz_Cene_Netto_PLN(decimal cena, decimal kurs, decimal skonto)
        {
            // Rounds the discounted unit price before converting it. Example: price 10, discount
            // 5% gives 9.50, and rate 4.1517 gives 39.44115, which rounds to 39.44.
            decimal cena_do_waluty = Math.Round(cena * ((decimal.One) - (skonto / 100)), 2, MidpointRounding.AwayFromZero);
            return Math.Round(cena_do_waluty * kurs, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Wylicz wartość netto 
        /// </summary>
        /// <param name="vat">Vat z pozycji w jednostce np. 23%</param>
        /// <param name="wart_brutto_po">Wart brutto po korekcie w walucie</param>
        /// <returns>Wartosc netto w PLN</returns>
        public static decimal Wylicz_Wartosc_Netto_PG(decimal vat, decimal wart_brutto_po)
        {          
            // Backs net out of gross. Example: gross 10 at VAT 23 gives 10 / 1.23 = 8.1300…, which
            // rounds to 8.13.
            return Math.Round(wart_brutto_po / (decimal.One + (vat / 100)), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds the discounted price, then the unit gross, then the line, then the converted
        /// value. Example: price 10, discount 5% gives 9.50; VAT 23 gives 11.685, rounded to 11.69;
        /// quantity 3 gives 35.07; rate 1 keeps 35.07. Applying VAT to the 28.50 line net instead
        /// would give 35.06.
        /// </summary>
        public static decimal Wylicz_WartoscBrutto_PG(decimal ilosc_po, decimal cena_po, decimal skonto_po, decimal kurs_po, decimal vat)
        {
            decimal wartosc_brutto_po = Math.Round(
                Math.Round(
                    Math.Round(
                        Math.Round(
                            cena_po * ((decimal.One) - (skonto_po / 100)), 2, MidpointRounding.AwayFromZero) * ((decimal.One) + (vat / 100)), 2, MidpointRounding.AwayFromZero) * ilosc_po, 2, MidpointRounding.AwayFromZero) * kurs_po, 2, MidpointRounding.AwayFromZero);
            return wartosc_brutto_po;
        }

        /// <summary>
        /// Uses the same arithmetic and rounding order as Wylicz_WartoscBrutto_PG, but takes VAT as
        /// the first argument.
        /// </summary>
        public static decimal Wylicz_wart_brutto_FV(decimal vat, decimal ilosc, decimal cena, decimal skonto, decimal kurs)
        {
            decimal wartosc_brutto = Math.Round(
                Math.Round(
                    Math.Round(
                        Math.Round(
                            cena * ((decimal.One) - (skonto / 100)), 2, MidpointRounding.AwayFromZero) * ((decimal.One) + (vat / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
            return wartosc_brutto;
        }

        /// <summary>
        /// Example: price 10, discount 5% gives 9.50; quantity 3 gives 28.50; rate 4.1517 gives
        /// 118.32345, rounded to 118.32.
        /// </summary>
        public static decimal Wylicz_wart_netto_FV(decimal ilosc, decimal cena, decimal skonto, decimal kurs)
        {
            decimal wartosc_netto = Math.Round(
                Math.Round(
                    Math.Round(
                        cena * ((decimal.One) - (skonto / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero) * kurs, 2, MidpointRounding.AwayFromZero);
            return wartosc_netto;
        }

        /// <summary>
        /// Same as Wylicz_wart_netto_FV, but without rate conversion, so the result stays in the
        /// document currency.
        /// </summary>
        public static decimal Wylicz_wart_netto_FV_Waluta(decimal ilosc, decimal cena, decimal skonto)
        {
            return Math.Round(
                Math.Round(
                    cena * ((decimal.One) - (skonto / 100)), 2, MidpointRounding.AwayFromZero) * ilosc, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Example: 3 × 2.345 = 7.035, which rounds to 7.04.
        /// </summary>
        public static decimal Wylicz_wart_zakupu_netto(decimal ilosc, decimal cena_zak)
        {
            return Math.Round(ilosc * cena_zak, 2, MidpointRounding.AwayFromZero);
        }

        public DataTable RaportRabaty()
        {
            using (var conn = this.GetConnectionPostG())
            {
                var dataset = new DataSet();
                PgSqlCommand cmd = new PgSqlCommand()
                {
                    Connection = conn
                };

                // Rows marked 'P' come from the contractor's discount profile, and rows marked 'R'
                // from discounts assigned directly to the contractor. UNION removes rows that are
                // identical in all four columns.
                string query = @"select k.skrot, gr.nazwa, rp.wartosc, 'P' as tryb
                                   from s_grupa_rabatowa gr, kontrahent k, rabat_profil rp 
                                  where k.nr_profilu_rabat = rp.nr_profilu
                                        and rp.nr_grupy_rabatowej = gr.nr_grupy_rabatowej
								union
								select k.skrot, gr.nazwa, r.rabat_procentowy as wartosc, 'R' as tryb
									from s_grupa_rabatowa gr, rabat r, kontrahent k
								where r.nr_grupy_rabatowej = gr.nr_grupy_rabatowej
									and k.kontr_id = r.kontr_id";
                cmd.CommandText = query;
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dataset);
                return dataset.Tables[0];
            }
        }

        public DataTable RaportRabatyKsztaltowanie()
        {
            using (var conn = this.GetConnectionPostG())
            {
                var dataset = new DataSet();
                var cmd = new PgSqlCommand()
                {
                    Connection = conn
                };

                // nr_grupy_rabatowej holds JSON; ->> reads a key as text, which is cast to int.
                // The first half matches the group by the DiscoutGroupId key and the second by the
                // SubGroupId key; UNION ALL keeps both, so one entry can produce two rows. The IS
                // NOT NULL condition drops rows whose id matches no group, even though the join is
                // a left join.
                var query = @"SELECT
									rk.kontr_id,
									gr.gr_id,
									pc.przedzial_cenowy_id,
									r.rot_id,
									rk.rabat_procentowy
								FROM
									rabat_ksztaltowanieceny rk
								LEFT JOIN grupa_rabatowa gr 
									ON gr.gr_id = CAST(rk.nr_grupy_rabatowej ->>'DiscoutGroupId' AS int)
								LEFT JOIN przedzial_cenowy pc 
									ON pc.przedzial_cenowy_id = CAST(rk.nr_grupy_rabatowej ->>'PriceIntervalId' AS int)
								LEFT JOIN rotacja r 
									ON r.rot_id = CAST(rk.nr_grupy_rabatowej ->>'RotationId' AS int)
								WHERE gr.nazwa_grupy IS NOT NULL
								UNION ALL
								SELECT
									rk.kontr_id,
									gr.gr_id,
									pc.przedzial_cenowy_id,
									r.rot_id,
									rk.rabat_procentowy
								FROM
									rabat_ksztaltowanieceny rk
								LEFT JOIN grupa_rabatowa gr 
									ON gr.gr_id = CAST(rk.nr_grupy_rabatowej ->>'SubGroupId' AS int)
								LEFT JOIN przedzial_cenowy pc 
									ON pc.przedzial_cenowy_id = CAST(rk.nr_grupy_rabatowej ->>'PriceIntervalId' AS int)
								LEFT JOIN rotacja r 
									ON r.rot_id = CAST(rk.nr_grupy_rabatowej ->>'RotationId' AS int)
								WHERE gr.nazwa_grupy IS NOT NULL";

                cmd.CommandText = query;
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dataset);
                return dataset.Tables[0];
            }
        }

        public DataTable RaportRabatyKsztaltowanieSlowniki()
        {
            using (var conn = this.GetConnectionPostG())
            {
                var dataset = new DataSet();
                var cmd = new PgSqlCommand()
                {
                    Connection = conn
                };

                // The first half keeps only entries whose SubGroupId is 0, matched by main group.
                // An entry without a SubGroupId key casts to null and fails that comparison, so it
                // can appear only through the second, subgroup-matched half.
                var query = @"SELECT
									gr.gr_id,
									pc.przedzial_cenowy_id,
									r.rot_id,
									sgr.stored
								FROM
									slowniki_grupy_rabatowe sgr
								LEFT JOIN grupa_rabatowa gr 
									ON gr.gr_id = CAST(sgr.slgr_id ->>'DiscoutGroupId' AS int)
								LEFT JOIN przedzial_cenowy pc 
									ON pc.przedzial_cenowy_id = CAST(sgr.slgr_id ->>'PriceIntervalId' AS int)
								LEFT JOIN rotacja r 
									ON r.rot_id = CAST(sgr.slgr_id ->>'RotationId' AS int)
								WHERE gr.nazwa_grupy IS NOT NULL
								AND CAST(sgr.slgr_id ->>'SubGroupId' AS int) = 0
								UNION ALL
								SELECT
									gr.gr_id,
									pc.przedzial_cenowy_id,
									r.rot_id,
									sgr.stored 
								FROM
									slowniki_grupy_rabatowe sgr
								LEFT JOIN grupa_rabatowa gr 
									ON gr.gr_id = CAST(sgr.slgr_id ->>'SubGroupId' AS int)
								LEFT JOIN przedzial_cenowy pc 
								ON pc.przedzial_cenowy_id = CAST(sgr.slgr_id ->>'PriceIntervalId' AS int)
								LEFT JOIN rotacja r 
									ON r.rot_id = CAST(sgr.slgr_id ->>'RotationId' AS int)
								WHERE gr.nazwa_grupy IS NOT NULL";

                cmd.CommandText = query;
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dataset);
                return dataset.Tables[0];
            }
        }

        public DataTable RaportDokumentyWgTras(DateTime data_od, DateTime data_do, int[] nr_filii,
                                                int nr_trasy, int nr_sposob_platnosci, bool czy_dokumenty_kasowe, bool czy_podzial_na_uzyt)
        {
            using (var conn = this.GetConnectionPostG())
            {
                var dataset = new DataSet();
                var cmd = new PgSqlCommand();
                cmd.Connection = conn;
                // The branch list is built once and reused for both the sales part and the cash
                // part of the query.
                string inBranches = nr_filii == null ? null : this.ConcatBranchesIdsFor(nr_filii);

                // The CTE links each issued sales document to routes through its lines and the
                // warehouse delivery documents. A document joins on its own id or on
                // id_powiazanego, so it can take the route of a linked document. A document on
                // several routes yields several rows. The outer "select * from (" is left open
                // here and closed later.
                string query = @"with powiazany_dok_mag_trasa as (
	select d.doksp_id
         ,dmd.tr_id
		 ,st.SYMBOL 
	from  dokument_sp d
  INNER JOIN pozycja p on d.doksp_id = p.doksp_id
  INNER join dokument_mag_dostawy dmd ON p.dokmag_id = dmd.dokmag_id
  INNER join s_trasa st on dmd.TR_ID = ST.TR_ID
  where d.rodzaj IN ('F','G','K','T')
    and d.status = 'W'
  group by d.doksp_id, dmd.tr_id, st.SYMBOL 
) select * from (select distinct ds.doksp_id,dok_mag_tr.SYMBOL,U.NAZWISKO_IMIE,DS.NUMER,DS.netto netto, DS.NETTO+DS.VAT brutto,SP.NAZWA sposob_platnosci,KON.SKROT,DS.DATA_WYSTAWIENIA,case when ds.marza is null then 0 else ds.marza end as marza
                                from
                                dokument_sp ds
                                inner join s_sposob_platnosci sp on ds.nr_sposobu_platnosci = sp.nr_sposobu_platnosci 
                                left outer join kontrahent kon on ds.kontr_id = kon.kontr_id
                                left outer join s_filia sf on DS.FILIA_ID =SF.FILIA_ID
                                left outer join uzytkownik u on ds.uzyt_id= U.UZYT_ID                                 
                                left outer join powiazany_dok_mag_trasa dok_mag_tr on (dok_mag_tr.doksp_id =ds.id_powiazanego  or dok_mag_tr.doksp_id =ds.doksp_id)                              
                                where 
                                date(ds.data_wystawienia) >= :dataOd
                                and date(ds.data_wystawienia) <= :dataDo
                                and ds.rodzaj in ('F','G','K','T') 
                                and ds.status = 'W'
                                and " + ZnacznikDokSp.DeliveryDeclaration.IsNotSetIn("ds.znacznik") + @"
                                and DS.STAN_WYDRUKOWANIA in ('O','K') ";

                // These filters apply only to the sales-document part, because they are appended
                // before the optional UNION ALL.
                if (nr_filii != null)
                {
                    query += string.Format(" and DS.FILIA_ID in ({0})", inBranches);
                }
                if (nr_trasy != 0)
                {
                    // An equality test on the left-joined route excludes documents that have no
                    // route row.
                    query += " and dok_mag_tr.TR_ID= :nr_trasy";
                }
                if (nr_sposob_platnosci != 0)
                {
                    query += " and DS.NR_SPOSOBU_PLATNOSCI= :nr_sposob_platnosci";
                }

                // Cash documents are added with net and margin set to 0 and an empty payment
                // method. Their route comes from the contractor's delivery data, and their branch
                // is matched through the cash report's till. The payment-method filter is never
                // applied to them.
                if (czy_dokumenty_kasowe)
                {
                    var dok_kasowe = @" union all 
                                select distinct kdo.dok_id ,ST.SYMBOL,U.NAZWISKO_IMIE,KDO.NUMER,0 netto,KDO.WARTOSC brutto,'' sposob_platnosci,KON.SKROT,KDO.DATA_WYSTAWIENIA,0 marza
                                from
                                kasa_dokument kdo
                                left outer join uzytkownik u on kdo.uzyt_id= U.UZYT_ID
                                left outer join kontrahent kon on kdo.kontr_id = kon.kontr_id
                                left outer join kontr_dostawy kd on kdo.KONTR_ID=KD.KONTR_ID
                                left outer join s_trasa st on KD.TR_ID=ST.TR_ID,
                                kasa_raport kr,
                                s_filia sf
                                where 
                                date(kdo.data_wystawienia) >= :dataOd
                                and date(kdo.data_wystawienia) <= :dataDo
                                and KR.RAP_ID=KDO.RAP_ID
                                and KR.KASA_ID =SF.KASA_ID
                                and KDO.STATUS_DOK='W' ";
                    query += dok_kasowe;

                    if (nr_filii != null)
                    {
                        query += string.Format(" and sf.FILIA_ID in ({0})", inBranches);
                    }
                    if (nr_trasy != 0)
                    {
                        query += " and KD.TR_ID= :nr_trasy";
                    }

                }

                // Closes the subquery opened in the main query text; without one of these branches
                // the SQL would not parse.
                if (czy_podzial_na_uzyt)
                {
                    query += ") aaa order by NAZWISKO_IMIE";
                }

                else
                {
                    query += ") bbb order by symbol";
                }

                // Dates are passed without time, which matches the date() comparisons in both
                // parts.
                cmd.Parameters.AddWithValue("dataOd", data_od.Date);
                cmd.Parameters.AddWithValue("dataDo", data_do.Date);
                // Parameters are added only when the query text refers to them, that is, under the
                // same non-zero conditions as above.
                if (nr_trasy != 0)
                {
                    cmd.Parameters.AddWithValue("nr_trasy", nr_trasy);
                }
                if (nr_sposob_platnosci != 0)
                {
                    cmd.Parameters.AddWithValue("nr_sposob_platnosci", nr_sposob_platnosci);
                }

                cmd.CommandText = query;
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(dataset);
                return dataset.Tables[0];
            }
        }

        public DataTable KontrDoRapZablokKontr()
        {
            using (var conn = this.GetConnectionPostG())
            {
                // Lists active contractors that have a debt limit or an overdue limit above zero,
                // or a blockade kind of 'Z'.
                string query = @"select skrot, kontr_id
											from kontrahent k where aktywny='T' and  (k.max_kwota_niesplacona>0 or k.max_przeterminowanie_faktury>0 or k.rodzaj_blokady='Z')";
                var ds = new DataSet();
                var adapter = new PgSqlDataAdapter(query, conn);
                adapter.Fill(ds);
                return ds.Tables[0];
            }
        }

        public DataTable RaportZablokowaniKontrahenci(int kontr_id, int filia_id)
        {
            using (var conn = this.GetConnectionPostG())
            {
                // The two extra columns are placeholders of 0, filled in below only when the
                // contractor is reported.
                string query = @"select k.*, cast(0 as numeric) as kwota_blokady, 0 as dni_po_terminie
											from " + RodoDataSources.Contractors + " k where k.kontr_id= :kid";
                var ds = new DataSet();
                var cmd = new PgSqlCommand(query, conn);
                cmd.Parameters.AddWithValue("kid", kontr_id);
                var adapter = new PgSqlDataAdapter(cmd);
                adapter.Fill(ds);

                // If no contractor matches kontr_id, Rows[0] throws IndexOutOfRangeException.
                var kontrahent = ds.Tables[0].Rows[0];

                var svk = new SVKontrahent();

                decimal wartosc_nieplacona;
                //Utworzenie zmiennej pomocniczej dla pobrania informacji o ewentualnej blokadzie


                string[] wartoscBlokady = svk.ZwrocAktualnePrzeterminowanie(
                    kontrahent["kontr_id"].ToInt(),
                    kontrahent,
                    kontrahent["nipx"].ToString(),
                    kontrahent["wz_do_blokady"].ToString() == "T" ? true : false, 
                    filia_id, 
                    out wartosc_nieplacona, 
                    true, 
                    conn).Split('|');

                int dniPoTerminie = wartoscBlokady[0].ToInt();
                decimal kwotaBlokady = ((object)wartoscBlokady[1]).ToDecimal();
                int terminBlokady = wartoscBlokady[2].ToInt();
                decimal maxKwotaNiesplacona = kontrahent["max_kwota_niesplacona"].ToDecimal();

                int maxPrzeterminowanieFaktury = kontrahent["max_przeterminowanie_faktury"].ToInt();

                // Null means the contractor stays within both limits and is not marked 'Z'.
                // Example: with a limit of 1000 and an amount of 1500, the check fails and the row
                // is returned. With a limit of 0, any positive amount is returned.
                if (kwotaBlokady <= maxKwotaNiesplacona && dniPoTerminie <= maxPrzeterminowanieFaktury && kontrahent["rodzaj_blokady"].ToString() != "Z")
                {
                    return null;
                }

                kontrahent["kwota_blokady"] = kwotaBlokady;
                kontrahent["dni_po_terminie"] = dniPoTerminie;
                // Committing the edits leaves the row Unchanged, so the filled values do not count
                // as pending changes.
                ds.AcceptChanges();
                return ds.Tables[0];
            }
        }

    }
}
