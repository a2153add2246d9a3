/*
 * Immutable value holding a net worth, a gross worth, a quantity and a liters capacity, all
 * decimals set once through the constructor.
 */
namespace SelroTro.MotoDB.GeneratorObrotow.Models
{
    public struct TurnoverBasicInfo
    {
        public TurnoverBasicInfo(decimal netWorth, decimal grossWorth, decimal quantity, decimal litersCapacity)
        {
            NetWorth = netWorth;
            GrossWorth = grossWorth;
            Quantity = quantity;
            LitersCapacity = litersCapacity;
        }

        public decimal NetWorth { get; }
        public decimal GrossWorth { get; }
        public decimal Quantity { get; }
        public decimal LitersCapacity { get; }
    }
}
