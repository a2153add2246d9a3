namespace OptiSync.Dto
{
    /// <summary>Named attribute of a contractor.</summary>
    public class Attribute
    {
        public string AtrybutKod { get; set; }
        public string AtrybutWartosc { get; set; }
    }
}
