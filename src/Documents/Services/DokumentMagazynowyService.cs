/*
 * Manages warehouse documents and their delivery data through the warehouse document repository.
 * It creates a document together with its audit entry, and it sets, updates, copies or clears a
 * document's delivery slot (delivery id plus route id) along with the route text for the
 * contractor. Several methods first ask CzyIstniejeDostawaDlaRezerwacji whether a slot exists,
 * then choose between insert, update, delete or an exception.
 */
using SelroTro.MotoDB.Documents.Repositories;
using SelroTro.Ogolne.Abstractions;
using ProfiBiznesRynkowy.Dostawy.DTO;
using System.Linq;
using SelroTro.MotoDB.Documents.Exceptions;

namespace SelroTro.MotoDB.Documents.Services
{
  public class DokumentMagazynowyService : IDokumentMagazynowyService
  {
    private readonly IWarehouseDocumentRepository _warehouseDocumentRepository;
    private readonly ITimeProvider _timeProvider;

    public DokumentMagazynowyService(
        IWarehouseDocumentRepository warehouseDocumentRepository,
        ITimeProvider timeProvider)
    {
      _warehouseDocumentRepository = warehouseDocumentRepository;
      _timeProvider = timeProvider;
    }

    /// <summary>
    /// The route text is set in both cases; the slot is inserted if the document has none and
    /// updated otherwise, so repeated calls are allowed.
    /// </summary>
    public void EdytujDostawe(int dokumentMagazynowyId, string dostawa, int dostawaId, int trasaId)
    {
      _warehouseDocumentRepository.UstawTraseDoKontrahenta(dokumentMagazynowyId, dostawa);

      if (!_warehouseDocumentRepository.CzyIstniejeDostawaDlaRezerwacji(dokumentMagazynowyId))
      {
        _warehouseDocumentRepository.DodajWybranyTerminDostawy(dokumentMagazynowyId, dostawaId, trasaId);
      }
      else
      {
        _warehouseDocumentRepository.ZaktualizujKonkretnyTerminDostawy(dokumentMagazynowyId, dostawaId, trasaId);
      }
    }

    public void ZaktualizujInformacjeDotyczaceOdbioruOsobistego(int dokumentMagazynowyId, bool czyUstawicOdbiorOsobisty)
    {
      // Turning personal pickup on sets the flag and a fixed route text, and removes any delivery
      // slot.
      if (czyUstawicOdbiorOsobisty)
      {
        _warehouseDocumentRepository.UstawZnacznikOdbioruOsobistego(dokumentMagazynowyId, true);
        _warehouseDocumentRepository.UstawTraseDoKontrahenta(dokumentMagazynowyId, "Odbiór osobisty");
        _warehouseDocumentRepository.UsunKonkretnyTerminDostawy(dokumentMagazynowyId);
      }
      else
      {
        // Turning it off clears the flag and sets the route text to null, but does not add a slot
        // back.
        _warehouseDocumentRepository.UstawZnacznikOdbioruOsobistego(dokumentMagazynowyId, false);
        _warehouseDocumentRepository.UstawTraseDoKontrahenta(dokumentMagazynowyId, null);
      }
    }

    public int StworzDokumentMagazynowy(char rodzaj, char status, string numerDokumentu, string uwagi,
        char drukowanieUwag, int uzytkownikId, decimal kurs, int kontrahentId, decimal netto, decimal vat,
        int nr_waluty, int nr_magazynu, string nr_dok_powiazanego, int id_tabeli_kursu, string nr_zlecenia,
        char docelowo, char dok_sprzedazy, decimal skonto, int filiaId, string nr_fakt_dostawcy, ZnacznikDokMag znacznik,
        char zbiorcze_wydanie, string sposob_przelicz, string trasaOdbior, string external_id = null)
    {
      // One timestamp is taken so that the document row and its audit entry carry the same time.
      var now = _timeProvider.Now();

      var dokId = _warehouseDocumentRepository.Dodaj(rodzaj, status, numerDokumentu, uwagi, drukowanieUwag,
          uzytkownikId, kurs, kontrahentId, netto, vat, nr_waluty,
          nr_magazynu, nr_dok_powiazanego, id_tabeli_kursu, nr_zlecenia,
          docelowo, dok_sprzedazy, skonto, filiaId, nr_fakt_dostawcy, znacznik, zbiorcze_wydanie, sposob_przelicz, trasaOdbior, now, external_id);

      _warehouseDocumentRepository.ZapiszAudyt(uzytkownikId, now, numerDokumentu, dokId);

      // Default annotations are written only for documents of kind 'W'.
      if (rodzaj == 'W')
      {
        _warehouseDocumentRepository.ZapiszDomyslneAdnotacje(dokId);
      }

      return dokId;
    }

    public void PrzypiszNajblizszaDostawe(int kontrahentId, int dokumentMagazynowyId)
    {
      // An existing slot is removed first, so a contractor with no routes ends up with no slot and
      // an empty route text.
      if (_warehouseDocumentRepository.CzyIstniejeDostawaDlaRezerwacji(dokumentMagazynowyId))
      {
        DeleteDeliveryForBooking(dokumentMagazynowyId);
        
      }

      // Takes the first route that SVTrasyDostawy returns for the contractor; SVTrasyDostawy and
      // FormaterTras are created here, not injected.
      var trasaDostawy = new SVTrasyDostawy().ZwrocTrasyKontrahenta(kontrahentId).FirstOrDefault();
      if (trasaDostawy == null) return;

      var opisjSlotuDostawy = new FormaterTras().Formatuj(trasaDostawy);

      _warehouseDocumentRepository.DodajWybranyTerminDostawy(dokumentMagazynowyId, trasaDostawy.DeliveryId, trasaDostawy.RouteId);
      _warehouseDocumentRepository.UstawTraseDoKontrahenta(dokumentMagazynowyId, opisjSlotuDostawy);
    }

    /// <summary>
    /// Clears the route text to an empty string, whereas switching personal pickup off clears it to
    /// null.
    /// </summary>
    private void DeleteDeliveryForBooking(int dokumentMagazynowyId)
    {
      _warehouseDocumentRepository.UsunKonkretnyTerminDostawy(dokumentMagazynowyId);
      _warehouseDocumentRepository.UstawTraseDoKontrahenta(dokumentMagazynowyId, "");
    }

    /// <summary>
    /// Copies the reservation's delivery and route ids to the WZ document; nothing is added if the
    /// reservation has none, and the route text is not copied.
    /// </summary>
    public void StworzDostaweDlaWzNaPodstawieRz(int rezerwacjaId, int wzId)
    {
      var rzDostawa = _warehouseDocumentRepository.PobierzTerminDostawy(rezerwacjaId);

      if (rzDostawa != null)
      {
        _warehouseDocumentRepository.DodajWybranyTerminDostawy(wzId, rzDostawa.DostawaId, rzDostawa.TrasaId);
      }
    }

    /// <summary>
    /// Unlike EdytujDostawe, this refuses to overwrite: an existing slot raises
    /// FailedToAssignDeliveryToWarehouseDocumentException.
    /// </summary>
    public void PrzypiszWybranyTerminDostawy(int dokumentMagazynowyId, int dostawaId, int trasaId)
    {
      if (_warehouseDocumentRepository.CzyIstniejeDostawaDlaRezerwacji(dokumentMagazynowyId))
      {
        throw new FailedToAssignDeliveryToWarehouseDocumentException(dokumentMagazynowyId);
      }
      _warehouseDocumentRepository.DodajWybranyTerminDostawy(dokumentMagazynowyId, dostawaId, trasaId);
    }
  }
}
