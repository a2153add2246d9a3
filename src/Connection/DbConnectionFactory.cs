/*
 * Hands out database connections by delegating every Create call to one SVDBManager instance that
 * the factory keeps for its whole lifetime.
 */
using System.Data;
using SelroTro.Ogolne.Abstractions;

namespace SelroTro.MotoDB.Connection
{
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly SVDBManager _manager = new SVDBManager();

        public IDbConnection Create()
        {
            return _manager.GetConnectionPostG();
        }
    }
}
