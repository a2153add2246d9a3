/*
 * Builds a PrzedzialCenowyDTO from the current row of a PostgreSQL reader, taking the id, the data
 * text and last_modified. The two methods differ only in how they clean the data column. The first
 * passes it to Converters.RemoveUnwantedCharacters. The second removes escaping itself.
 */
using System;
using Devart.Data.PostgreSql;
using SelroTro.MotoCls.KsztaltowanieCeny.Services.Converter;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers
{
    public static class GenerateObjects
    {
        public static PrzedzialCenowyDTO GeneratePrzedzialCenowyDTO(PgSqlDataReader reader)
        {
            var jsonData = Converters.RemoveUnwantedCharacters(reader.GetValue("data").ToString());
            return new PrzedzialCenowyDTO()
            {
                przedzial_cenowy_id = Convert.ToInt32(reader.GetValue("przedzial_cenowy_id")),
                data = jsonData,
                last_modified = Convert.ToDateTime(reader.GetValue("last_modified").ToString())
            };
        }

        public static PrzedzialCenowyDTO GeneratePrzedzialCenowyDTOWithModification(PgSqlDataReader reader)
        {
            // Removing every backslash and then the first and last characters turns the quoted
            // text "{\"a\":1}" into {"a":1}. This needs at least two characters.
            var data = reader.GetValue("data").ToString().Replace("\\", "");
            data = data.Substring(1, data.Length - 2);
            return new PrzedzialCenowyDTO()
            {
                przedzial_cenowy_id = Convert.ToInt32(reader.GetValue("przedzial_cenowy_id")),
                data = data,
                last_modified = Convert.ToDateTime(reader.GetValue("last_modified").ToString())
            };
        }
    }
}
