/*
 * Folds turnover rows into totals keyed by contractor, by article prefix/index/name, or by both,
 * then renders each total as a delimited text line. Generate adds invoice and receipt rows and
 * subtracts invoice corrections, receipt corrections and cancelled documents, so one key can net
 * out to zero or below. When summarizing by fiks number, Generate first loads a
 * fiks-to-abbreviation map, and GetIdentifierFor uses it to key contractors and to pick the
 * abbreviation that is shown. FormatSummary must be called on the same instance, because it relies
 * on the grouping type to read the key layout that GetIdentifierFor built.
 */
namespace SelroTro.MotoDB.Reports.ProductGroupSales
{
    using System.Collections.Generic;
    using GeneratorObrotow.Models;
    using Ogolne.Extensions;
    using System.Linq;
    using ProductGroupSales.Models;
    using ProductGroupSales.Models.Enums;
    using ProductGroupSales.Models.Params;

    public class ProductGroupsSalesReportSummaryGenerator
    {
        private readonly ContractorRepository _contractorRepository;
        private readonly bool _isSummaryByFiksNumber;
        private readonly ProductGroupsSalesReportGrouping _groupingType;
        /// <summary>
        /// Set only by Generate and only when summarizing by fiks number; GetIdentifierFor reads it
        /// only in that mode, so it is loaded before any row is keyed.
        /// </summary>
        private Dictionary<string, string> _fiksAbbreviationDictionary;

        public ProductGroupsSalesReportSummaryGenerator(ProductGroupsSalesReportSummaryGeneratorParams @params, ContractorRepository contractorRepository)
        {
            _contractorRepository = contractorRepository;
            _isSummaryByFiksNumber = @params.IsSummaryByFiksNumber;
            _groupingType = @params.GroupingType;
        }

        /// <summary>
        /// Returns a new dictionary on each call; the fiks map is reloaded on each call when it is
        /// needed.
        /// </summary>
        public Dictionary<string, ProductGroupsSalesReportSummaryUnit> Generate(TurnoverGeneratorParams dataSet,
                                                                                bool filterByStaff)
        {
            var reportSummaryInfos = new Dictionary<string, ProductGroupsSalesReportSummaryUnit>();

            if (_isSummaryByFiksNumber)
            {
                _fiksAbbreviationDictionary = _contractorRepository.ZwrocUnikalneFiksSkrotWgNajstarszego();
            }

            foreach (
                var row in
                    dataSet.EntriesFromInvoices.Concat(dataSet.EntriesFromReceipts))
            {
                // Every entry must be a ProductGroupsSalesReportTurnoverCalculationRow, or the
                // cast throws InvalidCastException.
                AssignTurnovers(ref reportSummaryInfos, (ProductGroupsSalesReportTurnoverCalculationRow) row, false, filterByStaff);
            }

            // Rows are processed in this order: invoice and receipt rows first, then invoice and
            // receipt corrections, then cancelled documents. Because the totals are sums, the
            // order changes only which row's contractor details are stored last.
            foreach (
                var row in
                    dataSet.EntriesFromInvoicesCorrections.Concat(dataSet.EntriesFromReceiptsCorrections)
                           .Concat(dataSet.EntriesFromCancelledDocuments))
            {
                AssignTurnovers(ref reportSummaryInfos, (ProductGroupsSalesReportTurnoverCalculationRow) row, true,
                                filterByStaff);
            }

            return reportSummaryInfos;
        }

