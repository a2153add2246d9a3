/*
 * Pairs one entry's input, loaded from a data reader by Fill or SafeFill, with an Output that a
 * caller sets afterwards. SafeFill forwards the caller's column dictionary so its flags persist
 * across rows.
 */
using System.Collections.Generic;
using System.Data;
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;

namespace SelroTro.MotoDB.GeneratorObrotow.Models {
    public class TurnoverTableCalculationRow : ITurnoverCalculationRow, ITurnoverCalculationRowSafe {
        public TurnoverCalculationInput Input { get; private set; }

        public TurnoverCalculationOutput Output { get; set; }

        public void Fill(IDataReader dataReader) {
            Input = TurnoverCalculationInput.Fill(dataReader);
        }

        public void SafeFill(IDataReader dataReader, ref IDictionary<string, bool> ColumnsDictionary) {
            Input = TurnoverCalculationInput.SafeFill(dataReader, ref ColumnsDictionary);
        }
    }
}
