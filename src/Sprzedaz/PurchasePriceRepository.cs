/*
 * Answers purchase-price questions about warehouse entries with SQL run through Dapper on the
 * injected connection. Both entry queries share one fallback chain and take the first available of
 * these: a price built from the entry's source allocations in pozycja_zrodlo, the price of the
 * receipt entry referenced by poz_id_pz, the entry's non-zero average purchase price, the
 * warehouse FIFO price, and finally 0. Receipt prices are converted with the document rate kurs
 * and rounded to two decimals. The average queries either delegate to SVRaport or compute a
 * quantity-weighted mean over all entries of an article.
 */
using System.Data;
using Dapper;
using SelroTro.Ogolne.Abstractions.Sprzedaz;

namespace SelroTro.MotoDB.Sprzedaz
{
    public class PurchasePriceRepository : IPurchasePriceRepository
    {
        private readonly IDbConnection _dbConnection;

        public PurchasePriceRepository( IDbConnection dbConnection )
        {
            this._dbConnection = dbConnection;
        }

        /// <summary>
        /// Returns a unit price. The first CTE weights each source receipt's converted price by the
        /// allocated quantity and divides by the entry's quantity, and it applies only to entries
        /// with a positive quantity. Example: 2 units at 10 and 3 units at 12, both with kurs 1, on
        /// an entry of 5 give (20+36)/5 = 11.20. An average price of 0 becomes null, so the chain
        /// moves on to the FIFO price. The inner join on magazyn requires a warehouse row for the
        /// entry's article and warehouse number.
        /// </summary>
        public decimal QueryEntryPurchasePrice( int entryId )
        {
            var sql = @"with entry_source_of_sale_price as(
	                select
		                poz.poz_id,
		                round( sum( pz.cena * dm.kurs * pzr.ilosc )/ poz.ilosc, 2 ) as source_of_sale_price
	                from
		                pozycja pz,
		                pozycja_zrodlo pzr,
		                dokument_mag dm,
		                pozycja poz
	                where
		                pz.poz_id = pzr.pz_id
		                and dm.dokmag_id = pz.dokmag_id
		                and poz.poz_id = pzr.poz_id
                        and poz.ilosc > 0
                        and poz.poz_id = :entryId
	                group by
		                poz.poz_id,
		                poz.ilosc
                ),
                entry_delivery_price as(
	                select
		                poz.poz_id,
		                round(pz.cena * dm.kurs, 2) as delivery_source_price
	                from
		                pozycja pz
                        join dokument_mag dm
                            on pz.dokmag_id = dm.dokmag_id,
		                pozycja poz
	                where
		                pz.poz_id = poz.poz_id_pz
                        and poz.poz_id = :entryId
                ) select
	                coalesce(
		                ss.source_of_sale_price,
		                edp.delivery_source_price,
                        case WHEN p.srednia_cena_zakupu = 0 then null else p.srednia_cena_zakupu END,
		                m.cena_zakupu_fifo,
                        0
	                ) as purchase_price
                from
	                pozycja p
                join magazyn m on
	                p.art_id = m.art_id
	                and p.nr_magazynu_poz = m.nr_magazynu
                left join entry_source_of_sale_price ss on
	                p.poz_id = ss.poz_id
                left join entry_delivery_price edp on
	                p.poz_id = edp.poz_id
                where p.poz_id = :entryId";

            return _dbConnection.ExecuteScalar<decimal>( sql, new { entryId = entryId } );
        }

        /// <summary>
        /// Same query as QueryEntryPurchasePrice, except the source-allocation branch is not
        /// divided by the entry's quantity. With the example above it yields 56.00, the total value
        /// of the sourced quantity. The other fallbacks are unchanged.
        /// </summary>
        public decimal QueryPositionPurchasePrice( int entryId )
        {
            var sql = @"with entry_source_of_sale_price as(
	                select
		                poz.poz_id,
		                round( sum( pz.cena * dm.kurs * pzr.ilosc ), 2 ) as source_of_sale_price
	                from
		                pozycja pz,
		                pozycja_zrodlo pzr,
		                dokument_mag dm,
		                pozycja poz
	                where
		                pz.poz_id = pzr.pz_id
		                and dm.dokmag_id = pz.dokmag_id
		                and poz.poz_id = pzr.poz_id
                        and poz.ilosc > 0
                        and poz.poz_id = :entryId
	                group by
		                poz.poz_id,
		                poz.ilosc
                ),
                entry_delivery_price as(
	                select
		                poz.poz_id,
		                round(pz.cena * dm.kurs, 2) as delivery_source_price
	                from
		                pozycja pz
                        join dokument_mag dm
                            on pz.dokmag_id = dm.dokmag_id,
		                pozycja poz
	                where
		                pz.poz_id = poz.poz_id_pz
                        and poz.poz_id = :entryId
                ) select
	                coalesce(
		                ss.source_of_sale_price,
		                edp.delivery_source_price,
                        case WHEN p.srednia_cena_zakupu = 0 then null else p.srednia_cena_zakupu END,
		                m.cena_zakupu_fifo,
                        0
	                ) as purchase_price
                from
	                pozycja p
                join magazyn m on
	                p.art_id = m.art_id
	                and p.nr_magazynu_poz = m.nr_magazynu
                left join entry_source_of_sale_price ss on
	                p.poz_id = ss.poz_id
                left join entry_delivery_price edp on
	                p.poz_id = edp.poz_id
                where p.poz_id = :entryId";

            return _dbConnection.ExecuteScalar<decimal>( sql, new { entryId = entryId } );
        }

        /// <summary>
        /// Returns only the receipt entry's own price converted by its document rate, with no
        /// fallbacks. Example: cena 12.50 and kurs 4.20 give 52.50.
        /// </summary>
        public decimal QueryForGoodsReceiptEntry( int goodsReceiptEntryId )
        {
            var sql = @"select round(pz.cena * dm.kurs, 2) as goods_receipt_entry_price
	            from
		            pozycja pz
                join dokument_mag dm
                    on pz.dokmag_id = dm.dokmag_id
                where pz.poz_id=:goodsReceiptEntryId";
            return _dbConnection.ExecuteScalar<decimal>( sql, new { goodsReceiptEntryId = goodsReceiptEntryId } );
        }

        /// <summary>
        /// Creates a new SVRaport on each call and passes it this repository's connection and the
        /// flag unchanged.
        /// </summary>
        public decimal QueryAverageForEntry( int entryId, bool shouldCheckAverage )
        {
            var sv = new SVRaport();
            return sv.GetPurchasePriceFor( entryId, shouldCheckAverage, _dbConnection );
        }

        /// <summary>
        /// Computes the quantity-weighted mean of cena over every entry of the article, without
        /// applying the document rate kurs. Example: 2 at 10 and 3 at 20 give (20+60)/5 = 16. The
        /// join to dokument_mag only requires each entry to belong to an existing document.
        /// </summary>
        public decimal QueryAverageForArticle( int articleId )
        {
            return _dbConnection.QuerySingleOrDefault<decimal>(
                @"select sum(p.cena * p.ilosc) / sum(p.ilosc) 
                                                          from pozycja p 
                                                          join dokument_mag using(dokmag_id)
                                                          where p.art_id = :articleId", new { articleId = articleId }
            );
        }
    }
}
