/*
 * Fills from an IDataReader, using a column-name-to-flag dictionary that the caller owns and
 * passes by reference.
 */
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface ITurnoverCalculationRowSafe
    {
        void SafeFill(IDataReader dataReader, ref IDictionary<string, bool> ColumnsDictionary);
    }
}
