/*
 * Decides with Dapper queries whether a position may be released from a depot. CanRelease says yes
 * when the feature is off or the position needs no stock check; otherwise it checks whether the
 * position was scanned from a location with komis = 'N'. QueryCanReleaseEntry sums the scanned
 * quantity for the position's article in that depot, and when that sum is non-zero,
 * CanReleaseRegular compares it with the free stock on open positions of selected document kinds.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroTro.Ogolne.Consts;
using SelroTro.Ogolne.Extensions;
using Dapper;

namespace SelroTro.MotoDB.Utilities
{
  public class EntryChecker
  {
    private readonly IDbConnection _dbConnection;

    public EntryChecker(IDbConnection dbConnection)
    {
      _dbConnection = dbConnection;
    }

    public bool CanRelease(int entryId, int depotId)
    {
      // With the feature off, every position may be released; the flag is read on each call.
      if (!EntryCheckerFeature.IsActive)
      {
        return true;
      }

      // True when the position is linked through poz_id_pz, has a pozycja_zrodlo row, or its
      // article kind is Z or U; such positions skip the stock check.
      var selectPelnaPozycja = @"select exists(select true
                                                     from pozycja p 
                                                     left outer join pozycja_zrodlo pzr using(poz_id)
                                                     left outer join artykul a 
                                                        on a.art_id = p.art_id 
                                                     where (p.poz_id = :entryId and p.poz_id_pz is not null) or pzr.poz_id = :entryId or (p.poz_id = :entryId and a.rodzaj in ('Z','U')))";
      if (_dbConnection.QuerySingleOrDefault<bool>(selectPelnaPozycja, new { entryId }))
      {
        return true;
      }

      // This only changes which document kinds count as stock later on.
      var releasedFromRegularLocation = _dbConnection.QuerySingleOrDefault<bool>(
          @"select exists (select true
                  from wydanie_wz_poz_term_skan w
                    join s_lokalizacja sl
                        on sl.lokalizacja_id = w.lokalizacja_id 
                        and sl.komis = 'N'
                  where w.poz_id = :entryId)",
          new { entryId });

      return QueryCanReleaseEntry(entryId, depotId, releasedFromRegularLocation);

    }

    private bool QueryCanReleaseEntry(int entryId, int depotId, bool wasReleasedFromRegularLocation)
    {
      // Sums the scans over all non-cancelled positions of the same article in this depot that
      // have neither poz_id_pz nor a source row, not just over this position.
      var entryQuantityTotalCountQuery = @"
                                        select sum(skan.ilosc)
                                               
                                            from pozycja p
                                            
                                            join wydanie_wz_poz_term_skan skan
                                                on skan.poz_id = p.poz_id
                                            
                                            left outer join pozycja_zrodlo pzr
                                                on pzr.poz_id = p.poz_id

                                            where 
                                                p.art_id = (select art_id from pozycja where poz_id = :entryId)
                                                and p.nr_magazynu_poz = :depotId
                                                and p.poz_id_pz is null
                                                and pzr.pozzr_id IS NULL
                                                and p.status <> :cancelledEntry";

      var goodsReceiptTypes = new List<DocumentType>() { DocumentType.Mieszany, DocumentType.BrakTransCiagla_Wyrzut, DocumentType.BrakTransCiagla_Produkcja, DocumentType.FakturaWnetrzna, DocumentType.Wydania};

      // For positions scanned from such a location, stock on Wydania documents no longer counts.
      if (wasReleasedFromRegularLocation)
      {
        goodsReceiptTypes.Remove(DocumentType.Wydania);
      }

      var quantityToRelease =
          _dbConnection.QuerySingleOrDefault<decimal?>(entryQuantityTotalCountQuery,
              new { entryId, depotId, cancelledEntry = EntryStatus.ANULOWANA.ToDbString() }) ?? 0M;

      // With no rows the sum is null and is taken as 0; with nothing scanned, the position can be
      // released.
      if (quantityToRelease == 0)
      {
        return true;
      }

      return CanReleaseRegular(entryId, depotId, goodsReceiptTypes.ToArray(), quantityToRelease);
    }

    private bool CanReleaseRegular(int entryId, int depotId, DocumentType[] goodsReceiptTypes,
        decimal quantityToRelease)
    {
      // Free stock is ilosc_na_stanie (null as 0) minus ilosc_na_stanie_blokada on positions with
      // status O; e.g. to release 5 with rows 3-0 and 4-1, the sum 6 >= 5 gives true.
      var queryGoodReceiptByDocumentType =
          $@"select sum(COALESCE(ilosc_na_stanie,0) - ilosc_na_stanie_blokada) >= :quantityToRelease
                                 from pozycja p
                                 join dokument_mag dm on p.dokmag_id = dm.dokmag_id
                                 where dm.rodzaj in :goodsReceiptTypes 
                                     and p.status='{'O'}' 
                                     and art_id = (select art_id from pozycja where poz_id = :entryId)
                                     and nr_magazynu_poz=:depotId";

      // No matching rows give a null comparison, which GetValueOrDefault turns into false; the
      // kinds are sent as their database strings for the IN list.
      return _dbConnection.QuerySingleOrDefault<bool?>(queryGoodReceiptByDocumentType,
          new
          {
            entryId,
            depotId,
            goodsReceiptTypes = goodsReceiptTypes.Select(x => x.ToDbString()),
            quantityToRelease
          }).GetValueOrDefault();
    }
  }
}
