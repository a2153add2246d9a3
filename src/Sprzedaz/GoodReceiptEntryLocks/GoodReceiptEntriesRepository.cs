using Dapper;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Consts;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Dto;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Repositories;
using ProfiBiznesRynkowy.Sprzedaz.Definitions.GoodReceiptEntryLocks.Rules;
using System.Collections.Generic;
using System.Data;

namespace SelroTro.MotoDB.Sprzedaz.GoodReceiptEntryLocks
{
    /// <summary>
    /// Represents the database repository which stores and supply the <see cref="GoodReceiptEntryDto"/> data.
    /// </summary>
    /// <seealso cref="IGoodReceiptEntryReposistory" />
    internal class GoodReceiptEntriesRepository : IGoodReceiptEntryReposistory
    {
        /// <summary>
        /// Fixed at construction; every FIFO query on this instance is limited to this one depot.
        /// </summary>
        private readonly int _depotId;
        private readonly IEnumerable<DocumentType> _goodReceiptDocumentTypes;
        private readonly IDbConnection _dbConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="GoodReceiptEntriesRepository" /> class.
        /// </summary>
        /// <param name="depotId">The depot identifier.</param>
        /// <param name="goodReceiptDocumentTypes">The good receipt document types.</param>
        /// <param name="dbConnection">The database connection</param>
        public GoodReceiptEntriesRepository(int depotId, IEnumerable<DocumentType> goodReceiptDocumentTypes, IDbConnection dbConnection)
        {
            _depotId = depotId;
            _goodReceiptDocumentTypes = goodReceiptDocumentTypes;
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Queries the good receipt entries by first in first out rule.
        /// </summary>
        /// <param name="articleId">The article identifier for which receipt entries are queried.</param>
        /// <returns>
        /// Good receipt entries sorted by the fist in first out rule.
        /// </returns>
        /// <seealso cref="FifoRule" />
        public IEnumerable<GoodReceiptEntryDto> QueryGoodReceiptEntriesByFifo(int articleId)
        {
            // Only lots of the receipt document types, in original status, with stock above their
            // locked part are returned. They come oldest document date first, and entry id breaks
            // ties so the order is stable for lots issued on the same day.
            const string statment = @"select 
poz_id As EntryId
, ilosc_na_stanie - ilosc_na_stanie_blokada As AvailableQuantity
    from 
  pozycja p
, dokument_mag dm
	where dm.dokmag_id = p.dokmag_id
      and rodzaj in :goodReceiptDocumentTypes
      and p.status = :entryStatusOriginal
      and art_id = :articleId
	  and ilosc_na_stanie - ilosc_na_stanie_blokada > 0	
      and nr_magazynu_poz = :depotId
order by dm.data_wystawienia,
p.poz_id";

            // The type list and status go through ToDbString so they match the stored codes; an
            // empty sequence means the article has no free lot in this depot.
            return _dbConnection.Query<GoodReceiptEntryDto>(
                statment,
                param: new
                {
                    goodReceiptDocumentTypes = _goodReceiptDocumentTypes.ToDbString(),
                    entryStatusOriginal = EntryStatus.Original.ToDbString(),
                    articleId = articleId,
                    depotId = _depotId
                });
        }
    }
}
