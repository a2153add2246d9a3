/*
 * Runs depot stock report queries and turns each result row into one pipe-delimited text line. The
 * SQL comes from a report object that the factory picks from the filters' time-report mode, and
 * the depot id is passed as the DepotId parameter. GetBaseReport returns the rows together with
 * their column count. GetSummaryReport takes a column count and pads its lines with extra
 * dividers, so each line has that many fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SelroTro.MotoDB.Reports.WarehouseStocks;
using SelroTro.MotoDB.Reports.WarehouseStocks.Builder.Where;

namespace SelroTro.MotoDB
{
    public class DepotStockReportRepository : IDepotStockReportRepository
    {
        private const string Divider = "|";
        private readonly IDbConnection _connection;
        private readonly IStockReportFactory _stockReportFactory;

        public DepotStockReportRepository(IDbConnection connection, IStockReportFactory stockReportFactory)
        {
            _connection = connection;
            _stockReportFactory = stockReportFactory;
        }

        public DepotStockReportQueryDTO GetBaseReport(string[] selectedColumns, StockReportFilters filters)
        {
            var query = _stockReportFactory
                .CreateBy(filters.TimeStockReport)
                .GenerateQueryForReport(selectedColumns, filters);
            using (var reader = _connection.ExecuteReader(query, new { DepotId = filters.DepotId }))
            {
                // Builds a format such as "{0}|{1}|{2}" for three columns. DBNull values format as
                // empty text, so a null cell leaves an empty field between dividers.
                var resultTypesForFormatString = string.Join(Divider, Enumerable.Range(0, reader.FieldCount).Select(i => $"{{{i}}}"));

                var result = new List<string>();
                while (reader.Read())
                {
                    var objectValues = new object[reader.FieldCount];
                    reader.GetValues(objectValues);
                    result.Add(String.Format(resultTypesForFormatString, objectValues));
                }
                // FieldCounter is the width that a later GetSummaryReport call can take as its
                // counter.
                return new DepotStockReportQueryDTO
                {
                    Report = result,
                    FieldCounter = reader.FieldCount
                };
            }
        }

        public DepotStockReportQueryDTO GetSummaryReport(string[] selectedColumns, StockReportFilters filters, int counter)
        {
            var query = _stockReportFactory
                .CreateBy(filters.TimeStockReport)
                .GenerateQueryForReportSummary(selectedColumns, filters);

            using (var reader = _connection.ExecuteReader(query, new { DepotId = filters.DepotId }))
            {
                // Adds counter - 2 extra dividers, so two value fields plus the padding give
                // counter fields per line. For example, counter 5 gives "|||" and a row "a|b|||".
                // Below 2, no padding is added.
                var div = Math.Max(0, counter - 2);
                var divier = new string(Divider[0], div);

                // The two header lines are padded the same way, so they have as many fields as the
                // data rows.
                var result = new List<string>
                {
                    $"Podsumowanie{Divider}{divier}",
                    $"Suma (zakup netto PLN x ilość){Divider}Suma stanu całkowitego{divier}"
                };
                while (reader.Read())
                {
                    // An array of two makes GetValues copy only the first two columns of each
                    // summary row.
                    var objectValues = new object[2];
                    reader.GetValues(objectValues);
                    result.Add($"{string.Join(Divider, objectValues)}{divier}");
                }
                return new DepotStockReportQueryDTO
                {
                    Report = result
                };
            }
        }
    }
}
