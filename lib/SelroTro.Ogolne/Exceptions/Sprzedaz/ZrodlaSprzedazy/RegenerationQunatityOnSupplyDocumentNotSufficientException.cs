namespace SelroTro.Ogolne.Exceptions.Sprzedaz.ZrodlaSprzedazy
{
    /// <summary>The goods-receipt line of the regenerated (core) article has too little free stock.</summary>
    public class RegenerationQunatityOnSupplyDocumentNotSufficientException : QunatityOnSupplyDocumentNotSufficientException
    {
    }
}
