using System;

namespace SelroTro.MotoCls
{
    /// <summary>
    /// Contractor data used when a sales document is created for it.
    /// </summary>
    public class CLKontrahent
    {
        public int kontr_id;
        public int nr_waluty;
        public DateTime termin_platnosci;
        public decimal skonto;
        public int nr_sposobu_platnosci;
        public int nr_faktora;
        public string rodzaj_kraj;
        public string rodzaj_odblokowania;
        public DateTime data_oblokowania;
        public char drukowanie_uwag = 'N';
        public string uwagi_do_faktur = "";
    }
}
