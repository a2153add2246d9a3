/*
 * Creates a reservation for an order: it takes the central branch, feeds every requested item into
 * the injected reservation builder, then builds the reservation and stores it on the command as
 * the result.
 */
using SelroTro.MotoDB.Documents.Commands;
using SelroTro.MotoDB.Documents.Models;
using SelroTro.Ogolne.Abstractions.Commands;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Dto.Slowniki;

namespace SelroTro.MotoDB.Documents.CommandHandlers
{
  public class UtworzRezerwacjeCommandHandler : ICommandHandler<UtworzRezerwacjeCommand>
  {
    private readonly IRezerwacjaBuilder _rezerwacjaBuilder;
    private readonly IFiliaRepozytorium _filiaRepozytorium;

    public UtworzRezerwacjeCommandHandler(IFiliaRepozytorium filiaRepozytorium, IRezerwacjaBuilder rezerwacjaBuilder )
    {
      _filiaRepozytorium = filiaRepozytorium;
      _rezerwacjaBuilder = rezerwacjaBuilder;
    }

    public void Handle(UtworzRezerwacjeCommand command)
    {
      // The reservation is always made against the central branch, whatever the contractor; the
      // builder uses that branch's main warehouse number.
      var filia = _filiaRepozytorium.ZwrocCentrale();

      // PozycjeRezerwacji must not be null, because a foreach over a null array throws.
      foreach (var poz in command.PozycjeRezerwacji)
      {
        _rezerwacjaBuilder.AddItem(poz);
      }
      command.Result = _rezerwacjaBuilder.Build(command.KontrahentId, filia, command.Waluta);
    }
  }
}
