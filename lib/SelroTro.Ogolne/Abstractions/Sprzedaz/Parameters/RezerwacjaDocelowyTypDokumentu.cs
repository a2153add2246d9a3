namespace SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters
{
    /// <summary>The sales document a reserved line is meant for (pozycja.docelowo).</summary>
    public enum RezerwacjaDocelowyTypDokumentu
    {
        /// <summary>VAT invoice.</summary>
        FV = 'F',
    }
}
