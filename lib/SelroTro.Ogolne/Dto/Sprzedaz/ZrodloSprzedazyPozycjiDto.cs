namespace SelroTro.Ogolne.Dto.Sprzedaz
{
    /// <summary>A sale line with the goods-receipt line it is linked to (columns named as the query returns them).</summary>
    public class ZrodloSprzedazyPozycjiDto
    {
        public int art_id { get; set; }
        public int poz_id { get; set; }
        public decimal ilosc { get; set; }
        public int? poz_id_pz { get; set; }
        public string dokument_dostawy_rodzaj { get; set; }
        public string dokument_dostawy_numer { get; set; }
        public bool czy_wydana_terminalem { get; set; }
    }
}
