/*
 * Reads and writes rows of the print_templates table through Dapper, with each method opening its
 * own connection from the connection handler and disposing it before returning. Both constructors
 * turn on Dapper's process-wide underscore mapping, which lets snake_case columns such as
 * html_template_content fill the matching DTO properties. The read, Update and Delete methods log
 * failures through SVLog and return null or false, while Insert logs and then rethrows. GetByType
 * also rewrites the returned config, appending two extra field definitions to it.
 */
namespace SelroTro.MotoDB.Prints
{
    using System;
    using System.Linq;
    using System.Text;
    using Dapper;
    using Devart.Data.PostgreSql;
    using SelroTro.MotoDB.Utilities.ConnectionHandler;
    using SelroTro.Ogolne.Dto.Prints;
    using SelroTro.MotoDB.Prints.Interfaces;

    /// <summary>
    /// The sv print templates.
    /// </summary>
    public class SVPrintTemplates : ISVPrintTemplates
    {
        /// <summary>
        /// The _log.
        /// </summary>
        private readonly SVLog _log;

        /// <summary>
        /// The _conn.
        /// </summary>
        private readonly IConnectionHandler _conn;

        /// <summary>
        /// Initializes a new instance of the <see cref="SVPrintTemplates"/> class.
        /// </summary>
        public SVPrintTemplates()
        {
            // The parameterless constructor builds its own log and a SimpleConnectionHandler; the
            // other constructor lets a caller supply the connection source instead.
            this._log = new SVLog();
            this._conn = new SimpleConnectionHandler();
            // This is a static Dapper setting, so it applies to every Dapper query in the process,
            // not only this class; without it, a column like document_type would not fill a
            // DocumentType property, which would stay at its default.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SVPrintTemplates"/> class.
        /// </summary>
        /// <param name="conn">
        /// The conn.
        /// </param>
        public SVPrintTemplates(IConnectionHandler conn)
        {
            this._log = new SVLog();
            this._conn = conn;

            DefaultTypeMap.MatchNamesWithUnderscores = true;
        }


        /// <summary>
        /// Get all templates method.
        /// </summary>
        /// <returns>
        /// The <see cref="PrintTemplateDTO[]"/>.
        /// </returns>
        public PrintTemplateDTO[] GetAll()
        {
            string stringQuery = @"SELECT id, document_type, entry_date, template_name, html_template_content, config
                                FROM print_templates";
            // A failure is logged and yields null, whereas an empty table yields an empty array,
            // so callers can tell the two apart.
            try
            {
                using (var connection = _conn.Open())
                {
                    return connection.Query<PrintTemplateDTO>(stringQuery).ToArray();
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetAll", "Pobieranie wszystkich szablonów wydruków", ex);
            }

            return null;
        }

        /// <summary>
        /// Get template by Id method.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns>The <see cref="PrintTemplateDTO"/>.</returns>
        public PrintTemplateDTO GetByID(int id)
        {
            string stringQuery = @"SELECT id, document_type, entry_date, template_name, html_template_content, config
                                FROM print_templates
                                WHERE id =:ID";
            try
            {
                using (var connection = _conn.Open())
                {
                    // QueryFirstOrDefault returns null when no row has this id; the :ID
                    // placeholder is filled from the anonymous object's ID property.
                    return connection.QueryFirstOrDefault<PrintTemplateDTO>(stringQuery, new { ID = id });
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByID", "Pobieranie szblonów wydruków po ID", ex);
            }

            return null;
        }

        /// <summary>
        /// Get template by type method.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The <see cref="PrintTemplateDTO"/>.</returns>
        public PrintTemplateDTO GetByType(char type)
        {
            string stringQuery = @"SELECT id, document_type, entry_date, template_name, html_template_content, config
                                FROM print_templates
                                WHERE document_type =:type";
            try
            {
                using (var connection = _conn.Open())
                {
                    // The first matching row is taken; if none matches, retVal is null, the Config
                    // access below throws, and the catch logs it so the method returns null.
                    PrintTemplateDTO retVal = connection.QueryFirstOrDefault<PrintTemplateDTO>(stringQuery, new { type = type });

                    //wyciecie ostatniego znaku ]
                    string trimmedConfig = retVal.Config.Trim();
                    // Drops the last character of the trimmed config, which must be the closing
                    // bracket of a JSON array, so that new elements can be appended after the
                    // comma below: "[{A}]" becomes "[{A}" plus ",{QRKsef…},{NumerKsef…}]". A null
                    // or empty config throws here, and the method returns null through the catch.
                    // Only the returned object changes, not the stored row.
                    retVal.Config = trimmedConfig.Substring(0, trimmedConfig.Length - 1);
                    //dodanie dodatkowych pol pod Qr Ksef i Numer Ksef Pod Qr
                    retVal.Config +=
                        "	,{\r\n		\"Id\": \"img_QRKsef\",\r\n		\"Name\": \"QRKsef\",\r\n		\"Description\": \"Ksef QRCode\",\r\n		\"ShowOnDocument\": true,\r\n		\"Section\": \"QRKsef\"\r\n	},\r\n	{\r\n		\"Id\": \"f-NumerKsefPodQR\",\r\n		\"Name\": \"Numer KSeF\",\r\n		\"Description\": \"Numer KSeF dla faktury\",\r\n		\"ShowOnDocument\": true,\r\n		\"Section\": \"NumerKsef\"\r\n	}\r\n\r\n]";

                    return retVal;
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("GetByType", "Pobieranie szblonów wydruków po typie", ex);
            }

            return null;
        }

        /// <summary>
        /// Insert new template method.
        /// </summary>
        /// <param name="dto">The dto.</param>
        /// <returns>The <see cref="long"/>. Id of inserted row.</returns>
        public long Insert(PrintTemplateDTO dto)
        {
            // entry_date comes from the database clock via now(), so any date on the dto is
            // ignored; Dapper binds each :Name placeholder from the dto property of the same name,
            // and RETURNING id makes the new key the scalar result.
            StringBuilder builderQuery = new StringBuilder();
            builderQuery.AppendLine("INSERT INTO print_templates");
            builderQuery.AppendLine("(document_type, entry_date, template_name, html_template_content, config )");
            builderQuery.AppendLine("VALUES");
            builderQuery.AppendLine("(");
            builderQuery.AppendLine(":DocumentType,");
            builderQuery.AppendLine("now(),");
            builderQuery.AppendLine(":TemplateName,");
            builderQuery.AppendLine(":HtmlTemplateContent,");
            builderQuery.AppendLine(":Config");
            builderQuery.AppendLine(") RETURNING id");

            try
            {
                using (var connection = _conn.Open())
                {
                    // ExecuteScalar yields the single RETURNING value, which is cast to long.
                    return (long)connection.ExecuteScalar(builderQuery.ToString(), dto);
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("Insert", "Insert szablonu wydruku do bazy", ex);
                // Unlike the other methods, Insert rethrows after logging, so a failed insert
                // reaches the caller as an exception rather than as a sentinel value.
                throw;
            }
        }

        /// <summary>
        /// Update existing template method.
        /// </summary>
        /// <param name="dto">The dto.</param>
        /// <returns>The <see cref="bool"/> If update is succeed.</returns>
        public bool Update(PrintTemplateDTO dto)
        {
            // Every column except id is overwritten, entry_date is reset to now() on each update,
            // and the row is chosen by the dto's Id.
            StringBuilder builderQuery = new StringBuilder();
            builderQuery.AppendLine("UPDATE print_templates");
            builderQuery.AppendLine("SET");
            builderQuery.AppendLine("document_type = :DocumentType, ");
            builderQuery.AppendLine("entry_date = now(),");
            builderQuery.AppendLine("template_name = :TemplateName, ");
            builderQuery.AppendLine("html_template_content = :HtmlTemplateContent, ");
            builderQuery.AppendLine("config = :Config ");
            builderQuery.AppendLine("WHERE");
            builderQuery.AppendLine("id = :Id ");

            try
            {
                using (var connection = _conn.Open())
                {
                    // Execute returns the number of affected rows, and Convert.ToBoolean maps any
                    // nonzero count to true; an Id matching no row therefore gives false, the same
                    // result as a logged database error.
                    return Convert.ToBoolean(connection.Execute(builderQuery.ToString(), dto));
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("Update", "Update szablonu wydruku w bazie", ex);
                return false;
            }
        }

        /// <summary>
        /// Remove template by id method.
        /// </summary>
        /// <param name="dto">The dto.</param>
        /// <returns>The <see cref="bool"/> If remove is succeed.</returns>
        public bool Delete(PrintTemplateDTO dto)
        {
            string stringQuery = @"DELETE FROM print_templates WHERE id = :Id";

            try
            {
                using (var connection = _conn.Open())
                {
                    // The statement uses only dto.Id; one or more deleted rows gives true, and
                    // none gives false.
                    return Convert.ToBoolean(connection.Execute(stringQuery, dto));
                }
            }
            catch (Exception ex)
            {
                _log.ZapiszBlad("Delete", "Usuwanie szablonu wydruku z bazy", ex);

                return false;
            }
        }
    }
}