        /// <summary>
        /// Passed by ref, but only its contents change. The abbreviation goes in by ref, so
        /// GetIdentifierFor can swap in the abbreviation mapped from the fiks number before it is
        /// stored.
        /// </summary>
        private void AssignTurnovers(ref Dictionary<string, ProductGroupsSalesReportSummaryUnit> reportSummaryInfos,
                                     ProductGroupsSalesReportTurnoverCalculationRow turnoversRow,
                                     bool isCorrection, 
                                     bool filterByStaff)
        {
            var contractorAbbreviation = turnoversRow.ContractorAbbreviation;
            var identifier = GetIdentifierFor(
                turnoversRow.ContractorId,
                turnoversRow.FiksNumber,
                turnoversRow.Input.ArticlePrefix,
                turnoversRow.RelatedArticleIndex,
                turnoversRow.RelatedArticleName,
                ref contractorAbbreviation,
                filterByStaff);

            if (!reportSummaryInfos.ContainsKey(identifier))
            {
                reportSummaryInfos[identifier] = new ProductGroupsSalesReportSummaryUnit();
            }

            var reportSummary = reportSummaryInfos[identifier];
            // Contractor details are overwritten on every row, so the line shows the details of
            // the last row that mapped to this key.
            reportSummary.ContractorInfo.Abbreviation = contractorAbbreviation;
            reportSummary.ContractorInfo.FiksNumber = turnoversRow.FiksNumber;
            reportSummary.ContractorInfo.VatNumber = turnoversRow.ContractorVatNumber;
            reportSummary.ContractorInfo.ServiceAgentAbbreviation = turnoversRow.ServiceAgentAbbreviation;

            // For example, a sale of net 100 and a later correction of net 30 under the same key
            // leave NetWorth at 70. Quantity and margin follow the same rule.
            if (isCorrection)
            {
                reportSummary.TurnoverInfo.NetWorth -= turnoversRow.Output.NetWorth;
                reportSummary.TurnoverInfo.GrossWorth -= turnoversRow.Output.GrossWorth;
                reportSummary.TurnoverInfo.Margin -= turnoversRow.Output.Margin;
                reportSummary.TurnoverInfo.Quantity -= turnoversRow.Output.Quantity;
            }
            else
            {
                reportSummary.TurnoverInfo.NetWorth += turnoversRow.Output.NetWorth;
                reportSummary.TurnoverInfo.GrossWorth += turnoversRow.Output.GrossWorth;
                reportSummary.TurnoverInfo.Margin += turnoversRow.Output.Margin;
                reportSummary.TurnoverInfo.Quantity += turnoversRow.Output.Quantity;
            }
        }

        /// <summary>
        /// The lines follow dictionary enumeration. A grouping value outside the three cases adds
        /// no line for any entry. Decimals are formatted with the current culture, so the decimal
        /// separator depends on it.
        /// </summary>
        public string[] FormatSummary(Dictionary<string, ProductGroupsSalesReportSummaryUnit> summaryDictionary)
        {
            var formattedData = new List<string>();

            foreach (var keyValuePair in summaryDictionary)
            {
                var calculationResults = keyValuePair.Value;

                switch (_groupingType)
                {
                    case ProductGroupsSalesReportGrouping.ByContractor:
                        // Produces "abbreviation|fiks;net|gross|margin|vat|agent|quantity"; the
                        // VAT number and agent sit after the totals.
                        var entry = calculationResults.ContractorInfo.Abbreviation + "|" +
                                    calculationResults.ContractorInfo.FiksNumber + ";" +
                                    string.Format("{0}|", calculationResults.TurnoverInfo.NetWorth) +
                                    string.Format("{0}|", calculationResults.TurnoverInfo.GrossWorth) +
                                    string.Format("{0}|", calculationResults.TurnoverInfo.Margin) +
                                    calculationResults.ContractorInfo.VatNumber + "|" +
                                    calculationResults.ContractorInfo.ServiceAgentAbbreviation + "|" +
                                    string.Format("{0}", calculationResults.TurnoverInfo.Quantity);

                        formattedData.Add(entry);
                        break;
                    case ProductGroupsSalesReportGrouping.ByPrefix:
                        // The key already holds "prefix|index|name", with the contractor
                        // abbreviation in front when filterByStaff was set, so it is printed as is
                        // before the totals.
                        entry = keyValuePair.Key + ";" +
                                string.Format("{0}|", calculationResults.TurnoverInfo.NetWorth) +
                                string.Format("{0}|", calculationResults.TurnoverInfo.GrossWorth) +
                                string.Format("{0}|", calculationResults.TurnoverInfo.Margin) +
                                string.Format("{0}", calculationResults.TurnoverInfo.Quantity);

                        formattedData.Add(entry);
                        break;
                    case ProductGroupsSalesReportGrouping.ByBoth:
                        // The key is "contractor|prefix|index|name", so positions 1 to 3 give
                        // prefix, index and name. Taking them by position relies on no earlier
                        // field containing '|'.
                        var contractorGrouping = keyValuePair.Key.Split('|')[1];
                        var indexGrouping = keyValuePair.Key.Split('|')[2];
                        var nameGrouping = keyValuePair.Key.Split('|')[3];
                        var summaryEntry = calculationResults.ContractorInfo.Abbreviation + "|" +
                                           calculationResults.ContractorInfo.FiksNumber + "|" + contractorGrouping + "|" +
                                           indexGrouping + "|" + nameGrouping + ";" +
                                           string.Format("{0}|", calculationResults.TurnoverInfo.NetWorth) +
                                           string.Format("{0}|", calculationResults.TurnoverInfo.GrossWorth) +
                                           string.Format("{0}|", calculationResults.TurnoverInfo.Margin) +
                                           string.Format("{0}", calculationResults.TurnoverInfo.Quantity);

                        formattedData.Add(summaryEntry);
                        break;
                }
            }

            return formattedData.ToArray();
        }

