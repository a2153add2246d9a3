/*
 * Tests the turnover generator end to end through SVObroty and in isolation. The database tests
 * build fixed sale documents for one branch and check the generated per-prefix lines and how they
 * are stored. The last test feeds TurnoverGenerator hand-made rows with a purchase price fixed at
 * 6 to pin down the margin rules. Each generated line starts with "P$" and the prefix, followed by
 * ten numbers. The receipt line repeats its first five numbers in the last five, while the
 * contractor's line has zeros there.
 */
using System;
using System.Data;
using System.Linq;
using SelroTro.MotoDB;
using SelroTro.MotoDB.GeneratorObrotow;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;
using SelroTro.MotoDB.GeneratorObrotow.Calculators;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.DataTypes;
using Xunit;
using static MotoDB.Tests.Turnover.Db;

namespace MotoDB.Tests.Turnover
{
    /// <summary>One day's turnover per prefix generated from sale documents (branch 98003), and the calculation rules behind it.</summary>
    public class GeneratorTests
    {
        /// <summary>
        /// One number serves as both branch id and contractor id.
        /// </summary>
        const int F = 98003, K = 98003;
        static readonly DateTime Day = new DateTime(2031, 4, 7);

        /// <summary>Invoice 2 x 10 to contractor 98003 corrected to 1, and a receipt 1 x 10 without contractor; average purchase price 6.</summary>
        static void Documents()
        {
            Vat();
            Contractor(K, "T98G");
            Article(98031, "GA9");
            // The FIFO price here is 5 while the lines' average is 6, and the expected margin 4 =
            // 10 - 6 shows the line price is used.
            Exec("delete from magazyn where art_id = 98031; insert into magazyn(art_id, nr_magazynu, cena_zakupu_fifo) values (98031, 1, 5)");
            SaleDoc(98031, 'F', K, Day.AddHours(8), F);
            Line(98031, 98031, 98031, 2, 10, zakup: 6);
            SaleDoc(98032, 'K', K, Day.AddHours(9), F);
            Line(98032, 98032, 98031, 1, 10, 'K', 2, 10, zakup: 6, koryg: 98031);
            SaleDoc(98033, 'G', null, Day.AddHours(10), F);
            Line(98033, 98033, 98031, 1, 10, zakup: 6);
        }

        [Fact]
        public void GeneratesInvoiceLessCorrectionPlusReceiptPerPrefixAndStoresIt()
        {
            Documents();
            var sv = new SVObroty();
            // A time later the same day still picks up the day's documents. The correction cuts 2
            // to 1, giving quantity 1, net 10, gross 12.3 and margin 4.
            var kontr = Assert.Single(sv.GenerateTurnoversForDate(Day.AddHours(15), K, F, 1));
            Assert.StartsWith("P$GA9|", kontr);
            Assert.Equal(new[] { 1m, 10m, 12.3m, 4m, 0m, 0m, 0m, 0m, 0m, 0m }, Nums(kontr));
            // Contractor 0 selects the receipt issued without a contractor.
            var paragon = Assert.Single(sv.GenerateTurnoversForDate(Day, 0, F, 1));
            Assert.Equal(new[] { 1m, 10m, 12.3m, 4m, 0m, 1m, 10m, 12.3m, 4m, 0m }, Nums(paragon));

            // This overload returns lines keyed by contractor id, with key 0 for receipts without
            // one, equal to the single-contractor results.
            var all = sv.GenerateTurnoversForDate(Day, F, 1);
            Assert.Equal(kontr, all[K].Single());
            Assert.Equal(paragon, all[0].Single());

            // Storing the key-0 lines writes a row with null kontr_id, and both netto and netto_pg
            // read 10.00 from the single receipt.
            Assert.True(sv.ZapiszWartoscTabObrotow(0, F, 1, Day, all[0]));
            Assert.Equal("GA9|10.00|10.00", Scalar<string>("select prefiks||'|'||netto||'|'||netto_pg from obroty where filia_id=:F and kontr_id is null", new { F }));
            var min = sv.ZwrocMinDateDokumentow();
            // The earliest document date comes back at midnight and no later than this test's day.
            Assert.True(min <= Day && min.TimeOfDay == TimeSpan.Zero);
        }

        [Fact]
        public void EachContractorGetsOnlyItsOwnPrefixes()
        {
            Documents();
            Contractor(K + 1, "T98H");
            Article(98032, "GB9");
            Exec("delete from magazyn where art_id = 98032; insert into magazyn(art_id, nr_magazynu) values (98032, 1)");
            SaleDoc(98034, 'F', K + 1, Day, F);
            Line(98034, 98034, 98032, 1, 7, zakup: 2);
            var all = new SVObroty().GenerateTurnoversForDate(Day, F, 1);
            // Substring(2) drops "P$", and each contractor's list holds only the prefix of its own
            // invoice.
            Assert.Equal(new[] { "GA9" }, all[K].Select(x => x.Split('|')[0].Substring(2)));
            Assert.Equal(new[] { "GB9" }, all[K + 1].Select(x => x.Split('|')[0].Substring(2)));
        }

        /// <summary>
        /// Every entry costs 6 per unit, whatever its id.
        /// </summary>
        class Prices : IPurchasePriceRepository
        {
            public decimal QueryEntryPurchasePrice(int entryId) => 6;
            public decimal QueryPositionPurchasePrice(int entryId) => 6;
        }

