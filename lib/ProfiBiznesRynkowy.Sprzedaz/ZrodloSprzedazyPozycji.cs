using ProfiBiznesRynkowy.Sprzedaz.GoodReceiptEntryLocks.Services;
using SelroTro.Ogolne.Abstractions.Sprzedaz;
using SelroTro.Ogolne.Consts;

namespace ProfiBiznesRynkowy.Sprzedaz
{
    /// <summary>Sale sources of one issuing line: which goods-receipt lines its quantity is taken from.</summary>
    public class ZrodloSprzedazyPozycji
    {
        /// <summary>Regular (non-consignment) goods receipts: supplier delivery, internal receipt, receipt from WDR, service delivery.</summary>
        private static readonly DocumentType[] PrzyjeciaZwykle = { DocumentType.GzDostawa, DocumentType.GzPrzychodWewnętrzny, DocumentType.GzPrzyjecieWdr, DocumentType.GrSl };

        private readonly int _pozycjaId;
        private readonly IZrodloSprzedazyPozycjiRepozytorium _repozytorium;
        private readonly ILockReleaseService _lockReleaseService;

        public ZrodloSprzedazyPozycji(int pozycjaId, IZrodloSprzedazyPozycjiRepozytorium repozytorium, ILockReleaseService lockReleaseService)
        {
            _pozycjaId = pozycjaId;
            _repozytorium = repozytorium;
            _lockReleaseService = lockReleaseService;
        }

        /// <summary>Takes the quantity from consignment receipts ('(') of the warehouse only.</summary>
        public void AssignOnlyCommission(int nrMagazynu, int regeneracjaArtId, int regeneracjaPozId, decimal ilosc)
        {
            Assign(nrMagazynu, regeneracjaArtId, regeneracjaPozId, ilosc, Consts.GoodReceiptDocumentTypes.CommissionOnly);
        }

        /// <summary>Takes the quantity from regular (non-consignment) receipts of the warehouse only.</summary>
        public void AssignNonCommission(int nrMagazynu, int regeneracjaArtId, int regeneracjaPozId, decimal ilosc)
        {
            Assign(nrMagazynu, regeneracjaArtId, regeneracjaPozId, ilosc, PrzyjeciaZwykle);
        }

        /// <summary>
        /// Moves the line's link to the given supplier-delivery line (null: only unlinks): the old link and its lock are
        /// released, the new delivery (which must be a supplier or service delivery) is linked for the line's quantity.
        /// </summary>
        public void UpdateSupplierDeliveryAssociatedWithEntry(int? pozycjaDostawyId)
        {
            var pozycja = _repozytorium.ZwrocZrodloSprzedazyPozycji(_pozycjaId);
            if (pozycja == null)
                throw new System.InvalidOperationException($"Nie znaleziono pozycji [{_pozycjaId}]");
            if (pozycja.poz_id_pz == pozycjaDostawyId) return;
            if (pozycjaDostawyId.HasValue) _repozytorium.ZwrocRodzajZrodlaSprzedazy(pozycjaDostawyId.Value);
            if (pozycja.poz_id_pz.HasValue) _repozytorium.AnulujPowiazaniePozycjiZDostawa(_pozycjaId, pozycja.ilosc);
            if (pozycjaDostawyId.HasValue) _repozytorium.PowiazPozycjeZDostawa(_pozycjaId, pozycja.ilosc, pozycjaDostawyId.Value);
        }

        private void Assign(int nrMagazynu, int regeneracjaArtId, int regeneracjaPozId, decimal ilosc, System.Collections.Generic.IEnumerable<DocumentType> rodzaje)
        {
            var pozycja = _repozytorium.ZwrocZrodloSprzedazyPozycji(_pozycjaId);
            if (pozycja == null)
                throw new System.InvalidOperationException($"Nie znaleziono pozycji [{_pozycjaId}]");
            // the line now takes the stock itself, so what it held locked on the receipts is freed first
            _lockReleaseService.ReleaseLock(_pozycjaId, ilosc, Definitions.GoodReceiptEntryLocks.Dto.GoodReceiptEntryLockEventType.Unlock);
            _repozytorium.AssignSourceOfSale(nrMagazynu, pozycja.art_id, _pozycjaId, ilosc, 0, 0, regeneracjaArtId, regeneracjaPozId, regeneracjaPozId > 0 ? ilosc : 0, rodzaje);
        }
    }
}