        /// <summary>
        /// Builds the summary key for one row and, in fiks mode, may replace the abbreviation
        /// passed by ref with the one mapped from the fiks number.
        /// </summary>
        private string GetIdentifierFor(int contractorId,
                                        string fiksNumber,
                                        string relatedArticlePrefix,
                                        string relatedArticleIndex,
                                        string relatedArticleName,
                                        ref string contractorAbbreviation,
                                        bool filterByStaff)
        {
            var identifier = string.Empty;

            switch (_groupingType)
            {
                case ProductGroupsSalesReportGrouping.ByContractor:
                    if (!_isSummaryByFiksNumber)
                    {
                        identifier = contractorId.ToString();
                    }
                    else
                    {
                        // A fiks number counts only when it is exactly 5 characters. Otherwise the
                        // abbreviation is the key. For example, "12345" keys by fiks number, while
                        // an empty fiks falls back to the abbreviation.
                        identifier = fiksNumber;

                        if (identifier.Length != 5)
                        {
                            identifier = contractorAbbreviation;
                        }
                    }

                    // The lookup uses the chosen key, so an abbreviation key also maps when the
                    // dictionary holds it; a missing key keeps the row's own abbreviation.
                    if (_isSummaryByFiksNumber)
                    {
                        contractorAbbreviation = _fiksAbbreviationDictionary.ContainsKey(identifier)
                            ? _fiksAbbreviationDictionary[identifier]
                            : contractorAbbreviation;
                    }
                    break;
                case ProductGroupsSalesReportGrouping.ByPrefix:
                    // With filterByStaff, the abbreviation is put in front, so the same article is
                    // summed per contractor instead of once overall.
                    if (filterByStaff)
                    {
                        identifier = contractorAbbreviation + "|" + relatedArticlePrefix + "|" + relatedArticleIndex + "|" + relatedArticleName;
                    }
                    else
                    {
                        identifier = relatedArticlePrefix + "|" + relatedArticleIndex + "|" + relatedArticleName;
                    }                    
                    break;
                case ProductGroupsSalesReportGrouping.ByBoth:
                    // The contractor part follows the same 5-character fiks rule as ByContractor,
                    // and the article parts keep their own positions for FormatSummary.
                    identifier = (!_isSummaryByFiksNumber || fiksNumber.Length != 5 ? contractorAbbreviation : fiksNumber) + "|" + relatedArticlePrefix + "|" +
                                 relatedArticleIndex + "|" +
                                 relatedArticleName;
                    
                    // Unlike ByContractor, the abbreviation is remapped only when the fiks number
                    // itself was used as the key.
                    if (_isSummaryByFiksNumber && fiksNumber.Length == 5)
                    {
                        contractorAbbreviation = _fiksAbbreviationDictionary.ContainsKey(fiksNumber)
                            ? _fiksAbbreviationDictionary[fiksNumber]
                            : contractorAbbreviation;
                    }

                    break;
            }

            return identifier;
        }
    }
}
