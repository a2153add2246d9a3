namespace SelroTro.MotoCls.DodatkoweProceduryVAT
{
    /// <summary>Extra VAT-procedure flags ('T'/'N') of a article (gtu_inne_artykul).</summary>
    public class DodatkoweProceduryVATArtykul
    {
        public string EE { get; set; }
        public string B_SPV { get; set; }
    }
}
