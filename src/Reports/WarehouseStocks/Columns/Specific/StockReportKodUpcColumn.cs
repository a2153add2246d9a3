/*
 * Gives the kod_upc column. BeginningOfDay mode throws ArgumentException; in other modes the outer
 * select joins every UPC code of t.art_id from artykul_kodkreskowy with ', '.
 */
using System;
using SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Abstracts;

namespace SelroTro.MotoDB.Reports.WarehouseStocks.Columns.Specific
{
    public class StockReportKodUpcColumn : ColumnBase
    {
        public StockReportKodUpcColumn(TimeStockReport timeStockReport)
        {
            if (timeStockReport == TimeStockReport.BeginningOfDay)
            {
                throw new ArgumentException("timeStockReport");
            }

            ExtendedSelect = "(select array_to_string(array(select kod_kreskowy from artykul_kodkreskowy where art_id=t.art_id and typ='UPC'), ', ')) kod_upc ";
        }
    }
}
