using System;

namespace SelroTro.MotoCls.HistoriaPozycji
{
    /// <summary>The WZ scan record of a line: when, how many, by whom.</summary>
    public class HistoriaSkanowaniaWzDto
    {
        public DateTime? Date { get; set; }
        public decimal Count { get; set; }
        public string UserName { get; set; }
    }
}
