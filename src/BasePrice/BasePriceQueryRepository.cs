using Dapper;
using SelroTro.Ogolne.Dto.CenaBazowa;
using SelroTro.Ogolne.ValueObjects.Artykuly;
using System.Collections.Generic;

namespace SelroTro.MotoDB.BasePrice
{
    public class BasePriceQueryRepository : SVDBManager
    {
        public IEnumerable<DeliveryPositionBasePriceDto> GetAllBasePriceFromDeliveryNote(int deliveryNoteId)
        {
            var query = @"select art_id as ArticleId,
								  cena_bazowa as BasePrice,
								  doksp_id as DeliveryNoteId	
						from mbiz.pozycja_dostawa_cena_bazowa 
						where doksp_id = :deliveryNoteId";

            using (var conn = OpenConnection())
            {
                // Query is buffered by default in Dapper, so the results are already read when the
                // connection is disposed.
                return conn.Query<DeliveryPositionBasePriceDto>(query, new { deliveryNoteId });
            }
        }

        public decimal GetBasePrice(int articleId)
        {
            var query = @"select cena_bazowa from mbiz.artykul where art_id = :articleId";

            using (var conn = OpenConnection())
            {
                return conn.QuerySingle<decimal>(query, new { articleId });
            }
        }

        public decimal GetBasePriceFromDeliveryNoteArticle(int articleId)
        {
            var query = @"select cena_bazowa from mbiz.pozycja_dostawa_cena_bazowa where art_id = :articleId order by doksp_id desc";

            using (var conn = OpenConnection())
            {
                // The table may hold a row per delivery note for the same article. The row of the
                // latest delivery note is taken; with no row at all, zero is returned.
                return conn.QueryFirstOrDefault<decimal>(query, new { articleId });
            }
        }
    }
}
