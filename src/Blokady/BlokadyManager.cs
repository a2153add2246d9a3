using SelroTro.Ogolne.Abstractions.Blokady;
using System.Data;

namespace SelroTro.MotoDB.Blokady
{
    /// <summary>
    /// Klasa odpowiadająca za obsługę blokad.
    /// </summary>
    public class BlokadyManager : IBlokadyManager
    {
        private readonly IDbConnection _dbConnection;
        private readonly SVDokument _pbrSvDokument;

        /// <summary>
        /// Konstruktor menedżera blokad.
        /// </summary>
        /// <param name="dbConnection">Połączenie z bazą danych.</param>
        /// <param name="pbrSvDokument">Serwis do obsługi dokumentów w dostawach.</param>
        public BlokadyManager(IDbConnection dbConnection, SVDokument pbrSvDokument)
        {
            _dbConnection = dbConnection;
            _pbrSvDokument = pbrSvDokument;
        }

        /// <summary>
        /// Dokumencie 'warunkowo' odblokowany do edycji - tj. tylko jeśli to ja go odblokowałem (
        /// nie są wyświetlane pokomunikaty, nie zwraca false nigdy).
        /// </summary>
        /// <param name="dok_id"></param>
        public void ZwolnijDokumentMagDoEdycjiBezLogowania(int dok_id)
        {
            // Only a PgSqlConnection gets through; with any other connection type the as cast
            // passes null. This method returns nothing, so no outcome of the release reaches the
            // caller.
            _pbrSvDokument.ZwolnijDokumentDoEdycji(dok_id, 'X'.ToString(), false, 0, _dbConnection as Devart.Data.PostgreSql.PgSqlConnection);
        }
    }
}
