namespace SelroTro.Ogolne.Dto.Raporty
{
    /// <summary>
    /// Mode of the per-employee turnover report. The summary uses Rozliczeniowy (settlement) and
    /// Rozliczeniowo_Platnosciowy (settled by transfer only); the details use Ekspedient (issuer)
    /// and Techniczny (settled invoices paid by transfer).
    /// </summary>
    public enum Tryb
    {
        Rozliczeniowy,
        Rozliczeniowo_Platnosciowy,
        Ekspedient,
        Techniczny
    }
}
