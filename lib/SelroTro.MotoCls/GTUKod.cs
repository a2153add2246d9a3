namespace SelroTro.MotoCls
{
    /// <summary>A GTU goods-and-services code (artykul.kod_gtu).</summary>
    public class GTUKod
    {
        public string kod { get; set; }
    }
}
