namespace OptiSync
{
    /// <summary>Timing of a run and of its named parts.</summary>
    public interface ITimeLogger
    {
        ITimeLogger AddPart(string partName);
        void Stop();
        string ToJson();
    }
}
