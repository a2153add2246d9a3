/*
 * Paged request, through StronicowanieZadanie, filtering only by a DataOd to DataDo range.
 */
using System;

namespace SelroTro.MotoDB.Serwis.Korekty
{
    public class DajKorektyZadanie : StronicowanieZadanie
    {
        public DateTime DataOd { get; set; }
        public DateTime DataDo { get; set; }
    }
}
