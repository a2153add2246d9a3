/*
 * Reports the current time from the database server by running SELECT NOW() on the injected
 * connection on every call to Now.
 */
using SelroTro.Ogolne.Abstractions;
using System;
using System.Data;
using Dapper;

namespace SelroTro.MotoDB.Documents.Repositories
{
    public class DatabaseTimeProvider : ITimeProvider
    {
        private readonly IDbConnection _connection;

        public DatabaseTimeProvider(IDbConnection connection)
        {
            _connection = connection;
        }

        public DateTime Now()
        {
            var query = "SELECT NOW()";
            return _connection.QuerySingle<DateTime>(query);
        }
    }
}
