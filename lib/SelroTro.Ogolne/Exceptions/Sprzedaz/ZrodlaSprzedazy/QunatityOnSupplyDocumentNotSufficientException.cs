namespace SelroTro.Ogolne.Exceptions.Sprzedaz.ZrodlaSprzedazy
{
    /// <summary>The goods-receipt line has less free stock than the sale line needs.</summary>
    public class QunatityOnSupplyDocumentNotSufficientException : BusinessLogicException
    {
        public QunatityOnSupplyDocumentNotSufficientException()
            : base("Niewystarczająca ilość na pozycji dostawy.") { }
    }
}
