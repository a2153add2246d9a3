/*
 * Maps one TurnoverCalculationInput and a DatePeriod to a TurnoverCalculationOutput;
 * ITurnoverCalculatorFactory selects the implementation by DocumentType.
 */
using SelroTro.MotoDB.GeneratorObrotow.Models;
using SelroTro.Ogolne.DataTypes;

namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    public interface ITurnoversCalculator
    {
        TurnoverCalculationOutput Calculate(TurnoverCalculationInput input, DatePeriod datePeriod);
    }
}
