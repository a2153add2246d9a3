/*
 * Converts between JSON text and the price-shaping DTOs using Newtonsoft.Json, and adds small
 * string and number helpers. CreateGruaArtykulDTO combines them: it deserializes a reader's JSON
 * "data" column, then overwrites the result's ID with the row's "id" column.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoCls.KsztaltowanieCeny.Services.Converter;
using Newtonsoft.Json;
using System;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Helpers
{
    public static class Converters
    {
        public static GrupaArtykulDTO ConvertToGrupaArtykul(string json)
        {
            return JsonConvert.DeserializeObject<GrupaArtykulDTO>(json);

        }

        public static PrzedzialCenowyDTO ConvertToPrzedzialCenowy(string json)
        {
            return JsonConvert.DeserializeObject<PrzedzialCenowyDTO>(json);
        }

        public static DiscountRangeDTO ConvertToDiscountRange(string json)
        {
            return JsonConvert.DeserializeObject<DiscountRangeDTO>(json);
        }


        public static string ConverToJson(object art)
        {

            return JsonConvert.SerializeObject(art);
        }

        /// <summary>
        /// Konwersja tablicy na string.
        /// </summary>
        /// <param name="array"> Tablica danych </param>
        /// <returns> Tablica jako string. </returns>
        public static string ConvertArrayToString(int[] array)
        {
            // Every element gets a trailing comma, and the last one is cut off below; for example
            // [1, 2, 3] builds "1,2,3," and returns "1,2,3". An empty array returns "", and a null
            // array throws NullReferenceException on Length.
            string res = "";

            for (int i = 0; i < array.Length; i++)
            {
                res = res + array[i].ToString() + ",";
            }
            if (res.Length == 0)
                return res;
            return res.Substring(0, res.Length - 1);
        }

        // Usuniecie niepotrzebnych znakow.
        public static string RemoveUnwantedCharacters(string s)
        {
            string jsonTmp = s.Replace("\\", "");
                        
            // Drops the first and last character of the unescaped text, which are expected to be
            // wrapping quotes. Text shorter than 2 characters throws here.
            jsonTmp = jsonTmp.Substring(1, jsonTmp.Length - 2);
            // After trimming, fewer than 6 characters makes this Substring throw
            // ArgumentOutOfRangeException.
            if (jsonTmp.Substring(2,4) == "data")
            {
                // After trimming, a text such as {"data": {"x":1}} loses its first 9 characters,
                // giving {"x":1}}, and the next line keeps it only through the first '}', giving
                // {"x":1}.
                jsonTmp = jsonTmp.Substring(9,jsonTmp.Length - 9);
                jsonTmp = jsonTmp.Substring(0, jsonTmp.IndexOf('}') + 1);
            }


            return jsonTmp;
        }

        /// <summary>
        /// Stowrzenie GrupaArtykulDTO
        /// </summary>
        public static GrupaArtykulDTO CreateGruaArtykulDTO(Devart.Data.PostgreSql.PgSqlDataReader reader)
        {
            var dto = ConvertToGrupaArtykul(reader.GetValue("data").ToString());

            // The id column wins over any ID carried inside the JSON.
            int id = Convert.ToInt32(reader.GetValue("id").ToString());
            dto.ID = id;

            return dto;
        }

        public static int GetValue(dynamic d)
        {
            // A value that is not integer text, such as "abc", fails TryParse and leaves res at 0,
            // so 0 is returned; "12" returns 12.
            Int32.TryParse((string)Convert.ToString(d), out int res);
            return res;
        }
    }
}
