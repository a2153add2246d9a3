/*
 * Reads a sale line's source, as a DTO or as the source document's number, and the kind of a
 * delivery line; it also writes and cancels links between sale and receipt lines.
 */
using System.Collections.Generic;
using SelroTro.Ogolne.Abstractions.Sprzedaz.Enums;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Dto.Sprzedaz;

namespace SelroTro.Ogolne.Abstractions.Sprzedaz
{
    /// <summary>Links sale lines to the goods-receipt lines they are sold from.</summary>
    public interface IZrodloSprzedazyPozycjiRepozytorium
    {
        RodzajZrodlaSprzedazy ZwrocRodzajZrodlaSprzedazy(int pozycjaDostawyId);
        ZrodloSprzedazyPozycjiDto ZwrocZrodloSprzedazyPozycji(int pozycjaId);
        string ZwrocNumerDokumentuZrodlaSprzedazyPozycji(int idPozycji);
        void PowiazPozycjeZDostawa(int poz_id, decimal ilosc, int poz_id_pz);
        /// <summary>
        /// The cancel call names no receipt line, so it undoes a link by sale line and quantity
        /// only.
        /// </summary>
        void AnulujPowiazaniePozycjiZDostawa(int poz_id, decimal ilosc);
        /// <summary>
        /// Besides depot, article, line and quantity, it takes composite, preassigned-delivery and
        /// regenerated-article data and the receipt document types to look in.
        /// </summary>
        void AssignSourceOfSale(int depotId, int articleId, int entryId, decimal quantity, int compositeId, int assignedDeliveryEntryId, int regeneratedArticleId, int regeneratedArticleEntryId, decimal regeneratedArticleEntryQuantity, IEnumerable<DocumentType> goodReceiptDocumentTypes);
    }
}
