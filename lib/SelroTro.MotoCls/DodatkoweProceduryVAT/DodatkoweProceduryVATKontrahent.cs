namespace SelroTro.MotoCls.DodatkoweProceduryVAT
{
    /// <summary>Extra VAT-procedure flags ('T'/'N') of a contractor (gtu_inne_kontrahent).</summary>
    public class DodatkoweProceduryVATKontrahent
    {
        public string EE { get; set; }
        public string TP { get; set; }
    }
}
