/*
 * Exposes attribute operations as web methods that share one pattern: each opens its own
 * connection through GetConnectionPostG, builds a new AttributeRepository on it, forwards its
 * arguments to the repository method of the same name, and disposes the connection when the using
 * block ends. No state is kept between calls, so the methods can be called in any order.
 */
namespace SelroTro.MotoDB
{
    using System.Web.Services;
    using SelroTro.MotoDB.Slowniki;
    using SelroTro.Ogolne.Dto.Slowniki;

    public class SVSlowniki : SVDBManager
    {
        [WebMethod]
        public AttributeDto[] GetAllAttributes()
        {
            // The using block disposes the connection even when the repository throws.
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                // The array is fully built before the return leaves the using block and the
                // connection is disposed.
                return repo.GetAllAttributes();
            }
        }

        [WebMethod]
        public void SaveAttribute(string attributeName)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                repo.SaveAttribute(attributeName);
            }
        }

        [WebMethod]
        public void DeleteAttribute(int attributeId)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                repo.DeleteAttribute(attributeId);
            }
        }

        [WebMethod]
        public void EditAttribute(AttributeDto attribute)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                // There is no null check here, so the DTO is handed to the repository exactly as
                // received.
                repo.EditAttribute(attribute);
            }
        }

        [WebMethod]
        public AttributeDto[] QueryAttributesForContractor(int contractorId)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                return repo.QueryAttributesForContractor(contractorId);
            }
        }

        [WebMethod]
        public void SaveAttributeForContractor(int attributeId, int contractorId)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                // The attribute id comes first and the contractor id second, as in the service
                // signature.
                repo.SaveAttributeForContractor(attributeId, contractorId);
            }
        }

        [WebMethod]
        public void DeleteAttributeFromContractor(int attributeId, int contractorId)
        {
            using (var conn = GetConnectionPostG())
            {
                var repo = new AttributeRepository(conn);
                repo.DeleteAttributeFromContractor(attributeId, contractorId);
            }
        }
    }
}
