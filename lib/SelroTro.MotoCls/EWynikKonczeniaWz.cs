namespace SelroTro.MotoCls
{
    /// <summary>Outcome of finishing the scanner picking of a WZ (SVSprzedaz.ZakonczSkanowanieWZ).</summary>
    public enum EWynikKonczeniaWz
    {
        /// <summary>Everything was scanned.</summary>
        OK,
        /// <summary>The work failed and was rolled back.</summary>
        blad,
        /// <summary>Shortages went to a reservation of the technical contractor.</summary>
        brakZRezerwacji,
        /// <summary>Shortages on settled invoices were corrected.</summary>
        brakZWydaniaZKorekta,
        /// <summary>Shortages that were not issued still have a reservation.</summary>
        brakNieZrealizowaneMaRezerwacje
    }
}
