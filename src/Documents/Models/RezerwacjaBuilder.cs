/*
 * Builds a reservation in two phases: AddItem collects copies of order items, and Build creates
 * the reservation document, reserves each item in the branch's main warehouse, then releases the
 * document's edit lock. For each item the article id is looked up and the repository's reservation
 * result is written back onto the copy; the copies form the returned RezerwacjaDto.
 */
using SelroTro.MotoDB.Documents.Exceptions;
using SelroTro.Ogolne.Abstractions.Articles;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Parameters;
using SelroTro.Ogolne.Dto.Magazyn;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using SelroTro.Ogolne.Dto.Slowniki;
using System.Collections.Generic;
using SelroTro.Ogolne.Abstractions.Blokady;
using SelroTro.Ogolne.Exceptions.Artykuly;

namespace SelroTro.MotoDB.Documents.Models
{
  public class RezerwacjaBuilder : IRezerwacjaBuilder
  {
    private readonly IArticleRepository _articleRepository;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IRezerwacjaRepozytorium _rezerwacjaRepozytorium;
    private readonly IBlokadyManager _blokadyManager;
    /// <summary>
    /// Holds the items collected by AddItem in insertion order; Build reserves them in that order
    /// and fills in their result fields.
    /// </summary>
    private readonly List<PozycjaRezerwacjiDto> _pozycje;

    public RezerwacjaBuilder(ICurrentUserProvider currentUserProvider, IArticleRepository articleRepository, IRezerwacjaRepozytorium rezerwacjaRepozytorium,
        IBlokadyManager blokadyManager)
    {
      _currentUserProvider = currentUserProvider;
      _articleRepository = articleRepository;
      _rezerwacjaRepozytorium = rezerwacjaRepozytorium;
      _blokadyManager = blokadyManager;
      _pozycje = new List<PozycjaRezerwacjiDto>();
    }

    /// <summary>
    /// Copies only price, quantity, name, discount and article number into a new DTO, so later
    /// reservation results land on the copy and not on the caller's object.
    /// </summary>
    public void AddItem(PozycjaRezerwacjiDto orderItem)
    {
      _pozycje.Add(new PozycjaRezerwacjiDto()
      {
        CenaNetto = orderItem.CenaNetto,
        Ilosc = orderItem.Ilosc,
        Nazwa = orderItem.Nazwa,
        Rabat = orderItem.Rabat,
        NumerCyvedor = orderItem.NumerCyvedor
      });
    }

    public RezerwacjaDto Build(int kontrahentId, FiliaDto filia, WalutaDto waluta)
    {
      var dokumentMagazynuId = UtworzDokument(kontrahentId, filia, waluta);

      foreach (var pozycja in _pozycje)
      {
        // A failure on any item ends the loop; the wrapping exception carries the document id and
        // that item's number, and later items are not attempted.
        try
        {
          RezerwujArtykul(dokumentMagazynuId, pozycja, waluta.NumerWaluty, kontrahentId, filia, waluta.Kurs);
        }
        catch (System.Exception ex)
        {
          throw new FailedToAddOrderItemToReservationExeception(dokumentMagazynuId, pozycja.NumerCyvedor, ex);
        }
      }

      // Reached only when every item was reserved; a throw above leaves before the lock is
      // released.
      _blokadyManager.ZwolnijDokumentMagDoEdycjiBezLogowania(dokumentMagazynuId);

      return new RezerwacjaDto(dokumentMagazynuId, _pozycje.ToArray());
    }

    /// <summary>
    /// Creates the reservation document for the branch and its main warehouse in the given
    /// currency, rate and rate table under the current user, and returns its id.
    /// </summary>
    private int UtworzDokument(int kontrahentId, FiliaDto filia, WalutaDto waluta)
    {
      try
      {
        return _rezerwacjaRepozytorium.UtworzNowaRezerwacje(filia.FiliaId,
            kontrahentId,
            false,
            _currentUserProvider.CurrentUserId,
            waluta.Kurs,
            waluta.NumerWaluty,
            filia.MagazynGlownyNr,
            waluta.TabelaKursowId,
            'F');
      }
      catch (System.Exception ex)
      {
        throw new FailedToCreateReservationForOnlineOrderException(kontrahentId, ex);
      }

    }

    /// <summary>
    /// The article is resolved from its number, and an id of 0 means not found; Build wraps the
    /// resulting exception like any other.
    /// </summary>
    private void RezerwujArtykul(int id, PozycjaRezerwacjiDto pozycja, int numerWaluty, int kontrahentId, FiliaDto filia, decimal kurs)
    {
      var artykulId = _articleRepository.ZwrocNumerArtykulu(pozycja.NumerCyvedor);

      if (artykulId == 0)
      {
        throw new ArticleNotFoundException(pozycja.NumerCyvedor);
      }

      // The price in the default currency is the net price times the rate, e.g. 10.00 at rate 4.30
      // gives 43.00.
      var rezerwacjaParams = new RezerwacjaArtykuluNaMagazynieParams
      {
        ArtykulId = artykulId,
        FiliaId = filia.FiliaId,
        KontrahentId = kontrahentId,
        Ilosc = pozycja.Ilosc,
        CenaNetto = pozycja.CenaNetto,
        CenaNettoWalutaDomyslna = pozycja.CenaNetto * kurs,
        RezerwacjaId = id,
        NrMagazynu = filia.MagazynGlownyNr,
        NrWalutyRezerwacji = numerWaluty,
        Rabat = pozycja.Rabat,
        UzytkownikId = _currentUserProvider.CurrentUserId,
        NazwaArtykulu = pozycja.Nazwa,
        DocelowyTypDokumentuSprzedazy = RezerwacjaDocelowyTypDokumentu.FV
      };

      var rezerwacjaTowaru = _rezerwacjaRepozytorium.RezerwacjaArtykuluNaMagazynie(rezerwacjaParams);
      // Stores the repository's reserved quantity and position ids on the collected item, which is
      // what Build returns.
      pozycja.IloscZarezerwowana = rezerwacjaTowaru.PozycjaIlosc;
      pozycja.PozycjaId = rezerwacjaTowaru.PozycjaId;
      pozycja.PozycjaOczekujacaId = rezerwacjaTowaru.PozycjaOczekujacaId;
    }
  }
}
