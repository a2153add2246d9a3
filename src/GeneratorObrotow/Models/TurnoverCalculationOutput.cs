/*
 * Carries the computed values of one entry: net and gross worth, margin, quantity and liters.
 * Operators combine outputs field by field, so sums, differences and negations keep all five
 * values aligned.
 */
using SelroTro.Ogolne.Extensions;

namespace SelroTro.MotoDB.GeneratorObrotow.Models {
    public struct TurnoverCalculationOutput  {
        public decimal NetWorth { get; }

        public decimal GrossWorth { get; }

        public decimal Margin { get; }

        public decimal Quantity { get; }

        public decimal LitersCapacity { get; }

        public TurnoverCalculationOutput(decimal netWorth, decimal grossWorth, decimal margin, decimal quantity, decimal litersCapacity) {
            NetWorth = netWorth;
            GrossWorth = grossWorth;
            Margin = margin;
            Quantity = quantity;
            LitersCapacity = litersCapacity;
        }

        /// <summary>
        /// Only the three money values pass through RoundAmount; Quantity and LitersCapacity are
        /// copied unrounded.
        /// </summary>
        public static TurnoverCalculationOutput RoundValues(TurnoverCalculationOutput calculationOutput) {
            return new TurnoverCalculationOutput(calculationOutput.NetWorth.RoundAmount(), calculationOutput.GrossWorth.RoundAmount(), calculationOutput.Margin.RoundAmount(), calculationOutput.Quantity, calculationOutput.LitersCapacity);
        }

        public static TurnoverCalculationOutput operator +(TurnoverCalculationOutput left, TurnoverCalculationOutput right) {
            return new TurnoverCalculationOutput(left.NetWorth + right.NetWorth, left.GrossWorth + right.GrossWorth, left.Margin + right.Margin, left.Quantity + right.Quantity, left.LitersCapacity + right.LitersCapacity);
        }

        /// <summary>
        /// Subtraction is fieldwise: net 100 minus net 30 gives 70, and likewise for the other four
        /// values.
        /// </summary>
        public static TurnoverCalculationOutput operator -(TurnoverCalculationOutput left, TurnoverCalculationOutput right) {
            return new TurnoverCalculationOutput(left.NetWorth - right.NetWorth, left.GrossWorth - right.GrossWorth, left.Margin - right.Margin, left.Quantity - right.Quantity, left.LitersCapacity - right.LitersCapacity);
        }

        /// <summary>
        /// Negation flips every field, e.g. net 100, gross 123, margin 40, quantity 2 and liters 1
        /// become -100, -123, -40, -2 and -1.
        /// </summary>
        public static TurnoverCalculationOutput operator -(TurnoverCalculationOutput output) {
            return new TurnoverCalculationOutput(-output.NetWorth, -output.GrossWorth, -output.Margin, -output.Quantity, -output.LitersCapacity);
        }
    }
}
