using System;

namespace SelroTro.Ogolne.Integracje.Accounting.Xpertis.Dto
{
    /// <summary>One closed cash-register report of a branch for the Xpertis export.</summary>
    public class XpertisRaportKasowyDto
    {
        public int id { get; set; }
        public string numer_raportu_kasowego { get; set; }
        public DateTime data_otwarcia { get; set; }
        public DateTime? data_zamkniecia { get; set; }
        public int kasa_id { get; set; }
        public int filia_id { get; set; }
    }
}
