/*
 * Writes article base prices in three ways: directly for one article, per delivery-note position
 * into pozycja_dostawa_cena_bazowa, and from a delivery note onto the articles on its positions.
 * Each method opens and disposes its own connection from SVDBManager. The delivery-note path
 * therefore runs its two updates as separate statements on separate connections.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.BasePrice;
using SelroTro.Ogolne.Dto.CenaBazowa;
using SelroTro.Ogolne.ValueObjects.Artykuly;

namespace SelroTro.MotoDB.BasePrice
{
    public class BasePriceCommandRepository : SVDBManager, IBasePriceCommandRepository
    {
        public void SetArticleBasePrice(int articleId, decimal basePrice)
        {
            using (var conn = OpenConnection())
            {
                var query = @"update mbiz.artykul set cena_bazowa = :basePrice where art_id = :artId";
                conn.Execute(query, new { basePrice = basePrice, artId = articleId });
            }
        }

        public void SetArticleBasePriceFromDeliveryNotePosition(int deliveryNoteId)
        {
            using (var conn = OpenConnection())
            {
                var query = @"WITH bazowa_z_dostaw AS 
								(SELECT art_id , doksp_id, cena_bazowa FROM pozycja_dostawa_cena_bazowa 
									where doksp_id = :dokspId)
									update mbiz.artykul a
										set cena_bazowa = bazowa_z_dostaw.cena_bazowa
									from bazowa_z_dostaw
									where a.art_id = bazowa_z_dostaw.art_id";

                conn.Execute(query, new { dokspId = deliveryNoteId });
            }

            // Runs after the explicit-price update. Articles on the note's positions that have no
            // row in pozycja_dostawa_cena_bazowa get the position price (cena) as their base price
            // instead.
            SetArticleBasePriceFromDeliveryNotePositionPuchasePrice(deliveryNoteId);
        }

        // Cena bazowa liczona jak cena zakupu
        private void SetArticleBasePriceFromDeliveryNotePositionPuchasePrice(int deliveryNoteId)
        {
            using (var conn = OpenConnection())
            {
                // The NOT IN subquery skips articles that already have an explicit base price for
                // this note, so this update never overwrites what the first update wrote.
                var query = @"WITH bazowa_z_dostaw_z_ceny_zakupu AS
										(SELECT art_id, doksp_id, cena FROM pozycja WHERE doksp_id = :dokspId 
										AND
										art_id NOT IN ( SELECT art_id FROM pozycja_dostawa_cena_bazowa WHERE doksp_id = :dokspId))	
									UPDATE mbiz.artykul a
									SET cena_bazowa = bazowa_z_dostaw_z_ceny_zakupu.cena
									FROM bazowa_z_dostaw_z_ceny_zakupu
									WHERE a.art_id = bazowa_z_dostaw_z_ceny_zakupu.art_id";

                conn.Execute(query, new { dokspId = deliveryNoteId });
            }
        }

        public void SetDeliveryNotePositionBasePrice(DeliveryPositionBasePriceDto deliveryPositionBasePriceDto)
        {
            using (var conn = OpenConnection())
            {
                // Upsert keyed by the dostawa_cena_bazowa_pk constraint: a second call for the
                // same key overwrites the stored price instead of failing.
                var query = @"insert into mbiz.pozycja_dostawa_cena_bazowa  (cena_bazowa,art_id , doksp_id) values (:basePrice, :articleId, :deliveryNoteId)
								ON CONFLICT ON CONSTRAINT dostawa_cena_bazowa_pk
									do update set cena_bazowa = :basePrice";

                conn.Execute(query, new
                {
                    basePrice = deliveryPositionBasePriceDto.BasePrice,
                    deliveryNoteId = deliveryPositionBasePriceDto.DeliveryNoteId,
                    articleId = deliveryPositionBasePriceDto.ArticleId
                });
            }
        }
    }
}
