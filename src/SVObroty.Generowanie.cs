/*
 * Reads the earliest sales document date and generates one day's turnover entries, aggregated by
 * prefix. One overload produces the result for a single contractor chosen when the data is loaded.
 * The other loads every contractor's entries at once and then splits them per contractor. Both
 * build the same generator chain on one open connection, so the repositories and the generator
 * must be used inside that connection's using block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.GeneratorObrotow;
using SelroTro.MotoDB.GeneratorObrotow.Calculators;
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.MotoDB.GeneratorObrotow.Services;
using SelroTro.MotoDB.Sprzedaz;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB
{
    public partial class SVObroty: SVDBManager
    {
        public DateTime ZwrocMinDateDokumentow()
        {
            // ExecuteScalar yields DBNull when the table has no rows, whose ToString is an empty
            // string, so TryParse fails and today's date is used instead.
            using (var conn = GetConnectionPostG())
            {
                var cmd = new PgSqlCommand("select min(data_wystawienia) from dokument_sp",
                    conn).ExecuteScalar().ToString();
                DateTime dataWystMin;
                if(!DateTime.TryParse(cmd, out dataWystMin))
                    dataWystMin = DateTime.Now;
                // Only the calendar date is returned, so a minimum such as 2021-03-04 14:30
                // becomes 2021-03-04 00:00.
                return dataWystMin.Date;
            }
        }

        public string[] GenerateTurnoversForDate(DateTime date, int contractorId, int branchId, int depotId)
        {
            using (var conn = OpenConnection() as PgSqlConnection)
            {
                // The contractor is fixed here, when the data is loaded, so no filtering is needed
                // after GetTurnoverGeneratorParams.
                var repository = new TurnoverGeneratorRepository(branchId, contractorId, depotId, conn);
                var sut = new TurnoverGenerator(
                    new TurnoverCalculatorFactory(
                        new MarginCalculator(),
                        new PurchaseWorthCalculator(
                            new PurchasePriceRepository(conn))));
                // Passing the same date as start and end limits the loaded entries and the period
                // to a single day.
                var args = repository.GetTurnoverGeneratorParams(date, date);
                return sut.GenerateAggregatedByPrefix(new DatePeriod(date, date), args);
            }
        }

        public Dictionary<int, string[]> GenerateTurnoversForDate(DateTime date, int branchId, int depotId)
        {
            var result = new Dictionary<int, string[]>();
            using (var conn = OpenConnection() as PgSqlConnection)
            {
                // Unlike the other overload, this repository takes no contractor, so args holds
                // entries for all contractors.
                var repository = new TurnoverGeneratorRepository_v2(branchId, depotId, conn);
                var sut = new TurnoverGenerator(
                    new TurnoverCalculatorFactory(
                        new MarginCalculator(),
                        new PurchaseWorthCalculator(
                            new PurchasePriceRepository(conn))));
                var args = repository.GetTurnoverGeneratorParams(date, date);
                var contractorIds = new SVKontrahent().QueryContractorIds();
                //dzelimy sub-uzyskowiska tak, aby kazdy miał tylko konkretnego kontrahenta
                for (int i = 0; i < contractorIds.Length; i++)
                {
                    var kontrid = contractorIds[i];
                    // Each of the five entry lists is filtered by Input.ContractorId, e.g. with
                    // entries for contractors 3 and 7 and ids [3, 5, 7], contractor 5 gets five
                    // empty arrays; entries whose contractor is not in contractorIds go into no
                    // result.
                    var newArgs = new TurnoverGeneratorParams
                    {
                        EntriesFromInvoices = args.EntriesFromInvoices.Where(x => x.Input.ContractorId == kontrid).ToArray(), 
                        EntriesFromInvoicesCorrections = args.EntriesFromInvoicesCorrections.Where(x => x.Input.ContractorId == kontrid).ToArray(), 
                        EntriesFromReceipts = args.EntriesFromReceipts.Where(x => x.Input.ContractorId == kontrid).ToArray(), 
                        EntriesFromReceiptsCorrections = args.EntriesFromReceiptsCorrections.Where(x => x.Input.ContractorId == kontrid).ToArray(), 
                        EntriesFromCancelledDocuments = args.EntriesFromCancelledDocuments.Where(x => x.Input.ContractorId == kontrid).ToArray()
                    };
                    // A contractor with no entries in any list is skipped and gets no key.
                    if (newArgs.EntriesFromInvoices.Length == 0 &&
                        newArgs.EntriesFromInvoicesCorrections.Length == 0 &&
                        newArgs.EntriesFromReceipts.Length == 0 &&
                        newArgs.EntriesFromReceiptsCorrections.Length == 0 &&
                        newArgs.EntriesFromCancelledDocuments.Length == 0)
                        continue;
                    // Add throws if a contractor id repeats, so QueryContractorIds must return
                    // each id once.
                    // Each contractor lists only its own prefixes.
                    sut.PrefixesUnion.Clear();
                    result.Add(kontrid, sut.GenerateAggregatedByPrefix(new DatePeriod(date, date), newArgs));
                }
                
            }
            // Keys are only contractors that had entries on that day; with no entries at all the
            // dictionary is empty.
            return result;
        }
    }
}
