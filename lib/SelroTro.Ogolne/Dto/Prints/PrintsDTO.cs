namespace SelroTro.Ogolne.Dto.Prints
{
    /// <summary>A stored printout with its HTML text.</summary>
    public class PrintsDTO : PrintsHeadresDTO
    {
        public string DocumentText { get; set; }
    }
}
