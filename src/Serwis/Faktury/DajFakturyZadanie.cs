/*
 * Paged request, through StronicowanieZadanie, filtering by a DataOd to DataDo range and a
 * SVSerwis.StatusSplacenia value.
 */
using System;

namespace SelroTro.MotoDB.Serwis.Faktury
{
    public class DajFakturyZadanie : StronicowanieZadanie
    {
        public DateTime DataOd { get; set; }
        public DateTime DataDo { get; set; }
        public SVSerwis.StatusSplacenia Status { get; set; }
    }
}
