/*
 * Carries the delimited report lines and, for base reports, their column count.
 */
using System.Collections.Generic;

namespace SelroTro.MotoDB
{
    public class DepotStockReportQueryDTO
    {
        public List<string> Report{ get; set; }
        public int FieldCounter { get; set; }
    }
}
