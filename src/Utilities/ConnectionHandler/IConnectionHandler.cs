/*
 * Opens and closes a PgSqlConnection, and is disposed through IDisposable.
 */
using Devart.Data.PostgreSql;
using System;

namespace SelroTro.MotoDB.Utilities.ConnectionHandler
{
    public interface IConnectionHandler : IDisposable
    {
        PgSqlConnection Open();
        void Close();
    }
}
