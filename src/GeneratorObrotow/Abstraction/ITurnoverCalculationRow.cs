/*
 * Row that pairs a read-only TurnoverCalculationInput with a settable TurnoverCalculationOutput,
 * and is populated from an IDataReader through Fill.
 */
using SelroTro.MotoDB.GeneratorObrotow.Models;
using System.Data;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface ITurnoverCalculationRow
    {
        TurnoverCalculationInput Input { get; } 
        TurnoverCalculationOutput Output { get; set; }
        void Fill(IDataReader dataReader);
    }
}
