namespace SelroTro.Ogolne.Pozycje
{
    /// <summary>Net, VAT and gross worth of a document line, as computed by the given calculator.</summary>
    public class EntryWorth
    {
        public EntryWorth(EntryUnitPrice unitPrice, decimal quantity, IEntryWorthCalculator calculator)
        {
            calculator.Calculate(this, unitPrice, quantity);
        }

        public decimal Net { get; set; }
        public decimal Vat { get; set; }
        public decimal Gross { get; set; }
    }
}
