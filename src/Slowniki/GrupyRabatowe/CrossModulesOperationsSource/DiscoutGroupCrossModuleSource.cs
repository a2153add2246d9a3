/*
 * Maintains price-shaping profile values for positions in the discount group dictionary.
 * AddNewPosition derives a parent position from the new one and looks up the parent's stored
 * profile list, whose key is the parent position serialized to JSON. It copies that list into a
 * new unit handed to the caller's save delegate. RemovePositionFromTable deletes rows of
 * rabat_profil_ksztaltowanieceny by matching fields inside the unit_position JSON column. A
 * further private method builds a multi-row insert with one parameter triple per profile.
 */
using SelroTro.MotoDB.GrupyRabatowe;
using SelroTro.MotoDB.Utilities.ConnectionHandler;
using SelroTro.Ogolne.Slowniki.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroTro.MotoDB.Slowniki.GrupyRabatowe.CrossModulesOperationsSource
{
    class DiscoutGroupCrossModuleSource
    {
        private readonly IConnectionHandler _conn;

        public DiscoutGroupCrossModuleSource(IConnectionHandler conn)
        {
            _conn = conn;
        }

        internal void AddNewPosition(Action<DiscoutGroupsUnit> save, DiscoutGroupsUnit.DiscoutGroupPosition currentPosition)
        {
            // A position with all three ids zero is the discount group itself and gets nothing
            // saved.
            if (currentPosition.SubGroupId == 0 && currentPosition.RotationId == 0 && currentPosition.PriceIntervalId == 0)
            {
                return;
            }
            var parentValue = GetParentData(currentPosition);
            AddNewPositionTo_slowniki_grupy_rabatowe(save, currentPosition, parentValue);
        }

        private void AddNewPositionTo_slowniki_grupy_rabatowe(Action<DiscoutGroupsUnit> save, DiscoutGroupsUnit.DiscoutGroupPosition currentPosition, List<ProfileData> parentValue)
        {
            // Each decimal value goes through ToString and float.Parse, both under the current
            // culture; a parent with no profiles gives a unit with an empty value list.
            var profileValue = parentValue.Any() ? parentValue.Select(s =>
                new DiscoutGroupsUnit.DiscoutGroupValues()
                {
                    ProfileId = s.ProfileId,
                    Value = float.Parse(s.Value.ToString())
                }).ToList() :
                new List<DiscoutGroupsUnit.DiscoutGroupValues>();
            save(new DiscoutGroupsUnit()
            {
                DefaultValue = 0,
                ForAllChildren = false,
                Position = currentPosition,
                PositionValues = profileValue,
            });
        }

        private void SavePosition(DiscoutGroupsUnit.DiscoutGroupPosition currentPosition, List<ProfileData> parentValue)
        {
            if (!parentValue.Any())
            {
                return;
            }
            var insertStatement = "INSERT INTO rabat_profil_ksztaltowanieceny VALUES ";
            var dynamicParameters = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>());
            foreach (var elem in parentValue)
            {
                var jsonData = JsonConvert.SerializeObject(currentPosition);
                // Parameter names carry the profile id, e.g. profile 4 gives ":pos4, :profileNo4,
                // :value4", and every row gets the same position JSON.
                insertStatement += string.Format(" (:pos{0}, :profileNo{1}, :value{2}),", elem.ProfileId, elem.ProfileId, elem.ProfileId);
                dynamicParameters.Add(string.Format("pos{0}", elem.ProfileId), jsonData);
                dynamicParameters.Add(string.Format("profileNo{0}", elem.ProfileId), elem.ProfileId);
                dynamicParameters.Add(string.Format("value{0}", elem.ProfileId), elem.Value);
            }

            // The statement ends with "),"; dropping two characters and re-adding ")" removes only
            // the trailing comma.
            insertStatement = insertStatement.Substring(0, insertStatement.Length - 2) + ")";

            QueryAndCommandHelper.SafeCommandOperation(_conn, insertStatement, dynamicParameters);
        }

        private List<ProfileData> GetParentData(DiscoutGroupsUnit.DiscoutGroupPosition currentPosition)
        {
            var queryStatement = @"SELECT kmm.stored as ProfileData3 FROM slowniki_grupy_rabatowe kmm WHERE kmm.slgr_id = :parent";
            // The parent is matched by its JSON text, so slgr_id holds serialized positions and
            // the property set and order must match that serialization.
            string parentGuid = JsonConvert.SerializeObject(GetParentPosition(currentPosition));
            var dyn = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                {"parent", parentGuid },
            });
            var parentData = QueryAndCommandHelper.SingleQueryResult<string>(_conn, queryStatement, dyn);
            return ConvertToProfileData(parentData);
        }

        /// <summary>
        /// The argument is dynamic, so the DeserializeObject overload is picked at runtime from the
        /// string passed in.
        /// </summary>
        private List<ProfileData> ConvertToProfileData(dynamic d)
        {
            return JsonConvert.DeserializeObject<List<ProfileData>>(d);
        }

        /// <summary>
        /// Traced with DiscoutGroupId 5: Sub 3 only gives {5}; Sub 3, Rot 2, PI 7 gives {5, Sub 3,
        /// Rot 2}. Sub 3 with either Rot 2 or PI 7 gives {5, Sub 3}, and Rot 2 with PI 7 gives {5,
        /// Rot 2}. A lone Rot or lone PI falls through every branch and gives {5}.
        /// </summary>
        private DiscoutGroupsUnit.DiscoutGroupPosition GetParentPosition(DiscoutGroupsUnit.DiscoutGroupPosition current)
        {
            var result = new DiscoutGroupsUnit.DiscoutGroupPosition()
            {
                DiscoutGroupId = current.DiscoutGroupId
            };
            // Given the first two tests, this is true only for a subgroup-only position, whose
            // parent is the bare group.
            if (current.RotationId == 0 && current.PriceIntervalId == 0 && (current.SubGroupId > 0 || current.RotationId > 0 || current.PriceIntervalId > 0))
            {
                return result;
            }
            if (current.SubGroupId > 0 && current.RotationId > 0 && current.PriceIntervalId > 0)
            {
                result.SubGroupId = current.SubGroupId;
                result.RotationId = current.RotationId;
            }
            else if (current.SubGroupId > 0 && current.RotationId > 0)
            {
                result.SubGroupId = current.SubGroupId;
            }
            else if (current.SubGroupId > 0 && current.PriceIntervalId > 0)
            {
                result.SubGroupId = current.SubGroupId;
            }
            else if (current.RotationId > 0 && current.PriceIntervalId > 0)
            {
                result.RotationId = current.RotationId;
            }
            return result;
        }

        internal void RemovePositionFromTable(DiscoutGroupsUnit.DiscoutGroupPosition pos, DictionaryPositionType positionType)
        {
            // ->> returns JSON values as text, so every id is bound as a string.
            var removeStatement = "DELETE FROM rabat_profil_ksztaltowanieceny WHERE unit_position ->> 'DiscoutGroupId' = :dg ";
            var dyn = QueryAndCommandHelper.GenerateDynamicParameters(_conn, new Dictionary<string, object>()
            {
                {"dg", pos.DiscoutGroupId.ToString() }
            });
            // Any other position type adds no extra condition, so every row of the discount group
            // is deleted.
            switch (positionType)
            {

                case DictionaryPositionType.SubGroup:
                    removeStatement += " AND unit_position ->> 'SubGroupId' = :sg ";
                    dyn.Add("sg", pos.SubGroupId.ToString());
                    break;
                case DictionaryPositionType.Rotation:
                    removeStatement += " AND unit_position ->> 'RotationId' = :rot ";
                    dyn.Add("rot", pos.RotationId.ToString());
                    break;
                case DictionaryPositionType.PriceInterval:
                    removeStatement += " AND unit_position ->> 'PriceIntervalId' = :pi ";
                    dyn.Add("pi", pos.PriceIntervalId.ToString());
                    break;
            }
            QueryAndCommandHelper.SafeCommandOperation(_conn, removeStatement, dyn);
        }

        /// <summary>
        /// One element of the JSON array stored for a dictionary position.
        /// </summary>
        class ProfileData
        {
            [JsonProperty("ProfileId")]
            public int ProfileId { get; set; }
            [JsonProperty("Value")]
            public decimal Value { get; set; }
        }
    }
}
