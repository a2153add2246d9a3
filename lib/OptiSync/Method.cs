namespace OptiSync
{
    /// <summary>Methods of the OptiSync service; the name is the path of the call.</summary>
    public enum Method
    {
        AddContrahent = 1,
        AddDocument = 2,
        AddRaport = 3,
    }
}
