/*
 * Builds PermissionsChecker objects, each tied to one branch id. The factory holds the
 * current-user provider and the PostgreSQL connection, and passes them to every checker it
 * creates.
 */
using Devart.Data.PostgreSql;
using SelroTro.MotoDB.Permissions;
using SelroTro.Ogolne.Abstractions.Uprawnienia;

namespace SelroTro.MotoDB.Permissions
{
    /// <summary>
    /// PermissionCheckerFactory.
    /// </summary>
    public class PermissionCheckerFactory : IPermissionCheckerFactory
    {
        private readonly Ogolne.Abstractions.Uzytkownik.ICurrentUserProvider _currentUserProvider;
        private readonly PgSqlConnection _dbConnection;

        /// <summary>
        /// PermissionCheckerFactory.
        /// </summary>
        public PermissionCheckerFactory(
            Ogolne.Abstractions.Uzytkownik.ICurrentUserProvider currentUserProvider,
            Devart.Data.PostgreSql.PgSqlConnection dbConnection)
        {
            _currentUserProvider = currentUserProvider;
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Tworzy nowy obiekt PermissionsChecker.
        /// </summary>
        /// <param name="branchId">Id oddziału.</param>
        /// <returns>PermissionsChecker.</returns>
        public IPermissionsChecker Create(int branchId)
        {
            // A new checker is made on every call and nothing is cached. Each checker keeps the
            // branch id given here, and all of them share the factory's single connection object.
            return new PermissionsChecker(_currentUserProvider, branchId, _dbConnection);
        }
    }
}
