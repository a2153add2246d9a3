namespace SelroTro.MotoCls.PriorytetyWz
{
    /// <summary>A WZ priority of the s_priorytet_wz dictionary.</summary>
    public class DcPriorytetWz
    {
        public int PriorytetId { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public int Kolejnosc { get; set; }
    }
}
