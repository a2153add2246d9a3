/*
 * Supplies the column-cached reads that TurnoverCalculationInput.SafeFill uses. One method records
 * whether a column exists, and the readers return the column's value only when that recorded flag
 * is true, otherwise zero or null.
 */
using System.Collections.Generic;
using System.Data;
using SelroTro.Ogolne;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Services {
    public class TurnoverDictionaries {

        public Dictionary<string, bool> ColumnsDictionary { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// The first probe for a field wins; later calls with the same key leave its flag
        /// unchanged, even for a different reader.
        /// </summary>
        public static void TryToAddToDictionary(ref IDictionary<string, bool> dictionary, string field, IDataReader dataReader) {
            if (!dictionary.ContainsKey(field)) {
                bool flag = dataReader.HasColumn(field);
                dictionary.Add(field, flag);
            }
        }
        /// <summary>
        /// A field absent from the dictionary counts as missing, as does a NULL value, so both give
        /// 0.
        /// </summary>
        public static int TryGetIntValueFromDRSafe(IDataReader dataReader, string field, IDictionary<string, bool> Columns) {
            int res = 0;
            if (Columns.ContainsKey(field) && Columns[field] && !dataReader.IsDBNull(dataReader.GetOrdinal(field))) {
                res = dataReader.GetInt32(dataReader.GetOrdinal(field));
            }
            return res;
        }
        public static DocumentType? TryGetCancelledDocumentTypeSafe(IDataReader dataReader, string field, IDictionary<string, bool> Columns) {
            if (Columns.ContainsKey(field) && Columns[field]) {
                return (DocumentType)dataReader.GetChar(dataReader.GetOrdinal(field));
            }
            return null;
        }
        /// <summary>
        /// Missing columns give zero; for present ones the fallback-taking GetDecimal overload
        /// decides.
        /// </summary>
        public static decimal TryGetDecimalValueFromDRSafe(IDataReader dataReader, string field, IDictionary<string, bool> Columns) {
            decimal res = decimal.Zero;
            if (Columns.ContainsKey(field) && Columns[field]) {
                res = dataReader.GetDecimal(field, decimal.Zero);
            }
            return res;
        }

    }
}
