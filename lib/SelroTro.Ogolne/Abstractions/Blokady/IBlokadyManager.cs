namespace SelroTro.Ogolne.Abstractions.Blokady
{
    /// <summary>Releases edit locks of documents.</summary>
    public interface IBlokadyManager
    {
        void ZwolnijDokumentMagDoEdycjiBezLogowania(int dok_id);
    }
}
