using System;

namespace SelroTro.MotoDB.Serwis.Wz
{
    /// <summary>
    /// A paged list request limited to the dates from DataOd to DataDo.
    /// </summary>
    public class DajWzListaZadanie : StronicowanieZadanie
    {
        /// <summary>
        /// Data początkowa z przedziału wyszukiwania
        /// </summary>
        public DateTime DataOd { get; set; }

        /// <summary>
        /// Data końcowa z przedziału wyszukiwania
        /// </summary>
        public DateTime DataDo { get; set; }
    }
}
