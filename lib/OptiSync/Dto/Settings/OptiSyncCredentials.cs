namespace OptiSync.Dto.Settings
{
    /// <summary>Address of the OptiSync service and its login (basic authentication).</summary>
    public class OptiSyncCredentials
    {
        public string Adress { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }
}
