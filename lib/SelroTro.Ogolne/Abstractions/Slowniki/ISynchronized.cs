namespace SelroTro.Ogolne.Abstractions.Slowniki
{
    /// <summary>A store filled once from the standard tables: tells whether it holds data and fills it.</summary>
    public interface ISynchronized
    {
        bool IsSynchronized();
        void Synchronize();
    }
}
