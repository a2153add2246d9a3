/*
 * Computes a line's margin: net worth minus purchase worth minus stareRegeneracja (100 - 60 - 0 =
 * 40), or, for a service line, the net worth alone.
 */
using SelroTro.MotoDB.GeneratorObrotow.Abstraction;

namespace SelroTro.MotoDB.GeneratorObrotow.Calculators {
    public class MarginCalculator : IMarginCalculator
    {
        public decimal Calculate(decimal netWorth, decimal purchaseWorth, decimal stareRegeneracja, bool isService) {
            if (!isService)
            {
                return netWorth - purchaseWorth - stareRegeneracja;
            }
            else
            {
                return netWorth - 0 - 0;
            }         
        }
    }
}
