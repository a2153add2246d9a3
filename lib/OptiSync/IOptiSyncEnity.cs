using OptiSync.Enums;

namespace OptiSync
{
    /// <summary>A message sent to OptiSync: ZrodlowyId is the id in the trade system, DocelowyId the id OptiSync gave it.</summary>
    public interface IOptiSyncEnity
    {
        int? ZrodlowyId { get; set; }
        int? DocelowyId { get; set; }
        Method GetMethodType();
        MPInterface GetMPInterface();
        string GetIdentificator();
    }
}
