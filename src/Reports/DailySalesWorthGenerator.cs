/*
 * Builds a one-day sales summary for one branch. A PostgreSQL connection from the shared SVRaport
 * context is used by the turnover repository, the purchase-price repository and the worth query.
 * The turnover generator runs over all entries for the date. Totals are then taken for all entries
 * and for two article-kind subsets. Net and VAT worth come from a separate SQL sum over sales
 * documents, not from the turnover entries.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Extensions;
using SelroTro.MotoDB.GeneratorObrotow;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Calculators;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.MotoDB.Reports.DailyTurnovers;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.DataTypes;
using System;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Reports
{
    public class DailySalesWorthGenerator
    {
        /// <summary>
        /// Source of connections only; each call opens its own connection.
        /// </summary>
        private readonly SVRaport _svRaport;

        public DailySalesWorthGenerator(SVRaport dataContext)
        {
            _svRaport = dataContext;
        }

        /// <summary>
        /// Returns six values in a fixed order: total quantity, net worth, gross worth, total
        /// margin, net worth of SelroTroCertyfikowane articles, and net worth of SelroTro articles.
        /// Callers read the array by position, so this order must stay as it is.
        /// </summary>
        public Decimal[] ReturnDailyTurnover(DateTime data, int branchId)
        {
            // Every repository and calculator below shares this connection, so all of their work
            // must finish before the using block disposes it.
            using (var svOracleConn = _svRaport.GetConnectionPostG())
			{
				var dailyTurnoversRepository = new DailyTurnoverReportRepository(new DailyTurnoversReportRepositoryQueryParams()
				{
					BranchId= branchId,
				}, svOracleConn);

				var turnoverGeneratorParams = dailyTurnoversRepository
					.GetTurnoverGeneratorParams(data);

				var turnoverGenerator = new TurnoverGenerator(
					new TurnoverCalculatorFactory(
						new MarginCalculator(),
						new PurchaseWorthCalculator(new PurchasePriceRepository(svOracleConn))
					)
				);

				// Start and end are the same date, so the period covers that single day. Generate
				// runs on the full parameter set before the subsets are filtered and totalled.
				turnoverGenerator.Generate(new DatePeriod(data, data), turnoverGeneratorParams);

				// Both subsets are filtered from the same full set, so an entry of another article
				// kind counts only in the overall total.
				var turnoverGeneratorParamsForSelroTro = ExtractSpecificAtriclesTypes(turnoverGeneratorParams, ArticleKind.SelroTro);
				var turnoverGeneratorParamsForSelroTroCertified = ExtractSpecificAtriclesTypes(turnoverGeneratorParams, ArticleKind.SelroTroCertyfikowane);

				var totalTurnoverValue = turnoverGenerator.GenerateTotal(turnoverGeneratorParams);
				var totalTurnoverValueForSelroTro = turnoverGenerator.GenerateTotal(turnoverGeneratorParamsForSelroTro);
				var totalTurnoverValueForSelroTroCert = turnoverGenerator.GenerateTotal(turnoverGeneratorParamsForSelroTroCertified);

				// Positions 1 and 2 of the result come from this query. Quantity, margin and the
				// per-kind net worths come from the generator totals.
				var totalWorth = LoadDocumentsTotalWorthInfo(data, branchId, svOracleConn);

				// Gross is net plus VAT, for example 100.00 + 23.00 = 123.00.
				var workthWithVatTotal = totalWorth.NetWorth + totalWorth.VatWorth;

				return new Decimal[]
				{
					totalTurnoverValue.Quantity, totalWorth.NetWorth, workthWithVatTotal, totalTurnoverValue.Margin, totalTurnoverValueForSelroTroCert.NetWorth, totalTurnoverValueForSelroTro.NetWorth
				};
			}
        }

        /// <summary>
        /// Copies only the five entry collections, each narrowed to entries whose Input.ArticleKind
        /// matches. Any other property of the new params keeps its default. Where and ToArray build
        /// new arrays and leave the source arrays as they were. A null collection in the source
        /// makes Where throw.
        /// </summary>
        private static TurnoverGeneratorParams ExtractSpecificAtriclesTypes(TurnoverGeneratorParams @params, ArticleKind articleKind)
        {
            return new TurnoverGeneratorParams()
            {
                EntriesFromInvoices = @params.EntriesFromInvoices.Where(r => r.Input.ArticleKind == articleKind).ToArray(),
                EntriesFromInvoicesCorrections = @params.EntriesFromInvoicesCorrections.Where(r => r.Input.ArticleKind == articleKind).ToArray(),
                EntriesFromReceipts = @params.EntriesFromReceipts.Where(r => r.Input.ArticleKind == articleKind).ToArray(),
                EntriesFromReceiptsCorrections = @params.EntriesFromReceiptsCorrections.Where(r => r.Input.ArticleKind == articleKind).ToArray(),
                EntriesFromCancelledDocuments = @params.EntriesFromCancelledDocuments.Where(r => r.Input.ArticleKind == articleKind).ToArray(),
            };
        }

        /// <summary>
        /// Sums four kinds of non-cancelled sales documents for one branch and day. Invoices skip
        /// rows flagged as cancelled documents or receipt invoices. Receipts skip the
        /// cancelled-document flag. Invoice corrections and correction items are taken as stored.
        /// Each row's netto and vat are multiplied by kurs and rounded to two places before
        /// summing. For example, netto 100 with kurs 4.3215 gives 432.15. The date() calls drop the
        /// time of day, so any issue time on that date matches.
        /// </summary>
        private TotalWorthInfo LoadDocumentsTotalWorthInfo(DateTime date, int branchId, IDbConnection dbConnection)
        {
            // Column aliases come from nameof so Dapper maps them onto TotalWorthInfo. Document
            // kinds and status are written into the SQL as characters, while date and branchId are
            // bound as parameters.
            var sql = $@"select 
	                sum(networth) as {nameof(TotalWorthInfo.NetWorth)}, 
	                sum(vatworth) as {nameof(TotalWorthInfo.VatWorth)} 
                from (
	                select 
	                    round(d.netto * d.kurs,2) as networth,
	                    round(d.vat * d.kurs,2) as vatworth
	                from dokument_sp d
	                where d.rodzaj = '{((char)SVSprzedaz.DokumentRodzaj.Faktura)}' 
		                and d.status = '{((char)SVSprzedaz.DokumentStatus.NieAnulowany)}'
	                    and date(d.data_wystawienia) = date(:date)
                        and d.filia_id = :branchId
	                    and {SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("d.znacznik")}
                        and {SalesDocType.RECEIPT_INVOICE.IsNotSetIn("d.znacznik")}
	                union all
	                select 
	                    round(netto * kurs,2) as networth,
	                    round(vat * kurs,2) as vatworth
	                from 
	                    dokument_sp d 
	                where d.rodzaj = '{((char)SVSprzedaz.DokumentRodzaj.FakturaKorekta)}'
		                and d.status = '{((char)SVSprzedaz.DokumentStatus.NieAnulowany)}'
	                    and date(d.data_wystawienia) = date(:date)
                        and d.filia_id = :branchId
	                union all
	                select 
	                    round(d.netto * d.kurs,2) as networth,
	                    round(d.vat * d.kurs,2)  as vatworth
	                from dokument_sp d
	                where d.rodzaj = '{((char)SVSprzedaz.DokumentRodzaj.Paragon)}' 
                        and d.status = '{((char)SVSprzedaz.DokumentStatus.NieAnulowany)}' 
	                    and {SalesDocType.CANCELLED_DOCUMENT.IsNotSetIn("d.znacznik")}
	                    and date(d.data_wystawienia) = date(:date)
                        and d.filia_id = :branchId
	                union all
	                select 
	                    round(netto * kurs,2) as networth,
	                    round(vat * kurs,2) as vatworth
	                from 
	                    dokument_sp d 
	                where d.rodzaj = '{((char)SVSprzedaz.DokumentRodzaj.PozycjaKorekty)}'
		                and d.status = '{((char)SVSprzedaz.DokumentStatus.NieAnulowany)}'
		                and date(d.data_wystawienia) = date(:date)
                        and d.filia_id = :branchId
                ) as total";

            // An aggregate without GROUP BY yields exactly one row, which QuerySingle requires.
            return dbConnection.QuerySingle<TotalWorthInfo>(sql, new
            {
                date,
                branchId
            });
        }
    }

    /// <summary>
    /// Property names double as the SQL column aliases, so renaming one changes the query as well.
    /// </summary>
    public struct TotalWorthInfo
    {
        public decimal NetWorth { get; set; }
        public decimal VatWorth { get; set; }
    }
}
