/*
 * Reads and writes remanent_cz_lokalizacje, the table of partial-inventory status rows per
 * location with user and date. Every method except the transactional insert opens and disposes its
 * own PostgreSQL connection through SVDBManager. Status is stored as a single character cast from
 * the model's Status and read back by Select() as its character code, so both directions use the
 * same numeric value. Select() is the shared column list, aliased to the InventoryLocalisation
 * property names so Dapper can map rows.
 */
using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Models.Inventory;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Remanent.Services.Source
{
    /// <summary>
    /// Źródło danych ze wszystkimi powiązanymi lokalizacjami 
    /// </summary>
    public class PartialInventoryLocalisationSource
    {
        private PgSqlConnection SetConnectionString()
        {
            return new SVDBManager().GetConnectionPostG();
        }

        /// <summary>
        /// The aliases must match InventoryLocalisation property names; ascii() turns the stored
        /// character into its code, for example 'F' becomes 70.
        /// </summary>
        private string Select()
        {
            return @"SELECT rlok_id as Id, lokalizacja_id as LocalizationId, uzyt_id  as UserId
                    , ascii(status) as Status, data as CreatedDate
                    FROM remanent_cz_lokalizacje ";
        }

        public void AddLocalizationStatus(InventoryLocalisation s)
        {
            var QSql = @"INSERT INTO remanent_cz_lokalizacje
                                (lokalizacja_id, uzyt_id, status, data)
                                VALUES(:LocalizationId, :UserId, :Status, :CreatedDate ); ";

            using (var conn = new SVDBManager().GetConnectionPostG())
                conn.Execute(QSql, new { s.LocalizationId, s.UserId, Status = (char)s.Status, s.CreatedDate });
        }

        /// <summary>
        /// Executes on the caller's transaction connection and passes the transaction, so the
        /// insert commits or rolls back with the caller's other work; the caller owns that
        /// connection. Although s is passed by ref, it is not reassigned.
        /// </summary>
        public void AddLocalizationStatus(ref InventoryLocalisation s, System.Data.IDbTransaction transaction)
        {
            var QSql = @"INSERT INTO remanent_cz_lokalizacje
                                (lokalizacja_id, uzyt_id, status, data)
                                VALUES(:LocalizationId, :UserId, :Status, :CreatedDate ); ";

            transaction.Connection.Execute(QSql, new { s.LocalizationId, s.UserId, Status = (char)s.Status, s.CreatedDate }, transaction);
        }

        /// <summary>
        /// Akutalizuje dane dotyczące statusu we wskazanym rekordzie.
        /// </summary>
        public void Edit(InventoryLocalisation s)
        {
            // The row is found by rlok_id, and data is set to the server's now() rather than taken
            // from s.CreatedDate.
            var QSql = @"UPDATE remanent_cz_lokalizacje
                            SET lokalizacja_id = :LocalizationId, uzyt_id = :UserId, status = :Status, data = now()
                            WHERE rlok_id = :Id ";

            using (var conn = new SVDBManager().GetConnectionPostG())
                conn.Execute(QSql, new { s.LocalizationId, s.UserId, Status = (char)s.Status, s.Id });
        }

        public InventoryLocalisation[] GetAllPositions()
        {
            using (var conn = new SVDBManager().GetConnectionPostG())
                return conn.Query<InventoryLocalisation>(Select()).ToArray();
        }

        public List<InventoryLocalisation> GetPositions(List<InventoryPartial> localisationID)
        {
            // Dapper expands the IN parameter into one bound value per element, taken from each
            // InventoryPartial's LocalisationId.
            var QueryForPositions = Select() + " WHERE lokalizacja_id IN :localisationID";

            using (var conn = new SVDBManager().GetConnectionPostG())
                return conn.Query<InventoryLocalisation>(QueryForPositions, new { localisationID = localisationID.Select(p => p.LocalisationId) }).ToList();
        }

        public InventoryLocalisation GetSinglePosition(int localisationID)
        {
            // QuerySingleOrDefault returns null when the location has no row and throws when it
            // has more than one.
            var QuerySingle = Select() + " WHERE lokalizacja_id = :localisationID ;";

            using (var conn = new SVDBManager().GetConnectionPostG())
                return conn.QuerySingleOrDefault<InventoryLocalisation>(QuerySingle, new { localisationID });
        }

        public KeyValuePair<char, int> GetStatus(ref int localizationId)
        {
            // The Key and Value aliases feed the pair, with status read as a raw char here, not
            // through ascii(). When no row matches, the default pair ('\0', 0) is returned.
            var sqlQuery = @"select status as Key, uzyt_id as Value from remanent_cz_lokalizacje where lokalizacja_id = :localizationId;";

            using (var conn = new SVDBManager().GetConnectionPostG())
                return conn.QuerySingleOrDefault<KeyValuePair<char, int>>(sqlQuery, new { localizationId });
        }

        public void Remove(int[] id)
        {
            // Deletes by row id (rlok_id), not by location id.
            var QueryForDeleting = @"DELETE FROM remanent_cz_lokalizacje
                                WHERE rlok_id IN :id ;";

            using (var conn = new SVDBManager().GetConnectionPostG())
                conn.Execute(QueryForDeleting, new { id });
        }
    }
}
