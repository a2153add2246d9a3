using System.Data;

namespace SelroTro.Ogolne.Abstractions
{
    /// <summary>Hands out a new database connection; the caller owns and disposes it.</summary>
    public interface IDbConnectionFactory
    {
        IDbConnection Create();
    }
}
