/*
 * Accumulates turnover totals of net worth, gross worth, margin and quantity. A total can be added
 * to or reduced by other totals or by single TurnoverCalculationOutput values, each field
 * separately.
 */
namespace SelroTro.MotoDB.GeneratorObrotow.Models {
    public struct TurnoverTotalValue {
        public TurnoverTotalValue(decimal netWorth, decimal grossWorth, decimal margin, decimal quantity) {
            NetWorth = netWorth;
            GrossWorth = grossWorth;
            Margin = margin;
            Quantity = quantity;
        }

        public decimal Quantity { get;  }

        public decimal NetWorth { get;  }

        public decimal GrossWorth { get; }

        public decimal Margin { get; }

        public static TurnoverTotalValue operator +(TurnoverTotalValue left, TurnoverTotalValue right) {
            return new TurnoverTotalValue(left.NetWorth + right.NetWorth, left.GrossWorth + right.GrossWorth, left.Margin + right.Margin, left.Quantity + right.Quantity);
        }

        /// <summary>
        /// The output's LitersCapacity has no counterpart here and is not carried into the total;
        /// e.g. a total of net 200 plus an output of net 50 gives net 250.
        /// </summary>
        public static TurnoverTotalValue operator +(TurnoverTotalValue left, TurnoverCalculationOutput right) {
            return new TurnoverTotalValue(left.NetWorth + right.NetWorth, left.GrossWorth + right.GrossWorth, left.Margin + right.Margin, left.Quantity + right.Quantity);
        }

        public static TurnoverTotalValue operator -(TurnoverTotalValue left, TurnoverTotalValue right) {
            return new TurnoverTotalValue(left.NetWorth - right.NetWorth, left.GrossWorth - right.GrossWorth, left.Margin - right.Margin, left.Quantity - right.Quantity);
        }

        /// <summary>
        /// Subtracting an output lowers every kept field by its value, so adding and then
        /// subtracting the same output restores the previous total.
        /// </summary>
        public static TurnoverTotalValue operator -(TurnoverTotalValue left, TurnoverCalculationOutput right) {
            return new TurnoverTotalValue(left.NetWorth - right.NetWorth, left.GrossWorth - right.GrossWorth, left.Margin - right.Margin, left.Quantity - right.Quantity);
        }

    }
}
