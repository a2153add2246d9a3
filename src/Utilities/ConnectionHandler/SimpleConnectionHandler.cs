/*
 * Hands out PostgreSQL connections from an SVDBManager created in the constructor; Close is the
 * same as Dispose, which only drops the manager reference.
 */
using Devart.Data.PostgreSql;

namespace SelroTro.MotoDB.Utilities.ConnectionHandler
{
  public class SimpleConnectionHandler : IConnectionHandler
  {
    private SVDBManager _dbManager;

    public SimpleConnectionHandler()
    {
      _dbManager = new SVDBManager();
    }

    public void Close()
    {
      Dispose();
    }

    public void Dispose()
    {
      _dbManager = null;
    }

    public PgSqlConnection Open()
    {
      return _dbManager.GetConnectionPostG();
    }
  }
}
