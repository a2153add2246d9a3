/*
 * Maintains the discount-group dictionary table, where each row is keyed by a JSON object of four
 * ids (discount group, subgroup, rotation, price interval) and stores a JSON array of per-profile
 * values plus a minimum margin. Reads resolve those rows into position/value objects, with
 * optional fallback default values from joined tables. Writes and deletes match rows by comparing
 * each key field as text, so every id is turned into a string before binding. Inserting from a
 * parent value first resolves the missing ids by name, then hands the position to a cross-module
 * source with SaveNew as the saving callback. Deletion also asks that cross-module source to
 * remove the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Slowniki.Models;
using SelroTro.MotoDB.GrupyRabatowe;
using SelroTro.MotoDB.Slowniki.GrupyRabatowe.CrossModulesOperationsSource;
using SelroTro.MotoDB.Slowniki.GrupyRabatowe.Abstract;
using Devart.Data.PostgreSql;
using Dapper;
using Newtonsoft.Json;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe
{
    public class DictionaryDiscoutGroupSource: IDictionaryDiscoutGroupSource
    {
        /// <summary>
        /// Connection handler shared by every query here; it is also handed to the cross-module
        /// source so both work against the same database.
        /// </summary>
        private IConnectionHandler _conn;

        /// <summary>
        /// Cross-module source used after deletes and for adding new positions; it is built in the
        /// constructor from the same connection handler.
        /// </summary>
        private DiscoutGroupCrossModuleSource _slowniki_grupy_rabatowe;

        /// <summary>
        /// Used only by the two profile-filtered SELECTs built with string formatting; the other
        /// queries name the table directly.
        /// </summary>
        private const string TableName = "slowniki_grupy_rabatowe";

        public DictionaryDiscoutGroupSource(IConnectionHandler conn) {

            _conn = conn;

            _slowniki_grupy_rabatowe = new DiscoutGroupCrossModuleSource(conn);
        }

        /// <summary>
        /// Overwrites the values, minimum margin and modification time of the row whose four key
        /// fields all match the position; if no row matches, nothing is inserted. The ids are bound
        /// as strings because -&gt;&gt; yields text, e.g. RotationId 5 is compared as "5".
        /// </summary>
        internal void Edit(DiscoutGroupsUnit position)
        {
            string query = $@"UPDATE slowniki_grupy_rabatowe 
                                SET stored = :pos, modified_date = now(), min_marza = :margin 
                                WHERE slgr_id ->> 'RotationId' = :v1 AND slgr_id ->> 'SubGroupId' = :v2  
                                AND slgr_id ->> 'DiscoutGroupId' = :v3 AND slgr_id ->> 'PriceIntervalId' = :v4;";

            var parameters = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                { "pos", JsonConvert.SerializeObject(position.PositionValues) },
                { "v1", position.Position.RotationId.ToString() },
                { "v2", position.Position.SubGroupId.ToString() },
                { "v3", position.Position.DiscoutGroupId.ToString() },
                { "v4", position.Position.PriceIntervalId.ToString() },
                { "margin", position.MinMargin }
            });

            QueryAndCommandHelper.SafeCommandOperation(_conn, query, parameters, "Edytowanie pozycji discout group unit");
        }

        /// <summary>
        /// Returns, for each row that holds a value for the given profile, its decoded key paired
        /// with that profile's id and value.
        /// </summary>
        internal List<Tuple<DiscoutGroupsUnit.DiscoutGroupPosition, KeyValuePair<int, decimal>>> GetValuesFrom_slowniki_grupy_rabatowe(int profileId)
        {
            // The doubled braces in the interpolated string become literal braces, so for
            // profileId 3 the filter reads stored @> '[{"ProfileId": 3}]' and keeps rows whose
            // array has any element containing ProfileId 3.
            var query = $"SELECT slgr_id, stored FROM {TableName} WHERE  \"stored\" @> '[{{\"ProfileId\": {profileId}}}]'; ";

            return QueryAndCommandHelper.QueryResultWithTryCatch(_conn, query).Select(s => new Tuple<DiscoutGroupsUnit.DiscoutGroupPosition, KeyValuePair<int, decimal>>(
                    JsonConvert.DeserializeObject<DiscoutGroupsUnit.DiscoutGroupPosition>(s.slgr_id),
                    ConvertToDictionary(s.stored, profileId)
                    )).ToList();
        }

        /// <summary>
        /// Picks the entry for one profile out of a stored JSON array; a null column or a missing
        /// profile both yield the default pair (0, 0), so callers cannot tell those two cases apart
        /// by shape alone.
        /// </summary>
        private KeyValuePair<int, decimal> ConvertToDictionary(dynamic d, int profileNo)
        {
            var values = new KeyValuePair<int, decimal>();
            if (d == null)
                return values;
            List<ProfileValue> profiles = JsonConvert.DeserializeObject<List<ProfileValue>>(d);
            var v = profiles.FirstOrDefault(w=>w.ProfileId == profileNo);

            if (v != null)
            {
                values = new KeyValuePair<int, decimal>(v.ProfileId, v.Value);
            }

            return values;
        }

        /// <summary>
        /// Shape of one element of the stored JSON array as read by ConvertToDictionary.
        /// </summary>
        public class ProfileValue
        {
            public int ProfileId { get; set; }
            public decimal Value{ get; set;}
        }

        /// <summary>
        /// Chooses how wide the delete is from the position type, then always asks the cross-module
        /// source to remove the same position, whatever the local delete returned. The result
        /// reflects only the local delete.
        /// </summary>
        internal bool RemoveDiscountGroup(DiscoutGroupsUnit.DiscoutGroupPosition pos, DictionaryPositionType positionType)
        {
            var isDeleted = false;
            switch (positionType)
            {
                // A whole group deletes every row with that DiscoutGroupId, whatever its subgroup,
                // rotation or price interval.
                case DictionaryPositionType.Grupa:
                    isDeleted = RemoveDiscoutGroupFromDictionary(pos.DiscoutGroupId);
                    break;
                // A subgroup deletes every row with that group and subgroup pair, across all
                // rotations and price intervals.
                case DictionaryPositionType.Podgrupa:
                    isDeleted = RemoveSubGroupFromDictionary(pos.DiscoutGroupId, pos.SubGroupId);
                    break;
                case DictionaryPositionType.InneKategorie:
                    if (pos.SubGroupId > 0)
                    {
                        isDeleted = RemoveRotationOnlyFromDictionary(pos.DiscoutGroupId, pos.RotationId);
                    }
                    else
                    {
                        isDeleted = RemoveRotationPlusFromDictionary(pos.DiscoutGroupId, pos.RotationId, pos.SubGroupId);
                    }
                    break;
                // A price interval deletes only the row matching all four key fields.
                case DictionaryPositionType.PolaCenowe:
                    isDeleted = RemoveDiscoutGroupFromDictionary(pos);
                    break;
                // Unknown position types delete nothing locally, but the cross-module removal
                // below still runs.
                default:
                    isDeleted = false;
                    break;
            }

            _slowniki_grupy_rabatowe.RemovePositionFromTable(pos, positionType);

            return isDeleted;
        }

        /// <summary>
        /// Removes exactly one key combination; this overload is chosen for price-interval
        /// positions.
        /// </summary>
        private bool RemoveDiscoutGroupFromDictionary(DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            var query = $@"DELETE FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'DiscoutGroupId' = :dg AND slgr_id ->> 'RotationId' = :rot 
                            AND slgr_id ->> 'SubGroupId' = :sg AND slgr_id ->> 'PriceIntervalId' = :pi";

            return QueryAndCommandHelper.SafeCommandOperation(_conn, query,
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                {
                    { "dg", pos.DiscoutGroupId.ToString() },
                    { "rot", pos.RotationId.ToString() },
                    { "sg", pos.SubGroupId.ToString() },
                    { "pi", pos.PriceIntervalId.ToString() }
                }));
        }

        /// <summary>
        /// Matches group, rotation and subgroup, so rows differing only in price interval are
        /// removed together.
        /// </summary>
        private bool RemoveRotationPlusFromDictionary(int discoutGroupId, int rotationId, int subGroupId)
        {
            var query = $@"DELETE FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'DiscoutGroupId' = :dg AND slgr_id ->> 'RotationId' = :rot AND slgr_id ->> 'SubGroupId' = :sg";

            return QueryAndCommandHelper.SafeCommandOperation(_conn, query,
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                {
                    { "dg", discoutGroupId.ToString() },
                    { "rot", rotationId.ToString() },
                    { "sg", subGroupId.ToString() },
                }));
        }

        /// <summary>
        /// Matches only group and rotation, so every subgroup and price interval under that
        /// rotation is removed.
        /// </summary>
        private bool RemoveRotationOnlyFromDictionary(int discoutGroupId, int rotationId)
        {
            var query = $@"DELETE FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'DiscoutGroupId' = :dg AND slgr_id ->> 'RotationId' = :rot";

            return QueryAndCommandHelper.SafeCommandOperation(_conn, query,
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                    {
                        { "dg", discoutGroupId.ToString() },
                        { "rot", rotationId.ToString() },
                    }));
        }

        /// <summary>
        /// Matches group and subgroup, leaving the rotation and price interval unconstrained.
        /// </summary>
        private bool RemoveSubGroupFromDictionary(int discoutGroupId, int subGroupId)
        {
            var query = $@"DELETE FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'DiscoutGroupId' = :dg AND slgr_id ->> 'SubGroupId' = :sg";

            return QueryAndCommandHelper.SafeCommandOperation(_conn, query,
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                    {
                        { "dg", discoutGroupId.ToString() },
                        { "sg", subGroupId.ToString() },
                    }));
        }

        /// <summary>
        /// Widest delete: every row carrying this DiscoutGroupId in its key.
        /// </summary>
        private bool RemoveDiscoutGroupFromDictionary(int id)
        {
            var query = $@"DELETE FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'DiscoutGroupId' = :id";
            return QueryAndCommandHelper.SafeCommandOperation(_conn, query,
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                    {
                        { "id", id.ToString() },
                    }));
        }

        /// <summary>
        /// Upsert in two steps: checks for an existing row with the same four key fields, then
        /// either updates its values and margin or inserts a new row keyed by the serialized
        /// position.
        /// </summary>
        internal void Edit(DiscoutGroupUnitName position)
        {
            string query = string.Empty;
            var parameters = new DynamicParameters();

            if (IsPositionAlreadyInDictionary(position))
            {
                query = $@"UPDATE slowniki_grupy_rabatowe 
                                SET stored = :pos, modified_date = now(), min_marza = :margin
                                WHERE slgr_id ->> 'RotationId' = :v1 AND slgr_id ->> 'SubGroupId' = :v2  
                                AND slgr_id ->> 'DiscoutGroupId' = :v3 AND slgr_id ->> 'PriceIntervalId' = :v4;";

                parameters = QueryAndCommandHelper.GenerateDynamicParameters (_conn, new Dictionary<string, object>() 
                { 
                    { "pos", JsonConvert.SerializeObject(position.DiscoutGroupsUnit.PositionValues) },
                    { "v1", position.DiscoutGroupsUnit.Position.RotationId.ToString() },
                    { "v2", position.DiscoutGroupsUnit.Position.SubGroupId.ToString() },
                    { "v3", position.DiscoutGroupsUnit.Position.DiscoutGroupId.ToString() },
                    { "v4", position.DiscoutGroupsUnit.Position.PriceIntervalId.ToString() },
                    { "margin", position.DiscoutGroupsUnit.MinMargin }
                });
            }
            else
            {
                // A new row gets the whole position serialized as its key, so later lookups by ->>
                // find it through the same four field names.
                query = @"INSERT INTO slowniki_grupy_rabatowe (slgr_id, stored, min_marza) VALUES (:position, :stored, :margin);";

                parameters = QueryAndCommandHelper.GenerateDynamicParameters (_conn, new Dictionary<string, object>() 
                { 
                    { "margin", position.DiscoutGroupsUnit.MinMargin },
                    { "position", JsonConvert.SerializeObject(position.DiscoutGroupsUnit.Position) },
                    { "stored", JsonConvert.SerializeObject(position.DiscoutGroupsUnit.PositionValues) },
                });
            }

            QueryAndCommandHelper.SafeCommandOperation (_conn, query, parameters, "Edytowanie pozycji discout group unit");
        }

        /// <summary>
        /// Reports whether a row with the same four key fields already exists, using the same text
        /// comparison as the update so both agree on a match.
        /// </summary>
        private bool IsPositionAlreadyInDictionary(DiscoutGroupUnitName position)
        {
            string query = $@"SELECT EXISTS (SELECT 1 FROM slowniki_grupy_rabatowe WHERE slgr_id ->> 'RotationId' = :v1 AND slgr_id ->> 'SubGroupId' = :v2  
                                AND slgr_id ->> 'DiscoutGroupId' = :v3 AND slgr_id->> 'PriceIntervalId' = :v4);";

            var parameters = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                { "v1", position.DiscoutGroupsUnit.Position.RotationId.ToString() },
                { "v2", position.DiscoutGroupsUnit.Position.SubGroupId.ToString() },
                { "v3", position.DiscoutGroupsUnit.Position.DiscoutGroupId.ToString() },
                { "v4", position.DiscoutGroupsUnit.Position.PriceIntervalId.ToString() }
            });
            return QueryAndCommandHelper.SingleQueryResult<Boolean>(_conn, query, parameters);
        }

        /// <summary>
        /// Returns every profile/group/value row from rabat_profil without filtering, as untyped
        /// rows.
        /// </summary>
        public IList<object> GetProfiles() {

            string query = "SELECT nr_grupy_rabatowej, nr_profilu, wartosc from rabat_profil;";

            var result = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, query, "Pobieranie profili rabatowych");

            return result.ToList();
        }

        /// <summary>
        /// Only top-level groups are listed (rodzic_id IS NULL); the LEFT JOIN keeps groups without
        /// a margin row, whose min_marza then comes back null.
        /// </summary>
        public IList<object> GetDiscoutGroups()
        {
            string query = $@"SELECT gr.gr_id, gr.domyslny_rabat, rab.min_marza 
                                FROM grupa_rabatowa gr
                                LEFT JOIN s_grupa_rabatowa rab ON rab.nr_grupy_rabatowej = gr.gr_id 
                                WHERE gr.rodzic_id IS NULL;";

            var result = QueryAndCommandHelper.QueryResultWithTryCatch(_conn, query, "Pobieranie grup rabatowych");

            return result.ToList();
        }

        /// <summary>
        /// Loads every dictionary row with a default value taken from the most specific source that
        /// has one: the price interval's DefaultValue, then the rotation, then the subgroup, then
        /// the group, else 0.0. For a row whose price interval has no DefaultValue but whose
        /// rotation has 2.5, default_value is 2.5.
        /// </summary>
        internal List<DiscoutGroupsUnit> GetAll()
        {
            string query = @"SELECT slgr.slgr_id, slgr.stored, slgr.min_marza, gr.czy_nowa,
                                    CASE 
                                        WHEN pc.data->>'DefaultValue' IS NOT NULL THEN CAST(pc.data->>'DefaultValue' AS float)
                                        WHEN r.wartosc_domyslna IS NOT NULL THEN r.wartosc_domyslna
                                        WHEN sgr.domyslny_rabat  IS NOT NULL THEN sgr.domyslny_rabat 
                                        WHEN gr.domyslny_rabat  IS NOT NULL THEN gr.domyslny_rabat 
                                        ELSE 0.0
                                    END AS default_value 
                                FROM mbiz.slowniki_grupy_rabatowe slgr
                                   LEFT JOIN mbiz.grupa_rabatowa gr ON gr.gr_id = CAST(slgr.slgr_id->>'DiscoutGroupId' AS int)
                                   LEFT JOIN mbiz.grupa_rabatowa sgr ON sgr.gr_id = CAST(slgr.slgr_id->>'SubGroupId' AS int)
                                   LEFT JOIN mbiz.rotacja r ON r.rot_id = CAST(slgr.slgr_id->>'RotationId' AS int)
                                   LEFT JOIN mbiz.przedzial_cenowy pc ON pc.przedzial_cenowy_id = CAST(slgr.slgr_id->>'PriceIntervalId' AS int)";

            return QueryAndCommandHelper.QueryResultWithTryCatch(_conn, query).Select(
                s => new DiscoutGroupsUnit()
                {
                    Position = JsonConvert.DeserializeObject<DiscoutGroupsUnit.DiscoutGroupPosition>(s.slgr_id),
                    PositionValues = JsonConvert.DeserializeObject<List<DiscoutGroupsUnit.DiscoutGroupValues>>(s.stored),
                    MinMargin = s.min_marza,
                    DefaultValue = (float)s.default_value,
                    CzyNowa = s.czy_nowa != null ? (bool)s.czy_nowa : true
                }).ToList();
        }

        /// <summary>
        /// Compares the given string against the whole slgr_id value, not a single key field, so it
        /// must describe the full key.
        /// </summary>
        internal decimal GetMinMarginByPosition(string position) 
        {
            string query = "SELECT slgr.min_marza FROM slowniki_grupy_rabatowe slgr WHERE slgr_id = :slgr ";

            return QueryAndCommandHelper.SingleQueryResult<decimal>(_conn, query, new { slgr = position });
        }

        /// <summary>
        /// Inserts one row with the serialized position as key and the serialized values list as
        /// stored; it is also passed as the save callback in SaveNewBasedOnParentValue.
        /// </summary>
        internal void SaveNew(DiscoutGroupsUnit pos)
        {
            var query = $@"INSERT INTO slowniki_grupy_rabatowe (slgr_id, stored, min_marza) VALUES (:id, :position, :margin) ;";

            var parameters = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
            {
                { "id", JsonConvert.SerializeObject(pos.Position) },
                { "position", JsonConvert.SerializeObject(pos.PositionValues) },
                { "margin", pos.MinMargin }
            });

            QueryAndCommandHelper.SafeCommandOperation(_conn, query, parameters, "Zapisywanie nowego obiektu do slownika");
        }

        /// <summary>
        /// Fills the missing ids of pos by name lookups, then lets the cross-module source add it
        /// through SaveNew. The order matters: the subgroup lookup uses the group id as parent, the
        /// rotation lookup uses the subgroup or group id, and the price-interval lookup filters on
        /// all three.
        /// </summary>
        internal bool SaveNewBasedOnParentValue(object helperData, DictionaryPositionType positionType, DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            var executed = true;
            GetDiscoutGroupId(positionType, helperData, pos);
            GetSubgroup(positionType, helperData, pos);
            GetRotation(positionType, helperData, pos);
            GetPriceIntervalID(helperData, positionType, pos);

            _slowniki_grupy_rabatowe.AddNewPosition(SaveNew, pos);

            return executed;
        }

        /// <summary>
        /// For subgroup positions, helperData is the subgroup name and must be a string; the match
        /// is limited to children of the already resolved group.
        /// </summary>
        private void GetSubgroup(DictionaryPositionType positionType, object helperData, DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            if (positionType == DictionaryPositionType.Podgrupa)
            {
                pos.SubGroupId = QueryAndCommandHelper.SingleQueryResult<int>(_conn, @"SELECT gr.gr_id FROM grupa_rabatowa gr WHERE gr.nazwa_grupy = :name AND gr.rodzic_id = :id",
                    QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "name", (string)helperData },
                                                                                                        { "id", pos.DiscoutGroupId }
                    }));
            }
        }

        /// <summary>
        /// For these positions helperData is the rotation name; the rotation is looked up under the
        /// subgroup when one is set, else under the group, e.g. SubGroupId 0 and DiscoutGroupId 7
        /// searches grupa_id 7.
        /// </summary>
        private void GetRotation(DictionaryPositionType positionType, object helperData, DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            if (positionType == DictionaryPositionType.InneKategorie)
            {
                var id = pos.SubGroupId > 0 ? pos.SubGroupId : pos.DiscoutGroupId;
                pos.RotationId = QueryAndCommandHelper.SingleQueryResult<int>(_conn, @"SELECT r.rot_id FROM rotacja r WHERE r.nazwa_rotacji = :name AND r.grupa_id = :id",
                    QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "name",  (string)helperData},
                                                                                                        { "id", id }
                    }));
            }
        }

        /// <summary>
        /// Only looks up the group when pos has none yet, treating helperData as the group name;
        /// positions that already carry a group id keep it.
        /// </summary>
        private void GetDiscoutGroupId(DictionaryPositionType positionType, object helperData, DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            if (pos.DiscoutGroupId == 0)
            {
                pos.DiscoutGroupId = QueryAndCommandHelper.SingleQueryResult<int>(_conn, @"SELECT gr_id FROM grupa_rabatowa s WHERE s.nazwa_grupy = :name",
                QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object> { { "name", (string)helperData } }));
            }
        }

        /// <summary>
        /// For price-interval positions, helperData must be a Dictionary&lt;string, decimal&gt;
        /// holding PriceFrom and PriceTo; the interval is found by those bounds and the group,
        /// narrowed by rotation and subgroup when they are set.
        /// </summary>
        private void GetPriceIntervalID(object helperData, DictionaryPositionType positionType, DiscoutGroupsUnit.DiscoutGroupPosition pos)
        {
            var additionalQuery = string.Empty;
            if (positionType == DictionaryPositionType.PolaCenowe)
            {
                var values = helperData as Dictionary<string, decimal>;
                var priceFrom = values["PriceFrom"];
                var priceTo = values["PriceTo"];

                var param = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>
                {
                    { "priceFrom", priceFrom },
                    { "priceTo", priceTo },
                    { "dg", pos.DiscoutGroupId.ToString() }
                });    

                // Extra filters are added only for ids above zero, so an interval is matched at
                // the most specific level the position defines.
                if (pos.RotationId > 0 && pos.SubGroupId > 0)
                {
                    additionalQuery = @" AND pc.data ->> 'Rotation' = :rot AND pc.data ->> 'SubGroup' = :sg ";
                    
                    param.Add("rot", pos.RotationId.ToString());
                    param.Add("sg", pos.SubGroupId.ToString());
                }
                else if (pos.RotationId > 0)
                {
                    additionalQuery = " AND pc.data ->> 'Rotation' = :rot ";

                    param.Add("rot", pos.RotationId.ToString());
                }
                else if (pos.SubGroupId > 0)
                {
                    additionalQuery = " AND pc.data ->> 'SubGroup' = :sg ";

                    param.Add("sg", pos.SubGroupId.ToString());
                }

                pos.PriceIntervalId = QueryAndCommandHelper.SingleQueryResult<int>(_conn, @"SELECT pc.przedzial_cenowy_id FROM przedzial_cenowy pc WHERE CAST(pc.data ->> 'PriceFrom' AS NUMERIC) = :priceFrom AND CAST(pc.data ->> 'PriceTO' AS NUMERIC) = :priceTo AND pc.data ->> 'DiscoutGroup' = :dg " + additionalQuery, param);
            }
        }

        /// <summary>
        /// Reports true when the dictionary table has at least one row and false when it is empty.
        /// </summary>
        public bool IsSynchronized()
        {
            int? result = 0;
            string query = @"SELECT COUNT(*) FROM slowniki_grupy_rabatowe";
            
                // The connection is opened here and disposed by the using block right after the
                // count is read.
                using (var connection = _conn.Open())
                {
                    result = connection.QuerySingle<int?>(query);
                }

            
            if (result.HasValue && result > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// TRUNCATE empties the whole table in one statement rather than deleting row by row.
        /// </summary>
        public void RemoveAllPositions()
        {
            QueryAndCommandHelper.SafeCommandOperation(_conn, @"Truncate slowniki_grupy_rabatowe");
        }

        /// <summary>
        /// Resolves a discount profile by name and returns the dictionary rows holding a value for
        /// it, passing the profile number back through profileNo. A null or empty name returns an
        /// empty list with profileNo 0 without touching the database.
        /// </summary>
        public List<DiscoutGroupsUnit> GetPositionByDiscoutName(string discoutName, out int profileNo)
        {
            var result = new List<DiscoutGroupsUnit>();
            profileNo = 0;

            if (string.IsNullOrEmpty(discoutName))
                return result;

            // Both the profile lookup and the row query run on this one opened connection.
            using (var conn = _conn.Open())
            {
              
                var profileQuery = @"SELECT nr_profilu FROM s_profil_rabatowy WHERE nazwa = :name";

                // SingleOrDefault yields null when no profile has this name, which becomes 0; more
                // than one matching profile makes it throw.
                profileNo = conn.Query<int?>(profileQuery, new { name = discoutName }).SingleOrDefault() ?? 0;
            
                // Same containment filter as GetValuesFrom_slowniki_grupy_rabatowe, with the
                // profile number formatted into the SQL text.
                var query = string.Format("SELECT slgr_id, stored FROM {0} where \"stored\" @> '[{{\"ProfileId\": {1}}}]'; ", TableName, profileNo);

                var items = conn.Query<dynamic>(query);

                result = ConvertToDiscoutGroupsUnit(items);
            }

            return result;
        }

        /// <summary>
        /// Turns raw rows into units holding only position and values; margin and default value
        /// stay unset.
        /// </summary>
        private List<DiscoutGroupsUnit> ConvertToDiscoutGroupsUnit(IEnumerable<dynamic> raw)
        {
            var result = new List<DiscoutGroupsUnit>(raw.Count());

            foreach (var s in raw)
            {
                // A row whose JSON cannot be deserialized is logged and skipped, so the result can
                // hold fewer items than were read.
                try
                {
                    var pos = JsonConvert.DeserializeObject<DiscoutGroupsUnit.DiscoutGroupPosition>(s.slgr_id);
                    var posVal = JsonConvert.DeserializeObject<List<DiscoutGroupsUnit.DiscoutGroupValues>>(s.stored);

                    result.Add(new DiscoutGroupsUnit() { Position = pos, PositionValues = posVal});
                }
                catch (Exception ex)
                {
                    new SVLog().ZapiszBlad("ConvertToDiscoutGroupsUnit", "Pobieranie wartosci dla grupy rabatowej", ex);
                }
            }

            return result;
        }
    }
}
