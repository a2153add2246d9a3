/*
 * Groups the calculation rows passed to turnover generation into separate arrays by source:
 * invoices, invoice corrections, receipts, receipt corrections and cancelled documents.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;

namespace SelroTro.MotoDB.GeneratorObrotow.Models
{
    public class TurnoverGeneratorParams
    {
        public ITurnoverCalculationRow[] EntriesFromInvoices { get; set; }

        public ITurnoverCalculationRow[] EntriesFromInvoicesCorrections { get; set; }

        public ITurnoverCalculationRow[] EntriesFromReceipts { get; set; }

        public ITurnoverCalculationRow[] EntriesFromReceiptsCorrections { get; set; }

        public ITurnoverCalculationRow[] EntriesFromCancelledDocuments { get; set; }
    }
}
