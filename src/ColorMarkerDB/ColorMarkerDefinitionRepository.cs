using Dapper;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.ColorMarkerModel;
using System;
using System.Linq;

namespace SelroTro.MotoDB.ColorMarkerDB
{
    /// <summary>
    /// Reads and updates colour tag rows in one of two tables; the table name is chosen only from
    /// the two fixed fields below, never from caller input.
    /// </summary>
    public class ColorMarkerDefinitionRepository : SVDBManager
    {
        private string CMArticle = "s_znacznik_kolor_artykul";
        private string CMContractor = "s_znacznik_kolor_kontrahent";
/// <summary>
/// Metoda zwraca wszystkie dostępne kolory dla znaczników dla artykułów
/// </summary>
/// <returns>tablica elementów ColorMarker</returns>
        public ColorMarker[] GetArticleColorMarker()
        {
            return GetColorMarker(CMArticle);
        }
        /// <summary>
        /// Metoda zwraca wszystkie dostępne kolory znaczników dla kontrahentów
        /// </summary>
        /// <returns>tablica elementów ColorMarker</returns>
        public ColorMarker[] GetContractorColorMarker()
        {
            return GetColorMarker(CMContractor);
        }
        /// <summary>
        /// Aktualizuje opis znacznika w bazie danych
        /// </summary>
        /// <param name="id_color">Id zanciknka</param>
        /// <param name="description">Nowy opis</param>
        public void UpdateArticleColorDescription(int id_color, string description)
        {
            UpdateColorMarkerDescription(id_color, description, CMArticle);
        }
        /// <summary>
        /// Aktualizuje opis znacznika w bazie danych
        /// </summary>
        /// <param name="id_color">Id zanciknka</param>
        /// <param name="description">Nowy opis</param>
        public void UpdateContractorColorDescription(int id_color, string description)
        {
            UpdateColorMarkerDescription(id_color, description, CMContractor);
        }

        private ColorMarker[] GetColorMarker(string queryTable)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    // The table name is concatenated into the SQL text because it cannot be bound
                    // as a parameter. Rows come back ordered by kolor_id, so an empty table gives
                    // an empty array.
                    return conn.Query<ColorMarker>("select kolor_id as Id, nazwa as Name, opis as Description from " + queryTable + " order by kolor_id").ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the table name and
                // the inner message; the original exception and stack trace are not kept as
                // InnerException.
                throw new Exception("Błąd pobierania danych " + queryTable + " [" + ex.Message + "]");
            }
        }

        private void UpdateColorMarkerDescription(int id_color, string description, string queryTable)
        {
            try
            {
                using (PgSqlConnection conn = GetConnectionPostG())
                {
                    // Values travel as bound parameters. An id that matches no row updates nothing
                    // and raises no error.
                    conn.Execute("update " + queryTable + " set opis = :description where kolor_id = :id_color",
                                new { description = description, id_color = id_color });
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd aktulizacji danych " + queryTable + ". [" + ex.Message + "]");
            }
        }
    }
}
