namespace SelroTro.MotoCls
{
    /// <summary>A GTU goods-and-services code (artykul.kod_gtu) with its description.</summary>
    public class GTUKod
    {
        public string kod { get; set; }
        public string opis { get; set; }
    }
}
