namespace SelroTro.MotoCls
{
    /// <summary>A shortage of a WZ line to be put on a reservation (RZ).</summary>
    public class PozNaRZ
    {
        public int art_id;
        public decimal cena;
        public decimal rabat_procentowy;
        public string zmieniona_nazwa;
        public decimal ilosc;
    }
}
