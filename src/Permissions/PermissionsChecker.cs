using Devart.Data.PostgreSql;
using SelroTro.Ogolne.Abstractions.Uprawnienia;
using SelroTro.Ogolne.Abstractions.Uzytkownik;
using System.Linq;

namespace SelroTro.MotoDB.Permissions
{
    /// <summary>
    /// PermissionsChecker.
    /// </summary>
    public class PermissionsChecker : IPermissionsChecker
    {
        private readonly ICurrentUserProvider _currentUserProvider;
        private readonly int _branchId;
        private readonly PgSqlConnection _dbConnection;
        private readonly SVUprawnienia _svUprawnienia;

        /// <summary>
        /// PermissionsChecker.
        /// </summary>
        /// <param name="currentUserProvider">ICurrentUserProvider.</param>
        /// <param name="branchId">Id oddziału.</param>
        public PermissionsChecker(ICurrentUserProvider currentUserProvider, int branchId, PgSqlConnection dbConnection)
        {
            _currentUserProvider = currentUserProvider;
            _branchId = branchId;
            _dbConnection = dbConnection;
            _svUprawnienia = new SVUprawnienia();
        }

        /// <summary>
        /// Sprawdza, czy podana akcja jest możliwa do wykonania.
        /// </summary>
        /// <param name="actionCode">Kod akcji lub lista akcji do wykonania.</param>
        /// <returns><c>true</c> jeśli użytkownik może wykonać podane akcje.</returns>
        public bool HasPermission(params string[] actionCode)
        {
            // All returns true for an empty list, so HasPermission() with no codes grants access.
            // It stops at the first refused code, and a null array throws ArgumentNullException.
            return actionCode.All(code =>
            {
                // The current user id is read on every check, not fixed at construction, so a
                // change of user between calls is picked up.
                return _svUprawnienia.SprawdzUprawnienie(_currentUserProvider.CurrentUserId, code, _dbConnection, _branchId);
            });
        }
    }
}
