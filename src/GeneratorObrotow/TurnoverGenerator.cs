/*
 * Turns turnover calculation rows into per-row outputs, per-prefix report lines and an overall
 * total. Each row's Input goes to the calculator the factory returns for a document type, and the
 * result is written back to the row's Output. GenerateAggregatedByPrefix also groups rounded
 * outputs by article prefix, records each prefix in PrefixesUnion, and then builds one
 * pipe-separated line per prefix. GenerateTotal only reads stored Output values, so Generate or
 * GenerateAggregatedByPrefix must fill the rows first.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using ConstsDocumentType = SelroTro.Ogolne.Consts.DocumentType;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;
using System.Collections.Generic;
using System.Linq;
using PGSqlParameters = System.Collections.Generic.IEnumerable<Devart.Data.PostgreSql.PgSqlParameter>;

namespace SelroTro.MotoDB.GeneratorObrotow
{
    public class TurnoverGenerator : ITurnoverGenerator
    {
        /// <summary>
        /// Asked for a calculator again for every row rather than once per group.
        /// </summary>
        private readonly ITurnoverCalculatorFactory _calculatorFactory;

        /// <summary>
        /// Article prefixes in first-seen order; these decide which lines
        /// GenerateAggregatedByPrefix emits. The list is only added to, so a later call on the same
        /// instance also emits lines for earlier prefixes, with freshly constructed outputs where
        /// nothing matched.
        /// </summary>
        public IList<string> PrefixesUnion { get; protected set; } = new List<string>();

        public TurnoverGenerator(ITurnoverCalculatorFactory calculatorFactory)
        {
            this._calculatorFactory = calculatorFactory;

        }

        public string[] GenerateAggregatedByPrefix(DatePeriod datePeriod, TurnoverGeneratorParams @params)
        {
            // All six groupings must run before the loop below, because they are what add this
            // call's prefixes to PrefixesUnion.
            var rowsFromFaVAT = GenerateFor(ConstsDocumentType.FakturaSprzedazy, datePeriod, @params.EntriesFromInvoices);
            var rowsFromKorFaVAT = GenerateFor(ConstsDocumentType.FakturaKorektujaca, datePeriod, @params.EntriesFromInvoicesCorrections);
            var rowsFromParagony = GenerateFor(ConstsDocumentType.DokumentSprzedazyKasowej, datePeriod, @params.EntriesFromReceipts);
            var rowsFromKorParagony = GenerateFor(ConstsDocumentType.DokumentKorektaSprzedazyKasowej, datePeriod, @params.EntriesFromReceiptsCorrections);
            // Cancelled entries are split by the type of document they cancel. Both halves use the
            // Faktura calculator, and the split only decides whether a cancellation also lowers
            // the retail figure.
            var entriesForInvoices = @params.EntriesFromCancelledDocuments.Where(x => x.Input.CancelledDocumentType == ConstsDocumentType.FakturaSprzedazy).ToArray();
            var entriesForReceipts = @params.EntriesFromCancelledDocuments.Where(x => x.Input.CancelledDocumentType == ConstsDocumentType.DokumentSprzedazyKasowej).ToArray();
            var rowsFromCanceledInvoices = GenerateFor(ConstsDocumentType.Faktura, datePeriod, entriesForInvoices);
            var rowsFromCanceledReceipts = GenerateFor(ConstsDocumentType.Faktura, datePeriod, entriesForReceipts);

            var results = new List<string>();

            foreach (var prefix in this.PrefixesUnion)
            {
                if (!rowsFromFaVAT.TryGetValue(prefix, out var outputFromFaVAT))
                    outputFromFaVAT = new TurnoverCalculationOutput();

                if (!rowsFromKorFaVAT.TryGetValue(prefix, out var outputFromKorFaVAT))
                    outputFromKorFaVAT = new TurnoverCalculationOutput();

                if (!rowsFromParagony.TryGetValue(prefix, out var outputFromParagony))
                    outputFromParagony = new TurnoverCalculationOutput();

                if (!rowsFromKorParagony.TryGetValue(prefix, out var outputFromKorParagony))
                    outputFromKorParagony = new TurnoverCalculationOutput();


                if (!rowsFromCanceledInvoices.TryGetValue(prefix, out var outputFromJustFaVAT))
                    outputFromJustFaVAT = new TurnoverCalculationOutput();

                if (!rowsFromCanceledReceipts.TryGetValue(prefix, out var outputFromJustParagon))
                    outputFromJustParagon = new TurnoverCalculationOutput();


                // Total is invoices plus receipts, minus both kinds of corrections and both kinds
                // of cancellations, using the output type's own + and - operators. Retail keeps
                // only the receipt terms.
                var totalValue = outputFromFaVAT - outputFromKorFaVAT + outputFromParagony - outputFromKorParagony - outputFromJustFaVAT - outputFromJustParagon;
                var retailValue = outputFromParagony - outputFromKorParagony - outputFromJustParagon;

                // For prefix AB this gives P$AB followed by two blocks of five pipe-separated
                // fields, total and then retail, so eleven fields in all.
                results.Add("P$" + prefix + "|" + FormatOutput(totalValue) + "|" + FormatOutput(retailValue));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Stores a rounded output for every row without grouping or touching PrefixesUnion. Each
        /// group uses its document type's calculator, and all cancelled entries use the Faktura
        /// one.
        /// </summary>
        public void Generate(DatePeriod datePeriod, TurnoverGeneratorParams @params)
        {
            foreach (var row in @params.EntriesFromReceiptsCorrections)
                row.Output = TurnoverCalculationOutput.RoundValues(this._calculatorFactory.GetCalculator(ConstsDocumentType.DokumentKorektaSprzedazyKasowej).Calculate(row.Input, datePeriod));

            foreach (var row in @params.EntriesFromReceipts)
                row.Output = TurnoverCalculationOutput.RoundValues(this._calculatorFactory.GetCalculator(ConstsDocumentType.DokumentSprzedazyKasowej).Calculate(row.Input, datePeriod));

            foreach (var row in @params.EntriesFromInvoices)
                row.Output = TurnoverCalculationOutput.RoundValues(this._calculatorFactory.GetCalculator(ConstsDocumentType.FakturaSprzedazy).Calculate(row.Input, datePeriod));

            foreach (var row in @params.EntriesFromInvoicesCorrections)
                row.Output = TurnoverCalculationOutput.RoundValues(this._calculatorFactory.GetCalculator(ConstsDocumentType.FakturaKorektujaca).Calculate(row.Input, datePeriod));

            foreach (var row in @params.EntriesFromCancelledDocuments)
                row.Output = TurnoverCalculationOutput.RoundValues(this._calculatorFactory.GetCalculator(ConstsDocumentType.Faktura).Calculate(row.Input, datePeriod));
        }

        /// <summary>
        /// Invoices and receipts are added, and corrections and all cancellations are subtracted,
        /// with no split by cancelled document type.
        /// </summary>
        public TurnoverTotalValue GenerateTotal(TurnoverGeneratorParams @params)
        {
            var total = @params.EntriesFromInvoices.Concat(@params.EntriesFromReceipts)
                .Aggregate(new TurnoverTotalValue(), (currentTotal, calculationRow) => currentTotal + calculationRow.Output);

            var minus = @params.EntriesFromInvoicesCorrections.Concat(@params.EntriesFromReceiptsCorrections).Concat(@params.EntriesFromCancelledDocuments)
                .Aggregate(new TurnoverTotalValue(), (currentTotal, calculationRow) => currentTotal + calculationRow.Output);

            return total - minus;
        }

        private static string FormatOutput(TurnoverCalculationOutput output)
        {
            // Fields are quantity, net, gross, margin and liters. string.Format uses the current
            // culture, so the decimal separator follows it.
            return string.Format("{0}|{1}|{2}|{3}|{4}", output.Quantity, output.NetWorth, output.GrossWorth, output.Margin, output.LitersCapacity);
        }

        private IDictionary<string, TurnoverCalculationOutput> GenerateFor(ConstsDocumentType documentType, DatePeriod datePeriod,
            ITurnoverCalculationRow[] turnoverCalculationRows)
        {
            var groupedPrefixes = new Dictionary<string, TurnoverCalculationOutput>();

            foreach (var row in turnoverCalculationRows)
            {
                // The row keeps the unrounded result here, unlike in Generate; only the copy
                // folded into the group is rounded.
                row.Output = this._calculatorFactory.GetCalculator(documentType).Calculate(row.Input, datePeriod);
                AggregateByPrefix(row.Input.ArticlePrefix, groupedPrefixes, TurnoverCalculationOutput.RoundValues(row.Output));
            }

            return groupedPrefixes;
        }

        /// <summary>
        /// Adds the prefix to PrefixesUnion once, then starts or extends that prefix's running sum.
        /// A null prefix makes the Dictionary lookup throw ArgumentNullException.
        /// </summary>
        private void AggregateByPrefix(string articlePrefix, IDictionary<string, TurnoverCalculationOutput> listaPozycji, TurnoverCalculationOutput output)
        {
            if (!PrefixesUnion.Contains(articlePrefix))
                PrefixesUnion.Add(articlePrefix);

            if (listaPozycji.ContainsKey(articlePrefix))
                listaPozycji[articlePrefix] += output;
            else
                listaPozycji[articlePrefix] = output;
        }
    }
}
