/*
 * Reads confirmed goods-issue sale documents of one depot, and their entries, issued within a date
 * range. Both queries take the same ExportJpkMagQuery and bind the same five parameters, so the
 * document list and the entry list cover the same documents and can be matched by document number.
 * A document belongs to the depot when any of its entries is tied to a dokument_mag with that
 * nr_magazynu.
 */
using Dapper;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Abstractions;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Dto;
using ProfiBiznesRynkowy.Integrations.Jpk.Definitions.Queries;
using System.Collections.Generic;
using System.Data;
using SelroTro.Ogolne.Extensions;
using SelroTro.Ogolne.Consts;

namespace SelroTro.MotoDB.Exports.Accounting.Jpk.JpkDepot
{
    public class JpkDepotGoodsIssueRepository : IJpkDepotGoodsIssueRepository
    {
        /// <summary>
        /// Dapper opens this connection for each query if it is closed and closes it again, so the
        /// repository never opens or disposes it.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public JpkDepotGoodsIssueRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public IEnumerable<DepotDocumentDto> QueryDocuments(ExportJpkMagQuery query)
        {
            // The join through pozycja gives one row per entry, so GROUP BY over the four selected
            // columns folds them back into one row per document. For example, a document with
            // three entries in the depot yields one row, not three. NetWorth is the document's own
            // netto, not a sum over the depot's entries. DATE() on both sides makes the range
            // inclusive by whole day, so a dateTo that carries a time of day still takes every
            // document issued that day.
            var sql = @"
            select
	            ds.numer as Number,
                ds.data_wystawienia as IssueDate,
                ds.data_transakcji as InvoiceDate,
                ds.netto as NetWorth
            from dokument_sp ds
            join pozycja p on ds.doksp_id = p.doksp_id
            join dokument_mag dm on p.dokmag_id = dm.dokmag_id
            where ds.rodzaj = :goodsIssueDocumentType
                and ds.status = :documentStatus
                and dm.nr_magazynu = :depotId
                and DATE(ds.data_wystawienia) >= DATE(:dateFrom)
                and DATE(ds.data_wystawienia) <= DATE(:dateTo)
            GROUP BY ds.numer, ds.data_wystawienia, ds.data_transakcji, ds.netto
            ORDER BY ds.data_wystawienia";

            // Document type and status are passed as their ToDbString forms. Dapper binds each
            // property of the anonymous object to the placeholder of the same name.
            return _dbConnection.Query<DepotDocumentDto>(sql, new
                {
                    dateFrom = query.DateFrom,
                    dateTo = query.DateTo,
                    depotId = query.DepotId,
                    goodsIssueDocumentType = DocumentType.GoodsIssue.ToDbString(),
                    documentStatus = DocumentStatus.Confirmed.ToDbString()
                }
            );
        }

        public IEnumerable<DepotDocumentEntryDto> QueryDocumentEntries(ExportJpkMagQuery query)
        {
            // Returns one row per entry with no grouping, so DocumentNumber repeats for each entry
            // of a document. EntryTitle uses the name changed on the entry and falls back to the
            // article name when zmieniona_nazwa is null. The inner joins to artykul and
            // s_jednostka_miary drop any entry whose article or unit row is missing.
            var sql = @"
            select 
 	            ds.numer as DocumentNumber,
 	            COALESCE(p.zmieniona_nazwa, a.nazwa) as EntryTitle,
 	            p.ilosc as Quantity,
 	            s_mu.oznaczenie as Unit,
 	            p.cena as NetUnitPrice
            from pozycja p
            join dokument_sp ds on p.doksp_id = ds.doksp_id
            join dokument_mag dm on p.dokmag_id = dm.dokmag_id
            join artykul a on p.art_id = a.art_id
            join s_jednostka_miary s_mu on a.nr_jednostki_miary = s_mu.nr_jednostki_miary
            where ds.rodzaj = :goodsIssueDocumentType
                and ds.status = :documentStatus
                and dm.nr_magazynu = :depotId
                and DATE(ds.data_wystawienia) >= DATE(:dateFrom)
                and DATE(ds.data_wystawienia) <= DATE(:dateTo)
            order by ds.data_wystawienia";

            return _dbConnection.Query<DepotDocumentEntryDto>(sql, new
                {
                    dateFrom = query.DateFrom,
                    dateTo = query.DateTo,
                    depotId = query.DepotId,
                    goodsIssueDocumentType = DocumentType.GoodsIssue.ToDbString(),
                    documentStatus = DocumentStatus.Confirmed.ToDbString()
                }
            );
        }
    }
}
