/*
 * Builds SQL text for article queries and deletions. RemovePositions and InClause join values into
 * comma lists for IN clauses. CreateWhereArticleStatement turns a FiltersDTO into a WHERE clause
 * whose colon-prefixed placeholders match the DynamicParameters it returns through the out
 * argument, so the caller must pass both to the same query.
 */
using Dapper;
using SelroTro.Ogolne.Dto.KsztaltowanieCeny;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Extensions
{
    public static class CrudDbOperationsExtensions
    {
        /// <summary>
        /// Ids are joined as "id, " and the trailing ", " is cut off, so {3, 7} with table t and
        /// field f gives "DELETE FROM t WHERE f IN (3, 7)". At least one id is needed, because the
        /// cut is based on length.
        /// </summary>
        public static string RemovePositions(this int[] ids, string tableName, string fieldToFilter)
        {
            string query = "DELETE FROM " + tableName + " WHERE " + fieldToFilter + " IN (";
            string idsString = "";
            foreach (var item in ids)
            {
                idsString += string.Format("{0}, ", item);
            }
            idsString = idsString.Substring(0, idsString.Length - 2);
            idsString += ")";
            query += idsString;

            return query;
        }

        public static string CreateWhereArticleStatement(this FiltersDTO filters, out DynamicParameters setDbFilter)
        {
            var parameters = new DynamicParameters();
            // Every clause starts from active articles of kind 'T', and each filter below appends
            // an "and ..." condition with a trailing space.
            string statement = "WHERE aktywny = 'T' AND rodzaj = 'T' ";

            if (filters.SelectedDG != null)
            {
                // The discount group is matched by its name, which resolves to gr_id, and then
                // through the JSON fields of grupa_artykul to article ids.
                statement += "and art_id IN (SELECT CAST(data ->> 'ArticleID' AS INTEGER) FROM grupa_artykul WHERE CAST(data ->> 'DiscountGroup' AS INTEGER) = (select gr_id from grupa_rabatowa where nazwa_grupy = :discountGroup )) ";
                parameters.Add("discountGroup", filters.SelectedDG);
            }

            if (!string.IsNullOrEmpty(filters.Prefix))
            {
                statement += "and prefiks = :prefix ";
                parameters.Add("prefix", filters.Prefix);
            }
            if (!string.IsNullOrEmpty(filters.Index))
            {
                statement += "and indeks LIKE :index ";
                // Index and name are wrapped in % so LIKE matches any substring.
                parameters.Add("index", "%" + filters.Index + "%");
            }
            if (!string.IsNullOrEmpty(filters.Name))
            {
                statement += "and nazwa LIKE :name ";
                parameters.Add("name", "%" + filters.Name + "%");
            }
            if (!string.IsNullOrEmpty(filters.ArticleRotation))
            {
                statement += "and rotacja = :articleRotation ";
                parameters.Add("articleRotation", filters.ArticleRotation);
            }
            if (filters.PriceFrom >= 0)
            {
                statement += "and podstawowa_cena_zbytu >= :priceFrom ";
                parameters.Add("priceFrom", filters.PriceFrom);
            }
            // An upper bound is added only when it exceeds the lower one, so PriceFrom 0 and
            // PriceTo 0 filter only on ">= 0".
            if (filters.PriceFrom < filters.PriceTo)
            {
                statement += "and podstawowa_cena_zbytu <= :priceTo ";
                parameters.Add("priceTo", filters.PriceTo);
            }
            if (filters.PriceBaseFrom >= 0)
            {
                statement += "and cena_bazowa >= :priceBaseFrom ";
                parameters.Add("priceBaseFrom", filters.PriceBaseFrom);
            }
            if (filters.PriceBaseFrom < filters.PriceBaseTo)
            {
                statement += "and cena_bazowa <= :priceBaseTo ";
                parameters.Add("priceBaseTo", filters.PriceBaseTo);
            }
            if (filters.NewArticles)
            {
                statement += "and nowosc = 'T' ";
            }
            // priceModifier is always bound, and zero or negative values become 1.
            parameters.Add("priceModifier", (filters.PriceModifier <= 0) ? 1 : filters.PriceModifier);
            setDbFilter = parameters;

            return statement;
        }

        /// <summary>
        /// Joins the items with commas and no spaces or quotes, so {"a","b"} gives "a,b". An empty
        /// input leaves nothing to trim.
        /// </summary>
        internal static object InClause(this IEnumerable<string> changeIDs)
        {
            string idsString = string.Empty;
            foreach (string item in changeIDs)
            {
                idsString = idsString + item + ",";
            }
            return idsString.Substring(0, idsString.Length - 1);
        }
    }
}
