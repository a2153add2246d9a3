/*
 * Holds the contractor, user, warehouse document id and the WZ positions to remove, as plain
 * settable properties.
 */
using SelroTro.Ogolne.Dto.Magazyn;

namespace SelroTro.MotoDB.Documents.Commands
{
  public class UsunBrakiMagazynoweCommand
  {
    public int KontrahentId { get; set; }
    public int UserId { get; set; }
    public int DokMagId { get; set; }
    public PozycjaUsuwanaDokumentWz[] PozycjeWzDoUsuniecia { get; set; }
  }
}
