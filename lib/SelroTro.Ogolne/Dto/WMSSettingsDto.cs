/*
 * Settings row of one branch. Its string flags stay text here; BoolExtensions.ToBool turns "T"
 * into true.
 */
using System;

namespace SelroTro.Ogolne.Dto
{
    /// <summary>Warehouse (WMS) settings of one branch (s_filia); flags are 'T'/'N'.</summary>
    public class WMSSettingsDto
    {
        public int FiliaId { get; set; }
        public string ObslugaMagazynu { get; set; }
        public string WaybillWithoutWarehouse { get; set; }
        /// <summary>
        /// The four order times are nullable, so a branch may have no weekday or weekend time set.
        /// </summary>
        public TimeSpan? ZamowienieOd { get; set; }
        public TimeSpan? ZamowienieDo { get; set; }
        public TimeSpan? WeekendZamowienieOd { get; set; }
        public TimeSpan? WeekendZamowienieDo { get; set; }
        public string RozdzielenieWz { get; set; }
    }
}