        /// <summary>
        /// Puts the values into a one-row DataTable and reads them back through a data reader into
        /// TurnoverTableCalculationRow.Fill. kurs is 1, VAT is 23, cena_przed equals cena, and
        /// poz_id and koryg_id are 1. The cancelled_doc_type column is added only when a cancelled
        /// kind is given.
        /// </summary>
        static ITurnoverCalculationRow Row(string prefiks, char rodzaj, decimal ilosc, decimal cena, decimal skonto = 0, char? cancelled = null, decimal iloscPrzed = 0)
        {
            var t = new DataTable();
            foreach (var c in new[] { "ilosc", "cena", "kurs", "skonto", "procent_vat", "ilosc_przed", "cena_przed" }) t.Columns.Add(c, typeof(decimal));
            t.Columns.Add("poz_id", typeof(int)); t.Columns.Add("koryg_id", typeof(int));
            t.Columns.Add("prefiks", typeof(string)); t.Columns.Add("rodzaj", typeof(char));
            if (cancelled != null) t.Columns.Add("cancelled_doc_type", typeof(char));
            var r = t.Rows.Add(ilosc, cena, 1m, skonto, 23m, iloscPrzed, cena, 1, 1, prefiks, rodzaj);
            if (cancelled != null) r["cancelled_doc_type"] = cancelled.Value;
            var row = new TurnoverTableCalculationRow();
            using (var rd = t.CreateDataReader()) { rd.Read(); row.Fill(rd); }
            return row;
        }

        /// <summary>
        /// Only invoices and cancelled entries are filled, and the other three collections are
        /// empty arrays rather than null.
        /// </summary>
        static TurnoverGeneratorParams Params(ITurnoverCalculationRow[] invoices, ITurnoverCalculationRow[] cancelled = null) => new TurnoverGeneratorParams
        {
            EntriesFromInvoices = invoices, EntriesFromInvoicesCorrections = new ITurnoverCalculationRow[0], EntriesFromReceipts = new ITurnoverCalculationRow[0],
            EntriesFromReceiptsCorrections = new ITurnoverCalculationRow[0], EntriesFromCancelledDocuments = cancelled ?? new ITurnoverCalculationRow[0]
        };

        [Fact]
        public void MarginRulesForGoodsRegenerationServicesAndCancellations()
        {
            var gen = new TurnoverGenerator(new TurnoverCalculatorFactory(new MarginCalculator(), new PurchaseWorthCalculator(new Prices())));
            var goods = Row("AA9", 'T', 2, 10, 10);     // 18 net, cost 12
            var reg = Row("REG", 'K', 1, 10, 10);       // margin = -cost; discount applies after the cut-over
            var usl = Row("USL", 'T', 1, 5);            // margin = net
            var service = Row("SRV", 'U', 1, 8);        // service costs its net: margin 0
            var p = Params(new[] { goods, reg, usl, service });
            gen.Generate(new DatePeriod(Day, Day), p);
            // Gross 22.14 = 18 x 1.23, and margin 6 = 18 - 12.
            Assert.Equal(new[] { 18m, 22.14m, 6m, 2m }, new[] { goods.Output.NetWorth, goods.Output.GrossWorth, goods.Output.Margin, goods.Output.Quantity });
            // 10 less 10 percent gives 9, and the margin is minus the cost 6, not 9 - 6.
            Assert.Equal(new[] { 9m, -6m }, new[] { reg.Output.NetWorth, reg.Output.Margin });
            Assert.Equal(5m, usl.Output.Margin);
            Assert.Equal(0m, service.Output.Margin);
            // Before the cut-over date the regeneration discount is left out.
            gen.Generate(new DatePeriod(SVDBManager.DataSkontaREG, SVDBManager.DataSkontaREG), p);
            // A period set exactly at DataSkontaREG already counts as before the cut-over, so the
            // net stays at the full 10.
            Assert.Equal(10m, reg.Output.NetWorth);

            // A cancelled invoice line is reversed as a correction of the whole quantity.
            var cancelled = Row("AA9", 'T', 0, 10, 10, 'F', 2);
            // The cancelled row has quantity 0, previous quantity 2 and kind 'F', so it reverses
            // the invoice's 2 x 10.
            var withCancel = Params(new[] { Row("AA9", 'T', 2, 10, 10) }, new[] { cancelled });
            gen.Generate(new DatePeriod(Day, Day), withCancel);
            var total = gen.GenerateTotal(withCancel);
            // Invoice and reversal cancel out, so net, margin and quantity all total 0.
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { total.NetWorth, total.Margin, total.Quantity });
            // A fresh generator builds the by-prefix aggregate, and the first five numbers of its
            // single line are all 0.
            Assert.Equal(new[] { 0m, 0m, 0m, 0m, 0m }, Nums(Assert.Single(new TurnoverGenerator(new TurnoverCalculatorFactory(new MarginCalculator(), new PurchaseWorthCalculator(new Prices())))
                .GenerateAggregatedByPrefix(new DatePeriod(Day, Day), withCancel))).Take(5));

            // A receipt cancellation is not an invoice kind: the calculator rejects unknown kinds.
            Assert.Throws<ArgumentOutOfRangeException>(() => gen.Generate(new DatePeriod(Day, Day), Params(new ITurnoverCalculationRow[0], new[] { Row("AA9", 'T', 0, 1, 0, 'Z', 1) })));
        }
    }
}
