/*
 * Input for reservation creation that also carries the output: UtworzRezerwacjeCommandHandler
 * fills Result with the reservation the builder returns.
 */
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Dto.Slowniki;

namespace SelroTro.MotoDB.Documents.Commands
{
  public class UtworzRezerwacjeCommand
  {
    public RezerwacjaDto Result { get; set; }
    public int KontrahentId { get; set; }
    public int UserId { get; set; }
    public WalutaDto Waluta { get; set; }
    public PozycjaRezerwacjiDto[] PozycjeRezerwacji { get; set; }
  }
}
