namespace SelroTro.MotoCls.ColorMarkerModel
{
    /// <summary>A colour tag that can be put on articles or contractors.</summary>
    public class ColorMarker
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
