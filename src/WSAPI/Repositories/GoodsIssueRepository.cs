/*
 * Reads goods issue documents and their lines through a connection that the caller opens and
 * disposes; this class only stores it. Column aliases match the DTO property names so Dapper can
 * map each row.
 */
using Dapper;
using SelroTro.MotoDB.WSAPI.Models;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.WSAPI.Repositories
{
    public class GoodsIssueRepository : IGoodsIssueRepository
    {
        private readonly IDbConnection _dbConnection;

        public GoodsIssueRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns one contractor's headers of kind 'W' that are not in status 'S' and have no log
        /// row at all, whatever its status. Only documents issued on or after the contractor's
        /// pobieranie_faktur_data qualify. Both sides are cut to dates, so a document issued later
        /// on that same day still passes, and a null contractor date excludes every document.
        /// </summary>
        public GoodsIssueHeaderDto[] GetGoodsIssue(int contractorId)
        {
            var query = @"select dokmag_id as ID,
                                    numer as Number, 
                                    data_wystawienia as IssueDate,
                                    netto as NetWorth,
                                    vat as VatWorth,
                                    dm.uwagi as Notes
                            from mbiz.dokument_mag dm
                                join mbiz.kontrahent k on k.kontr_id = dm.kontr_id
                                where rodzaj = 'W'
                                and status <> 'S'
                                and dokmag_id not in (select dokmag_id from mbiz.dokument_mag_pobrane)
                                and DATE(dm.data_wystawienia) >= DATE(k.pobieranie_faktur_data)
                                and k.kontr_id = :kid";

            return _dbConnection.Query<GoodsIssueHeaderDto>(query, new { kid = contractorId }).ToArray();
        }

        public GoodsIssueEntryDto[] GetGoodsIssueEntries(int goodsIssueId)
        {
            // The status and id filters sit in the last join's on clause. With inner joins they
            // act like a where clause, but turning that join into an outer join would change which
            // rows come back.
            var query = @"select a.nr_cyvedor as ArticleNumber, 
                                    a.nazwa as ArticleName,
                                    jm.oznaczenie as Unit,
                                    p.cena as NetPrice,
                                    vat.procent_vat as PercentVat,
                                    p.ilosc as Quantity
                            from mbiz.dokument_mag dm 
                            join mbiz.pozycja p on dm.dokmag_id = p.dokmag_id
                            join mbiz.artykul a on p.art_id = a.art_id
                            join mbiz.s_jednostka_miary jm on jm.nr_jednostki_miary = a.nr_jednostki_miary 
                            join mbiz.s_stawka_vat vat on p.nr_stawki_vat = vat.nr_stawki_vat
                            and p.status <> 'S'
                            and dm.dokmag_id = :dokID";

            return _dbConnection.Query<GoodsIssueEntryDto>(query, new { dokID = goodsIssueId }).ToArray();
        }        
    }
}
