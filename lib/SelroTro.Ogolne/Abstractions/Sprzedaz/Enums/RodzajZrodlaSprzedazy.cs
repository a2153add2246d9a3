namespace SelroTro.Ogolne.Abstractions.Sprzedaz.Enums
{
    /// <summary>Kind of the goods receipt a sale line is sourced from.</summary>
    public enum RodzajZrodlaSprzedazy
    {
        DostawaZDostawcy,
        DostawaSluzbowa
    }
}
