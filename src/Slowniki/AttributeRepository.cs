/*
 * Dapper-based data access for attribute definitions and their assignments to contractors. Rows in
 * the atrybut table hold the names, and atrybut_kontrahent links attribute ids to contractor ids.
 * All methods run on one injected connection, which this class neither opens nor disposes, and
 * none of them uses a transaction.
 */
using Dapper;
using SelroTro.Ogolne.Abstractions.Slowniki;
using SelroTro.Ogolne.Dto.Slowniki;
using System.Data;
using System.Linq;

namespace SelroTro.MotoDB.Slowniki
{
    public class AttributeRepository : IAttributeRepository
    {
        /// <summary>
        /// The connection is supplied by the caller, so its lifetime and any enclosing transaction
        /// are managed outside this class.
        /// </summary>
        private IDbConnection _dbConnection;

        public AttributeRepository(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public AttributeDto[] GetAllAttributes()
        {
            string sql = @"select
                           atryb_id as AttributeId,
                           nazwa as AttributeName
                           from atrybut";

            // With buffered set to true, every row is read into memory before the array is built,
            // so the reader is closed when the method returns.
            return _dbConnection.Query<AttributeDto>(sql, buffered:true).ToArray();
        }

        /// <summary>
        /// Only the name is inserted; the id comes from the database, and no duplicate-name check
        /// is made here.
        /// </summary>
        public void SaveAttribute(string attributeName)
        {
            string sql =
                @"insert into
                atrybut (nazwa)
				values(:attributeName)";

            _dbConnection.Execute(sql, new { attributeName });
        }

        /// <summary>
        /// Contractor links are deleted first so that no link row keeps pointing at a removed
        /// attribute; the two statements run separately, so a failure in the second leaves the
        /// links already gone.
        /// </summary>
        public void DeleteAttribute(int attributeId)
        {

            string sql =
                @"delete from
                atrybut_kontrahent ak
                where ak.atryb_id = :attributeId";
            _dbConnection.Execute(sql, new {attributeId});

            sql =
                @"delete from
                atrybut 
                where atryb_id = :attributeId";
            _dbConnection.Execute(sql, new {attributeId});
        }

        public void EditAttribute(AttributeDto attribute)
        {
            string sql =
                @"update atrybut 
                set nazwa = :attributeName
                where atryb_id = :attributeId";

            // The anonymous object's property names become the :attributeName and :attributeId
            // parameters.
            _dbConnection.Execute(sql, new {attribute.AttributeName, attribute.AttributeId});
        }

        /// <summary>
        /// An inner join, so a link whose attribute row is missing is not returned.
        /// </summary>
        public AttributeDto[] QueryAttributesForContractor(int contractorId)
        {
            string sql =
                @"select 
                           atr.atryb_id as AttributeId,
                           atr.nazwa as AttributeName
                           from atrybut_kontrahent ak
                           join atrybut atr on ak.atryb_id = atr.atryb_id
                           where ak.kontr_id = :contractorId";

            return _dbConnection.Query<AttributeDto>(sql, new { contractorId }).ToArray();
        }

        /// <summary>
        /// No existence check is made, so whether a repeated pair is rejected depends on the
        /// database.
        /// </summary>
        public void SaveAttributeForContractor(int attributeId, int contractorId)
        {
            string sql =
                @"insert into
                atrybut_kontrahent (atryb_id, kontr_id)
				values(:attributeId, :contractorId)";

            _dbConnection.Execute(sql, new { attributeId , contractorId });
        }

        public void DeleteAttributeFromContractor(int attributeId, int contractorId)
        {

            string sql =
                @"delete from
                atrybut_kontrahent 
                where atryb_id = :attributeId and kontr_id = :contractorId";
            _dbConnection.Execute(sql, new { attributeId, contractorId });
        }
    }
}
