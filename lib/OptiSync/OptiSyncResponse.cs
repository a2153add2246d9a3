namespace OptiSync
{
    /// <summary>
    /// Answer of OptiSync to one message: Status "OK" when accepted; Data is the stored entity with its
    /// DocelowyId (null when the service accepted the message for later processing).
    /// </summary>
    public class OptiSyncResponse<T> where T : class, IOptiSyncEnity
    {
        public const string STATUS_OK = "OK";

        public string Status { get; set; }
        public string Message { get; set; }
        public int PbrId { get; set; }
        public T Data { get; set; }

        public bool IsOk()
        {
            return Status == STATUS_OK;
        }
    }
}
