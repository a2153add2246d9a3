namespace OptiSync.Dto
{
    /// <summary>Bank account of a contractor.</summary>
    public class Account
    {
        public string Numer { get; set; }
        public string Waluta { get; set; }
    }
}
