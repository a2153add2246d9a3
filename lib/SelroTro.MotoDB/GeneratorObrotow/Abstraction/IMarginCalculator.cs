namespace SelroTro.MotoDB.GeneratorObrotow.Abstraction
{
    /// <summary>Margin of one turnover line from its net worth and purchase worth.</summary>
    public interface IMarginCalculator
    {
        decimal Calculate(decimal netWorth, decimal purchaseWorth, decimal stareRegeneracja, bool isService);
    }
}
