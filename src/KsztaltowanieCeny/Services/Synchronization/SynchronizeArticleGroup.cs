/*
 * Rebuilds the grupa_artykul table, which links each article to a price interval of its top-level
 * discount group. GenerateSimpleTree reads the parentless discount groups and their base price
 * intervals. SetArticlesIntoDisoutGroup stamps each loaded article with the id of the interval its
 * base price falls in. SaveInDB then writes the articles as JSON in multi-row inserts of 700. The
 * parameterless process truncates the table and handles every active article, while the overloads
 * taking article ids load only those articles through a group mapping table, open their own
 * SimpleConnectionHandler and insert without truncating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.GrupyRabatowe;
using SelroTro.MotoDB.Utilities.ConnectionHandler;

namespace SelroTro.MotoDB.KsztaltowanieCeny.Services.Synchronization
{
    public class SynchronizeArticleGroup
    {
        /// <summary>
        /// Connection used by every query except in the article-id overloads, which build their own
        /// handler.
        /// </summary>
        readonly IConnectionHandler _conn;
        public SynchronizeArticleGroup(IConnectionHandler conn)
        {
            _conn = conn;
        }

        public bool SynchronizeArticleGroupProcess()
        {

            // The table is emptied first and then refilled with every active article, so rows for
            // articles that are no longer active do not remain.
            QueryAndCommandHelper.SafeCommandOperation(_conn, "TRUNCATE grupa_artykul");
            var dg = GenerateSimpleTree();;
            var allArticles = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, "SELECT a.art_id, a.nr_grupy_rabatowej, a.cena_bazowa FROM artykul a WHERE a.aktywny = 'T';")
                .Select(s => new ArticleLite
                {
                    ArticleID = ConvertToNumberInt(s.art_id),
                    BasePrice = ConvertToNumberDecimal(s.cena_bazowa),
                    DiscountGroup = ConvertToNumberInt(s.nr_grupy_rabatowej)
                }).ToList();

            SetArticlesIntoDisoutGroup(dg, allArticles);
            // With 700 rows per insert, each command binds 1400 parameters, and 1500 articles
            // become batches of 700, 700 and 100.
            return SaveInDB(allArticles, 700);
        }

        /// <summary>
        /// Inserts the articles in slices of commandCount starting at index 0, 700, 1400 and so on.
        /// Only the outcome of the last slice is returned, and an empty list returns false because
        /// no command runs.
        /// </summary>
        public bool SaveInDB(List<ArticleLite> allArticles, int commandCount)
        {

            var result = false;
            for (var index = 0; index < allArticles.Count; index += commandCount)
            {
                var command = CreateCommand(allArticles.Skip(index).Take(commandCount).ToList(), out var dp);
                result = QueryAndCommandHelper.SafeCommandOperation(_conn, command, dp);
            }

            return result;

        }
        /// <summary>
        /// Builds one INSERT with a row per article, binding the JSON text to json{i} and the id to
        /// artid{i}; BasePrice is left out of the JSON by its JsonIgnore attribute.
        /// </summary>
        string CreateCommand(List<ArticleLite> article, out Dapper.DynamicParameters dp)
        {
            var comand = new System.Text.StringBuilder();
            dp = new Dapper.DynamicParameters();
            comand.Append("INSERT INTO grupa_artykul (data, article_id) VALUES ");
            for (int i = 0; i < article.Count; i++)
            {
                var str = Newtonsoft.Json.JsonConvert.SerializeObject(article[i]);
                comand.Append($" (:json{i}, :artid{i}), ");
                dp.Add($"json{i}", str);
                dp.Add($"artid{i}", article[i].ArticleID);
            }

            // Each row ends with a comma and a space, so the character at Length - 2 is the
            // trailing comma; for two articles the text then ends in (:json1, :artid1) followed by
            // a space.
            comand.Remove(comand.Length - 2, 1);

            return comand.ToString();
        }

        /// <summary>
        /// Sets PriceIntervals on the articles in place; only articles whose group is one of the
        /// tree's groups with at least one interval are visited.
        /// </summary>
        public void SetArticlesIntoDisoutGroup(List<DiscoutGroupLite> baseTree, List<ArticleLite> allArticles)
        {
            // This query is lazy and is re-evaluated for every article tested by the filter below.
            var positionsWithPriceIntervals = baseTree.Where(w => w.PriceIntervals.Any()).Select(s => s.DiscoutGroupId);
            var articleWithPriceIntervals = allArticles.Where(w => positionsWithPriceIntervals.Any(a => a == w.DiscountGroup));
            foreach (var el in articleWithPriceIntervals)
            {

                // First finds a group because the filter above kept only articles whose group id
                // occurs among the tree's groups with intervals.
                foreach (var pi in baseTree.First(w => w.DiscoutGroupId == el.DiscountGroup).PriceIntervals)
                { 
                    // The first matching interval wins, and an unmatched article keeps PriceIntervals at 0.
                    if(el.BasePrice >= pi.PriceFrom && el.BasePrice < pi.PriceTo)
                    {
                        el.PriceIntervals = pi.PriceIntervalsId;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns one entry per discount group with no parent, each holding the price intervals
        /// whose JSON has SubGroup and Rotation equal to '0'.
        /// </summary>
        public List<DiscoutGroupLite> GenerateSimpleTree()
        {

            var gr_ids = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, "SELECT gr_id FROM grupa_rabatowa WHERE rodzic_id IS NULL")
                .Select(s => (int)s.gr_id).ToList();

            // The ->> operator extracts JSON fields as text, so the numbers are parsed by the
            // helpers below, and any value that fails to parse becomes 0.
            var queryPriceInterval = @"SELECT pc.DATA ->> 'DiscoutGroup' AS dg, pc.DATA ->> 'PriceTO' AS price_to, pc.DATA ->> 'PriceFrom' AS price_from, pc.przedzial_cenowy_id 
                            FROM przedzial_cenowy pc WHERE pc.DATA ->> 'SubGroup' = '0' AND pc.DATA ->> 'Rotation' = '0' ;";
            var priceInterval = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, queryPriceInterval)
                .Select(s => new DiscoutGroupLite.PriceIntervalsLite
                {
                    DiscoutGroupId = ConvertToNumberInt(s.dg),
                    PriceFrom = ConvertToNumberDecimal(s.price_from),
                    PriceTo = ConvertToNumberDecimal(s.price_to),
                    PriceIntervalsId = ConvertToNumberInt(s.przedzial_cenowy_id)
                }).ToList();




            return CreateDiscoutGroupLite(gr_ids, priceInterval);
        }

        /// <summary>
        /// Parses with the current culture in integer style, so "12" gives 12, while "12.5" or any
        /// unparseable value gives 0.
        /// </summary>
        int ConvertToNumberInt(dynamic d)
        {            
            Int32.TryParse((string)Convert.ToString(d), out var result);
            return result;
        }

        decimal ConvertToNumberDecimal(dynamic d)
        {
            // Null, empty or unparseable input yields 0.
            string? text = Convert.ToString(d, System.Globalization.CultureInfo.InvariantCulture);
            // NumberStyles.Number accepts a sign, a decimal point and group separators, so
            // "1,234.50" gives 1234.50.
            decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var value);
            return value;

        }
        List<DiscoutGroupLite> CreateDiscoutGroupLite(List<int> dg, IEnumerable<DiscoutGroupLite.PriceIntervalsLite> pi)
        {
            var listToReturn = new List<DiscoutGroupLite>();


            for (int i = 0; i < dg.Count; i++)
            {
                // The filter captures i, so it has to be materialised with ToList in this same
                // iteration; left lazy, it would read a later value of i.
                var intervalInDg = pi.Where(w => w.DiscoutGroupId == dg[i]);

                // Where returns a sequence rather than null, so every group id gets an entry, with
                // an empty list when it has no intervals; SetArticlesIntoDisoutGroup then skips
                // such groups.
                if (intervalInDg != null)
                {
                    listToReturn.Add(new DiscoutGroupLite
                    {
                        DiscoutGroupId = dg[i],
                        PriceIntervals = intervalInDg.ToList()
                    });
                }
            }

            return listToReturn;
        }

        /// <summary>
        /// Processes only the given articles, selected by art_id_org, while ArticleID is taken from
        /// art_id. It does not use _conn, and the group comes from nr_grupy_rabatowej_ks in
        /// migr_grupy_rabat, so the join drops articles with no mapping row. Nothing is truncated
        /// first, so new rows are added to what the table already holds.
        /// </summary>
        public bool SynchronizeArticleGroupProcess(int[] articleIds)
        {
            var connection = new SimpleConnectionHandler();
            var synchronizer = new SynchronizeArticleGroup(connection);
            var discountGroups = synchronizer.GenerateSimpleTree();
            var articles = QueryAndCommandHelper.QueryResultWithTryCatch(connection, @"SELECT a.art_id, migr.nr_grupy_rabatowej_ks as  nr_grupy_rabatowej, a.cena_bazowa FROM artykul a, migr_grupy_rabat migR 
																				where a.nr_grupy_rabatowej = migR.nr_grupy_rabatowej
																				  and a.rodzaj = 'T' and a.art_id_org in :artids ", new { artids = articleIds })
                .Select(s => new ArticleLite
                {
                    ArticleID = ConvertToNumberInt(s.art_id),
                    BasePrice = ConvertToNumberDecimal(s.cena_bazowa),
                    DiscountGroup = ConvertToNumberInt(s.nr_grupy_rabatowej)
                }).ToList();

            synchronizer.SetArticlesIntoDisoutGroup(discountGroups, articles);
            return synchronizer.SaveInDB(articles, 700);
        }


        /// <summary>
        /// A top-level discount group together with the price intervals read for it.
        /// </summary>
        public class DiscoutGroupLite
        {
            public int DiscoutGroupId { get; set; }
            public List<PriceIntervalsLite> PriceIntervals { get; set; }

            public class PriceIntervalsLite
            {
                public int PriceIntervalsId { get; set; }
                public int DiscoutGroupId { get; set; }

                public decimal PriceFrom { get; set; }
                public decimal PriceTo { get; set; }
            }
        }

        public class ArticleLite
        {
            public int ArticleID { get; set; }
            public int DiscountGroup { get; set; }
            /// <summary>
            /// SubGroup and Rotation are never set in this file, so they are serialised as 0.
            /// </summary>
            public int SubGroup { get; set; }
            public int Rotation { get; set; }

            [Newtonsoft.Json.JsonIgnoreAttribute]
            public decimal BasePrice { get; set; }
            /// <summary>
            /// Id of the matched price interval, or 0 when none matched; it is written into the
            /// stored JSON.
            /// </summary>
            public int PriceIntervals { get; set;}
        }
        /// <summary>
        /// Runs the same id-based flow as the outer overload without needing an outer instance. It
        /// keeps its own copies of the conversion helpers because the outer ones are instance
        /// methods.
        /// </summary>
        public class SynchronizeArticleGroupExternal
        {
            public bool SynchronizeArticleGroupProcess(int[] articleIds)
            {
                var conn = new SimpleConnectionHandler();
                var instance = new SynchronizeArticleGroup(conn);
                var dg = instance.GenerateSimpleTree(); ;
                var allArticles = QueryAndCommandHelper.QueryResultWithTryCatch(conn, @"SELECT a.art_id, migr.nr_grupy_rabatowej_ks as  nr_grupy_rabatowej, a.cena_bazowa FROM artykul a, migr_grupy_rabat migR 
																								where a.nr_grupy_rabatowej = migR.nr_grupy_rabatowej
																								  and a.rodzaj = 'T' and a.art_id_org in :artids ", new { artids = articleIds})
                    .Select(s => new ArticleLite
                    {
                        ArticleID = ConvertToNumberInt(s.art_id),
                        BasePrice = ConvertToNumberDecimal(s.cena_bazowa),
                        DiscountGroup = ConvertToNumberInt(s.nr_grupy_rabatowej)
                    }).ToList();

                instance.SetArticlesIntoDisoutGroup(dg, allArticles);
                return instance.SaveInDB(allArticles, 700);
            }

            int ConvertToNumberInt(dynamic d)
            {
                Int32.TryParse((string)Convert.ToString(d), out var result);
                return result;
            }
            /// <summary>
            /// Same invariant-culture parsing as the outer helper, giving 0 for null, empty or
            /// unparseable text.
            /// </summary>
            decimal ConvertToNumberDecimal(dynamic d)
            {
                string? text = Convert.ToString(d, System.Globalization.CultureInfo.InvariantCulture);
                decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var value);
                return value;

            }
        }
    }
}
