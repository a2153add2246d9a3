/*
 * Reads a DataRow cell as a bool. It gives false when the column is missing and otherwise converts
 * the cell's text.
 */
using System;
using System.Data;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB
{
    public static class DataRowExtensions
    {
        public static bool ToBool(this DataRow dr, string columnName)
        {
            return dr.Table.Columns.Contains(columnName) &&
                   dr[columnName]
                       .ToString()
                       .ToBool();
        }
    }
}
