/*
 * Reads and writes the PostgreSQL tables behind return-location handling, using Dapper and Devart
 * commands. Three queries load a PositionParam for a position, and each reaches the document and
 * warehouse through a different link. Two dictionary reads list a warehouse's locations and the
 * locations already linked to an article, each on a connection it opens and disposes itself.
 * AktualizujLokalizacje adds a quantity to one article location and then writes a history entry.
 * The position queries and the update take the caller's connection, so they run within whatever
 * the caller has open on it.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Lokalizacje.Repository
{
    public class WarehouseReturnsLocalizationRepo : SVDBManager
    {
        /// <summary>
        /// Takes the warehouse from the position's own document and matches the magazyn row on
        /// article and that warehouse number. QuerySingle throws unless exactly one row comes back,
        /// so a missing position or several matching magazyn rows raise an exception.
        /// </summary>
        public PositionParam ZwrocParametryPozycjiArtykulu(int positionId, PgSqlConnection conn)
        {
            string sql =
                @"select a.art_id as ArticleId,
                                     a.prefiks as Prefix,   
                                     a.indeks as Index,
                                     m.mag_id as WarehouseId, 
                                     m.nr_magazynu as WarehouseNumber, 
                                     a.rodzaj as ArticleType, 
                                     dm.rodzaj as DocumentType, 
                                     p.ilosc_zeskanowana as ScannedQuantity
                                from mbiz.pozycja p join mbiz.artykul a on p.art_id = a.art_id
                                            join mbiz.dokument_mag dm on p.dokmag_id = dm.dokmag_id
                                            join mbiz.magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
                                            where p.poz_id = :pozId";

            var result = conn.QuerySingle<PositionParam>(sql, new {pozId = positionId});
            return result;
        }

        /// <summary>
        /// Same columns, but the document and warehouse come from the delivery position that the
        /// sale row points to through poz_id_pz, while ScannedQuantity still comes from the sale
        /// row. If the sale row's poz_id_pz is not the given delivery id, no row returns and
        /// QuerySingle throws.
        /// </summary>
        public PositionParam ZwrocParametryPozycjiArtykuluDostawaWskazana(int deliveryPositionId, int salePositionId, PgSqlConnection conn)
        {
            string sql =
                @"select a.art_id as ArticleId, 
                                     a.prefiks as Prefix,   
                                     a.indeks as Index, 
                                     m.mag_id as WarehouseId, 
                                     m.nr_magazynu as WarehouseNumber, 
                                     a.rodzaj as ArticleType, 
                                     dm.rodzaj as DocumentType, 
                                     p.ilosc_zeskanowana as ScannedQuantity
                                                from mbiz.pozycja p join mbiz.artykul a on p.art_id = a.art_id
                                                join mbiz.pozycja ppz on p.poz_id_pz = ppz.poz_id
                                                join mbiz.dokument_mag dm on ppz.dokmag_id = dm.dokmag_id
                                                join mbiz.magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
                                                where ppz.poz_id = :pozPzId
                                                  and p.poz_id = :pozId";

            var result = conn.QuerySingle<PositionParam>(sql, new { pozPzId = deliveryPositionId, pozId = salePositionId});
            return result;
        }

        /// <summary>
        /// Like ZwrocParametryPozycjiArtykuluDostawaWskazana, except that sale and delivery
        /// positions are linked through mbiz.pozycja_zrodlo instead of a column on the sale row.
        /// QuerySingle throws if the pair is not linked there, or is linked by several rows.
        /// </summary>
        public PositionParam ZwrocParametryPozycjiArtykuluDostawaZrodloPz(int deliveryPositionId, int salePositionId, PgSqlConnection conn)
        {
            string sql =
                @"select a.art_id as ArticleId, 
                                     a.prefiks as Prefix,   
                                     a.indeks as Index, 
                                     m.mag_id as WarehouseId, 
                                     m.nr_magazynu as WarehouseNumber, 
                                     a.rodzaj as ArticleType, 
                                     dm.rodzaj as DocumentType, 
                                     p.ilosc_zeskanowana as ScannedQuantity
                                                from mbiz.pozycja p join mbiz.artykul a on p.art_id = a.art_id
                                                join mbiz.pozycja_zrodlo pzr on p.poz_id = pzr.poz_id    
                                                join mbiz.pozycja ppz on pzr.pz_id = ppz.poz_id
                                                join mbiz.dokument_mag dm on ppz.dokmag_id = dm.dokmag_id
                                                join mbiz.magazyn m on m.art_id = a.art_id and m.nr_magazynu = dm.nr_magazynu
                                                where ppz.poz_id = :pozPzId
                                                  and p.poz_id = :pozId";

            var result = conn.QuerySingle<PositionParam>(sql, new { pozPzId = deliveryPositionId, pozId = salePositionId });
            return result;
        }

        /// <summary>
        /// Lists every dictionary location for one warehouse number, or an empty list if there are
        /// none. It opens and disposes its own connection rather than using the caller's.
        /// </summary>
        public List<Localization> ZwrocSlownikLokalizacji(int warehouseNumber)
        {
            using (var conn = GetConnectionPostG())
            {
                var sql =
                    @"SELECT lokalizacja_id as Id,
                                         nr_magazynu as WarehouseNumber,
                                         nazwa as Name,
                                         komis as Commision,
                                         zwroty as WarehouseReturn,
                                         zwrot_tymcz as WarehouseTemporaryReturn
                                    FROM mbiz.s_lokalizacja
                                        where nr_magazynu = :warehouseNumber";

                return conn.Query<Localization>(sql, new {warehouseNumber}).ToList();
            }
        }

        /// <summary>
        /// Returns location ids only; the caller fills each Localization afterwards. Rows are
        /// filtered by warehouse id (mag_id), not warehouse number, on a separate connection.
        /// </summary>
        public List<ArticleLocalization> ZwrocSlownikLokalizacjiArtykulu(int articleId, int warehousId)
        {
            using (var conn = GetConnectionPostG())
            {
                var sql =
                    @"SELECT lokalizacja_id as LocalizationId
                                    FROM mbiz.mag_lokalizacja 
                                        where art_id = :art_id
                                            and mag_id = :warehousId";

                return conn.Query<ArticleLocalization>(sql, new { art_id = articleId, warehousId }).ToList();
            }
        }

        /// <summary>
        /// Adds ilosc to the article's stock at one location, so a negative ilosc lowers it. If no
        /// mag_lokalizacja row matches, the update changes nothing and the read below finds no row,
        /// so no history is written.
        /// </summary>
        public void AktualizujLokalizacje(PgSqlConnection conn,LokalizationParam locParam, decimal ilosc, int userId)
        {


            //update tylko lokalizacje artykulu (mag_lokalizacja)
            var cmd = new PgSqlCommand(@"update mag_lokalizacja set stan_calkowity=stan_calkowity + :ile where lokalizacja_id=:lokid and mag_id=:mid", conn);
            cmd.Parameters.Add("ile", ilosc);
            cmd.Parameters.Add("mid", locParam.WarehouseId);
            cmd.Parameters.Add("lokid", locParam.LocalizationID);
            cmd.ExecuteNonQuery();

            int defaultLocalization;
            int articleId;
            decimal stock;

            // Reads back the stock after the update on the same connection, together with the
            // article id. A subquery finds the warehouse's default location, the row flagged
            // domyslna = 'T'. PostgreSQL rejects this scalar subquery if more than one location of
            // the warehouse carries that flag.
            using (var cmd2 = new PgSqlCommand(@"select m.stan_calkowity, m.domyslna, m.art_id, (select lokalizacja_id 
					                        from mag_lokalizacja 
					                        where mag_id =:magId 
					                        and domyslna = 'T') as defLoc 					
                                            from mag_lokalizacja m
                                            where m.mag_id =:magId and m.lokalizacja_id = :lokId", conn))
            {
                cmd2.Parameters.Add("magId", locParam.WarehouseId);
                cmd2.Parameters.Add("lokId", locParam.LocalizationID);

                using (var readerl = cmd2.ExecuteReader())
                {
                    if (readerl != null && readerl.Read())
                    {
                        // Each value passes through text and TryParse, so a null column, such as
                        // when there is no default location, leaves 0 instead of throwing.
                        int.TryParse(System.Convert.ToString(readerl["defLoc"]), out defaultLocalization);
                        int.TryParse(System.Convert.ToString(readerl["art_id"]), out articleId);
                        decimal.TryParse(System.Convert.ToString(readerl["stan_calkowity"]), out stock);
                        HistoriaLokalizacji h = new HistoriaLokalizacji();
                        // History receives the stock after the change, not the amount added: stock
                        // 5 plus ilosc 2 records 7.
                        h.SaveHistoryOfArticlesLocalization(articleId, locParam.WarehouseId, userId, locParam.LocalizationID, stock, defaultLocalization, conn);
                    }
                }
            }
        }
    }
}
