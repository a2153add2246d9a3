namespace SelroTro.MotoCls
{
    /// <summary>
    /// Minimum margin of a contractor for one discount group.
    /// </summary>
    public class CLKontrGrupaMarza
    {
        public int KontrId { get; set; }
        public int NrGrupyRabat { get; set; }
        public decimal Marza { get; set; }
    }
}
