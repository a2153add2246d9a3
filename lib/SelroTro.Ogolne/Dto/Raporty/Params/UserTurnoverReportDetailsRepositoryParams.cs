using System;

namespace SelroTro.Ogolne.Dto.Raporty.Params
{
    /// <summary>Filters of the per-employee turnover details for one prefix; FiliaId -1 means all branches.</summary>
    public class UserTurnoverReportDetailsRepositoryParams
    {
        public string Prefiks { get; set; }
        public int UserId { get; set; }
        public int FiliaId { get; set; }
        public DateTime DataOd { get; set; }
        public DateTime DataDo { get; set; }
        public Tryb Mode { get; set; }
        public bool IncludeCorrections { get; set; }
        public bool IncludeAssignedDeliveryNotes { get; set; }
        public bool IncludeUnassignedDeliveryNotes { get; set; }
    }
}
