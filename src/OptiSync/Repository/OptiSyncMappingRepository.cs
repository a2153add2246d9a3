/*
 * Reads and writes the OptiSync_Mapping table, which links a local record id and an interface to
 * an OptiSync id and free-form mapping data. A caller can look up one link with
 * GetOptiSyncMappingData, insert a new link with SaveOptiSyncMapping, or change an existing one
 * with UpdateOptiSyncMapping. GetNotFilledMapping lists the rows whose OptiSync id is still -1.
 * Every method opens its own connection inside a using block.
 */
using SelroTro.BelsaLin.OptiSync;
using Devart.Data.PostgreSql;
using OptiSync.Enums;
using System.Collections.Generic;

namespace SelroTro.MotoDB.OptiSync.Repository
{
    public class OptiSyncMappingRepository
    {

        public OptiSyncMapping GetOptiSyncMappingData(MPInterface mpInterface, int pbrId)
        {
            string sql = @"SELECT ops.pbr_id,
									 ops.optisync_id, 
									 ops.creation_date,
									 ops.modification_date,
									 ops.mapping_data,
									 ops.mp_interface
	                                 FROM OptiSync_Mapping ops
									 where ops.mp_interface = :mp_interface and
									 ops.pbr_id = :pbrId";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                PgSqlCommand sqlCommand = new PgSqlCommand(sql, sqlConnection);

                sqlCommand.Parameters.AddWithValue("mp_interface", mpInterface);
                sqlCommand.Parameters.AddWithValue("pbrId", pbrId);

                PgSqlDataReader reader = sqlCommand.ExecuteReader();

                // The loop returns on the first row, so at most one mapping is read even when
                // several rows share the interface and id. When no row matches, the method returns
                // null.
                while(reader.Read())
                {
                    return new OptiSyncMapping()
                    {
                        PbrId = reader.GetInt(reader.GetOrdinal("pbr_id")),
                        MPInterface = (MPInterface) reader.GetInt(reader.GetOrdinal("mp_interface")),
                        OptiSyncId = reader.GetInt(reader.GetOrdinal("optisync_id")),
                        CreationDate = reader.GetDateTime(reader.GetOrdinal("creation_date")),
                        ModificationDate = reader.GetDateTime(reader.GetOrdinal("modification_date")),
                        MappingData = reader.GetString(reader.GetOrdinal("mapping_data"))
                    };
                }
                return null;
            }
        }

        public void SaveOptiSyncMapping(OptiSyncMapping optiSyncMapping)
        {
            // Both timestamps come from the server's NOW() at insert time, so creation_date and
            // modification_date start out equal.
            string sql = @"INSERT INTO mbiz.OptiSync_Mapping
								(mp_interface, pbr_id, optisync_id, creation_date, modification_date, mapping_data)
								VALUES(:mp_interface, :pbr_id, :optisync_id, NOW(), NOW(), :mappingData);";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                PgSqlCommand sqlCommand = new PgSqlCommand(sql, sqlConnection);

                sqlCommand.Parameters.AddWithValue("mp_interface", (int)optiSyncMapping.MPInterface);
                sqlCommand.Parameters.AddWithValue("pbr_id", optiSyncMapping.PbrId);
                sqlCommand.Parameters.AddWithValue("optisync_id", optiSyncMapping.OptiSyncId);
                sqlCommand.Parameters.AddWithValue("mappingData", optiSyncMapping.MappingData);

                sqlCommand.ExecuteNonQuery();
            }
        }

        public void UpdateOptiSyncMapping(OptiSyncMapping optiSyncMapping)
        {
            // The rows to update are matched on the same pair as the lookup: the interface and the
            // local id. Only modification_date is refreshed, and creation_date keeps its value.
            string sql = @"UPDATE mbiz.OptiSync_Mapping
								set optisync_id = :optisync_id, modification_date = NOW(), mapping_data = :mappingData
								where pbr_id = :pbrId and mp_interface = :mp_interface";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                PgSqlCommand sqlCommand = new PgSqlCommand(sql, sqlConnection);

                sqlCommand.Parameters.AddWithValue("pbrId", optiSyncMapping.PbrId);
                sqlCommand.Parameters.AddWithValue("mp_interface", optiSyncMapping.MPInterface);
                sqlCommand.Parameters.AddWithValue("optisync_id", optiSyncMapping.OptiSyncId);
                sqlCommand.Parameters.AddWithValue("mappingData", optiSyncMapping.MappingData);

                sqlCommand.ExecuteNonQuery();
            }
        }

        public IEnumerable<int> GetNotFilledMapping(MPInterface mpInterface)
        {
            List<int> pbrIds = new List<int>();
            // Rows with optisync_id = -1 are the ones selected, filtered to the given interface.
            string sql =
                @"select * from optisync_mapping om
							where om.optisync_id = -1 and om.mp_interface = :mp_interface";

            using (PgSqlConnection sqlConnection = new SVDBManager().GetConnectionPostG())
            {
                PgSqlCommand sqlCommand = new PgSqlCommand(sql, sqlConnection);

                sqlCommand.Parameters.AddWithValue("mp_interface", mpInterface);

                PgSqlDataReader reader = sqlCommand.ExecuteReader();

                while(reader.Read())
                {
                    // Column 0 of each row is read as an integer. With select *, that is whichever
                    // column the table defines first.
                    pbrIds.Add(reader.GetInt(0));
                }
            }

            return pbrIds;
        }
    }
}
