namespace SelroTro.MotoCls.DodatkoweProceduryVAT
{
    /// <summary>Extra VAT-procedure flags ('T'/'N') of a purchase document (gtu_inne_dokument_zak).</summary>
    public class DodatkoweProceduryVATDokumentZak
    {
        public string I_42 { get; set; }
        public string I_63 { get; set; }
    }
}
