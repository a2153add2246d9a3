namespace SelroTro.Ogolne.Dto.Raporty.Params
{
    /// <summary>Filters of the per-employee turnover summary; FiliaId -1 means all branches.</summary>
    public class UserTurnoverReportRepositoryQueryParams
    {
        public int FiliaId { get; set; }
        public int UserId { get; set; }
        public bool Korekty { get; set; }
        public bool WzPrzypisane { get; set; }
        public bool WzNieprzypisane { get; set; }
        public Tryb Tryb { get; set; }
    }
}
