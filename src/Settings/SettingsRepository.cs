/*
 * Reads and writes the settings row of the ustawienia table through Dapper. Get maps that row onto
 * Settings, then uses reflection to put this repository into the private _repository property, so
 * that Settings.Save can call back into Save. Save builds an UPDATE statement from every public
 * property of Settings and binds the values by property name.
 */
using Dapper;
using SelroTro.MotoDB.Connection;
using SelroTro.Ogolne.Abstractions;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SelroTro.MotoDB.Settings
{
    /// <summary>
    /// Repozytorium ustawień.
    /// </summary>
    public class SettingsRepository : ISettingsRepository
    {
        private readonly IDbConnectionFactory _connectionFactory;

        /// <summary>
        /// Konstruktor repozytorium ustawień.
        /// </summary>
        /// <param name="connectionFactory">Fabryka połączeń do bazy.</param>
        public SettingsRepository(IDbConnectionFactory connectionFactory)
        {
            this._connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Zwraca ustawienia.
        /// </summary>
        /// <returns>Ustawienia.</returns>
        public Settings Get()
        {
            return GetSettingsFromOldTable();
        }

        /// <summary>
        /// Zapisuje ustawienia.
        /// </summary>
        /// <param name="settings">Ustawienia które powinny zostać zapisane.</param>
        public void Save(Settings settings)
        {
            SaveSettingsToOldTable(settings);
        }

        private Settings GetSettingsFromOldTable()
        {
            using (var connection = _connectionFactory.Create())
            {
                // QuerySingle throws unless the query returns exactly one row, so the table must
                // hold one settings row.
                Settings settings = connection.QuerySingle<Settings>(
                    "select * from ustawienia"
                    );

                // Without this assignment, calling Save on the returned Settings would have no
                // repository to delegate to.
                typeof(Settings).GetProperty(
                    "_repository",
                    BindingFlags.Instance | BindingFlags.NonPublic
                    ).SetValue(settings, this, null);

                return settings;
            }

        }

        private void SaveSettingsToOldTable(Settings settings)
        {
            var queryBuilder = new StringBuilder("update ustawienia set");

            Array.ForEach(typeof(Settings).GetProperties(), p =>
            {
                // Each public property adds " Name = :Name,". For example, Logo adds " Logo =
                // :Logo,". Every property name must match a column name in ustawienia.
                queryBuilder.AppendFormat(" {0} = :{0},", p.Name);
            });

            // Removes the trailing comma. With no WHERE clause, the statement updates every row in
            // the table.
            var query = queryBuilder.ToString().TrimEnd(',');

            using (var connection = _connectionFactory.Create())
            {
                connection.Execute(query, settings);
            }
        }
    }
}
