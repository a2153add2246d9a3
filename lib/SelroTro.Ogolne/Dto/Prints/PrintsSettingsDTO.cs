namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>Print settings from ustawienia: logo URLs and whether an invoice prints without splitting by delivery.</summary>
    public class PrintsSettingsDTO
    {
        public string Logo { get; set; }
        public byte[] LogoKrd { get; set; }
        /// <summary>The 'T'/'N' column as read.</summary>
        public string WydrukFaBezPodzialuNaDostawyProxy { get; set; }
        public bool WydrukFaBezPodzialuNaDostawy => WydrukFaBezPodzialuNaDostawyProxy == "T";
    }
}
