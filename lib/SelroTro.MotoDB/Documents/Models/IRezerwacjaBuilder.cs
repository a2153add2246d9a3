using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Dto.Slowniki;

namespace SelroTro.MotoDB.Documents.Models
{
    /// <summary>Collects order lines and builds a reservation document from them.</summary>
    public interface IRezerwacjaBuilder
    {
        void AddItem(PozycjaRezerwacjiDto orderItem);
        RezerwacjaDto Build(int kontrahentId, FiliaDto filia, WalutaDto waluta);
    }
}
