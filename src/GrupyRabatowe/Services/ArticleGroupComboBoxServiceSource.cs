/*
 * Implements IUSGrupaRabatowa over two stores of an article's discount group. The extended
 * assignment lives in grupa_artykul as a JSON document (DiscountGroup, SubGroup, Rotation,
 * PriceIntervals, ArticleID) next to an article_id column. The standard group is the number in
 * artykul.nr_grupy_rabatowej, which refers to s_grupa_rabatowa. Writes go through
 * SafeCommandOperation and report success as a bool, while single-value reads use
 * SingleQueryResult, which throws on failure. Existing grupa_artykul rows are matched by the
 * ArticleID text inside the JSON, but GetPositionForArticleById reads them through the article_id
 * column.
 */
using Dapper;
using SelroTro.MotoCls.Models.KsztaltowanieCeny;
using SelroTro.MotoDB.KsztaltowanieCeny.Services;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Interfaces;
using SelroTro.Ogolne.Models;
using SelroTro.Ogolne.Slowniki.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.GrupyRabatowe.Services
{
    public class ArticleGroupComboBoxServiceSource : IUSGrupaRabatowa
    {
        private readonly IConnectionHandler _conn;

        public ArticleGroupComboBoxServiceSource(IConnectionHandler conn)
        {
            _conn = conn;
        }

        /// <summary>
        /// A null Position removes the article's entry. Otherwise this does an upsert: an existence
        /// check, then an insert or an update, each on a separate connection. An art_id of 0
        /// returns false without touching the database.
        /// </summary>
        public bool ChangeArticleDiscoutGroup(USGrupaRabatowaOnView key, int art_id)
        {
            bool changed = false;
            if (art_id != 0) // artykul do pobrania nie moze miec id = 0 wiec to safeguard w razie czego
            {
                if (key.Position == null)
                {
                    changed = RemoveFromTable(art_id);
                    return changed;
                }
                else if (!CheckIfPositionsIsAlreadyInTable(art_id)) // jesli nie ma artykulu nalezy wstawic wpis
                {
                    changed = InsertNewPosition(key, art_id);
                }
                else
                {
                    changed = UpdateExistingPosition(key, art_id);
                }
            }
            return changed;
        }
        public bool ChangeArticleDiscoutGroup(int dg, int sg, int rot, int pi, int art_id)
        {
            // The position built here is never null, so this overload always inserts or updates
            // and never removes.
            return ChangeArticleDiscoutGroup(new USGrupaRabatowaOnView() { Position = new DiscoutGroupsUnit.DiscoutGroupPosition() { DiscoutGroupId = dg, SubGroupId = sg, RotationId = rot, PriceIntervalId = pi } }, art_id);
        }

        private bool RemoveFromTable(int art_id)
        {
            // The ->> operator yields text, so the id is compared as a string; for example,
            // article 42 matches the JSON value "42".
            string command = "DELETE FROM grupa_artykul WHERE data ->> 'ArticleID' = :artString";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic> { { "artString", art_id.ToString() } });
            return _conn.SafeCommandOperation(command, dp);
        }

        private bool UpdateExistingPosition(USGrupaRabatowaOnView key, int art_id)
        {
            // Replaces the whole JSON document rather than individual keys, so every field is
            // rewritten from the given position.
            string command = "UPDATE grupa_artykul SET data = :newData WHERE data ->> 'ArticleID' = :artString";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic>
            {
                { "newData", JsonConvert.SerializeObject(new GroupJsonHelper(key.Position.DiscoutGroupId, key.Position.SubGroupId, key.Position.RotationId, key.Position.PriceIntervalId, art_id)) },
                { "artString", art_id.ToString() },
            });
            return _conn.SafeCommandOperation(command, dp);
        }

        private bool InsertNewPosition(USGrupaRabatowaOnView key, int art_id)
        {
            // The id is stored twice: as an int in article_id and inside the JSON, which the other
            // lookups match on.
            string command = "INSERT INTO grupa_artykul (data, article_id) VALUES (:newValue, :artId )";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic>
            {
                { "newValue", JsonConvert.SerializeObject(new GroupJsonHelper(key.Position.DiscoutGroupId, key.Position.SubGroupId, key.Position.RotationId, key.Position.PriceIntervalId, art_id)) },
                { "artId", art_id },
            });
            return _conn.SafeCommandOperation(command, dp);
        }

        private bool CheckIfPositionsIsAlreadyInTable(int art_id)
        {
            string query = "SELECT EXISTS (SELECT * FROM grupa_artykul WHERE DATA ->> 'ArticleID' = :artString)";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic> { { "artString", art_id.ToString() } });
            // An error here throws out of ChangeArticleDiscoutGroup instead of returning false.
            return _conn.SingleQueryResult<bool>(query, dp);
        }

        public List<USGrupaRabatowaOnView> GetArticleGroups()
        {
            return new SelroTro.MotoDB.Slowniki.GrupyRabatowe.DiscoutGroupTree(_conn).GetTreeWithName();
        }

        /// <summary>
        /// A basePrice of -1 keeps the stored price interval, and any other value recomputes it.
        /// With no row, json is null and all four ids stay 0.
        /// </summary>
        public DiscoutGroupsUnit.DiscoutGroupPosition GetPositionForArticleById(int articleId, decimal basePrice = -1)
        {
            var dgp = new DiscoutGroupsUnit.DiscoutGroupPosition();
            string query = @"SELECT data 
				--DATA ->> 'DiscountGroup' as dg, DATA ->> 'SubGroup' as sg, DATA ->> 'Rotation' as rot, DATA ->> 'PriceIntervals' as pi 
					from grupa_artykul ga WHERE article_Id = :articleId";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic> { { "articleId", articleId } });
            var json = _conn.SingleQueryResult<string>(query, dp);

            if (json != null)
            {
                // Rootobject's property names match the keys written by GroupJsonHelper, so a
                // stored document maps straight back.
                var tmp = JsonConvert.DeserializeObject<Rootobject>(json);
                dgp.DiscoutGroupId = tmp.DiscountGroup;
                dgp.SubGroupId = tmp.SubGroup;
                dgp.RotationId = tmp.Rotation;
                dgp.PriceIntervalId = tmp.PriceIntervals;
            }

            if (basePrice != -1)
            {
                dgp.PriceIntervalId = GetPriceInterval(dgp, basePrice);
            }
            return dgp;
        }
        /// <summary>
        /// Uses half-open intervals [PriceFrom, PriceTO): with intervals 0–100 and 100–200, a
        /// basePrice of 100 falls into the second. A later match overwrites an earlier one, and no
        /// match gives 0.
        /// </summary>
        private int GetPriceInterval(DiscoutGroupsUnit.DiscoutGroupPosition dgp, decimal basePrice)
        {
            int priceinterval = 0;
            PriceIntervalSource pricesource = new PriceIntervalSource();

            foreach (PrzedzialCenowyDTO item in pricesource.GetPositions(dgp))
            {
                PriceIntervals priceinter = JsonConvert.DeserializeObject<PriceIntervals>(item.data);
                if (priceinter.PriceFrom <= basePrice && basePrice < priceinter.PriceTO)
                {
                    priceinterval = item.przedzial_cenowy_id;
                }
            }

            return priceinterval;
        }

        public List<KeyValuePair<string, int>> GetStandardArticleGroups()
        {
            string query = @"SELECT sgr.nr_grupy_rabatowej, sgr.nazwa FROM s_grupa_rabatowa sgr " +
                "ORDER BY sgr.nazwa";
            // Pairs are (name, number), ordered by name; if the query fails, the result is an
            // empty list.
            return _conn.QueryResultWithTryCatch(query).Select(s => new KeyValuePair<string, int>(s.nazwa, (int)s.nr_grupy_rabatowej)).ToList();
        }

        public int GetStandardPositionForArticleById(int articleId)
        {
            string query = "SELECT a.nr_grupy_rabatowej FROM artykul a WHERE a.art_id = :articleId";
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic>
            {
                { "articleId", articleId },
            });
            // Returns 0 when no artykul row has this id.
            return _conn.SingleQueryResult<int>(query, dp);
        }

        /// <summary>
        /// Changes only the standard group in artykul and leaves grupa_artykul alone. A value of -1
        /// resets the article to the group named 'DOMYSLNA'; if no group has that name, 0 is
        /// written.
        /// </summary>
        public bool ChangeArticleDiscoutGroup(int newDiscoutGroup, int art_id)
        {

            string query = "UPDATE artykul SET nr_grupy_rabatowej = :newDiscoutGroup WHERE art_id = :art_id";
            if (newDiscoutGroup == -1)
            {
                newDiscoutGroup = _conn.SingleQueryResult<int>("SELECT nr_grupy_rabatowej FROM s_grupa_rabatowa WHERE nazwa = 'DOMYSLNA'");
            }
            var dp = _conn.GenerateDynamicParameters(new Dictionary<string, dynamic> { { "art_id", art_id }, { "newDiscoutGroup", newDiscoutGroup } });
            return _conn.SafeCommandOperation(query, dp);
        }

        /// <summary>
        /// Deserialization target for the JSON in grupa_artykul.data.
        /// </summary>
        public class Rootobject
        {
            public int Rotation { get; set; }
            public int SubGroup { get; set; }
            public int ArticleID { get; set; }
            public int DiscountGroup { get; set; }
            public int PriceIntervals { get; set; }
        }

        /// <summary>
        /// Serialization shape for grupa_artykul.data. With default serializer settings, its
        /// settable ID and grupa_artykul properties are also written, as 0 and null.
        /// </summary>
        private class GroupJsonHelper
        {
            public GroupJsonHelper(int dg, int sg, int rot, int pi, int art)
            {
                DiscountGroup = dg;
                SubGroup = sg;
                Rotation = rot;
                PriceIntervals = pi;
                ArticleID = art;
            }

            public int ID { get; set; }
            public int DiscountGroup { get; }
            public int SubGroup { get; }
            public int Rotation { get; }
            public int PriceIntervals { get; }
            public int ArticleID { get; }
            public string grupa_artykul { get; set; }
        }
        /// <summary>
        /// Shape of PrzedzialCenowyDTO.data; only PriceFrom and PriceTO are read here.
        /// </summary>
        public class PriceIntervals
        {
            public int ID { get; set; }
            public int DiscoutGroup { get; set; }
            public int SubGroup { get; set; }
            public int Rotation { get; set; }
            public decimal PriceFrom { get; set; }
            public decimal PriceTO { get; set; }
            public decimal DefaultValue { get; set; }
            public System.DateTime LastModified { get; set; }
        }
    }
}
