using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace SelroTro.Ogolne.Slowniki.Models
{
    /// <summary>
    /// One entry of the extended discount dictionary: its place in the price-shaping tree
    /// (group / subgroup / rotation / price interval, 0 = level not set) and its value per discount profile.
    /// </summary>
    public class DiscoutGroupsUnit
    {
        public DiscoutGroupPosition Position { get; set; }
        public List<DiscoutGroupValues> PositionValues { get; set; }
        public decimal MinMargin { get; set; }
        public float DefaultValue { get; set; }
        public bool ForAllChildren { get; set; }
        public bool CzyNowa { get; set; }

        public class DiscoutGroupPosition : ICloneable, IEqualityComparer<DiscoutGroupPosition>
        {
            public int DiscoutGroupId { get; set; }
            public int SubGroupId { get; set; }
            public int RotationId { get; set; }
            public int PriceIntervalId { get; set; }

            /// <summary>Reads a position from its JSON form as stored in the database (json/jsonb column value).</summary>
            public static DiscoutGroupPosition CreateFromDynamic(dynamic json)
            {
                string text = Convert.ToString(json);
                return string.IsNullOrEmpty(text) ? new DiscoutGroupPosition() : JsonConvert.DeserializeObject<DiscoutGroupPosition>(text);
            }

            public object Clone() => MemberwiseClone();

            /// <summary>Whether the dictionary allows editing this position (slowniki_grupy_rabatowe.edit); not part of the stored key.</summary>
            [JsonIgnore]
            public bool CanBeEdited { get; set; }

            /// <summary>Two positions are equal when all four tree ids are equal.</summary>
            public bool Equals(DiscoutGroupPosition x, DiscoutGroupPosition y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return x.DiscoutGroupId == y.DiscoutGroupId && x.SubGroupId == y.SubGroupId
                    && x.RotationId == y.RotationId && x.PriceIntervalId == y.PriceIntervalId;
            }

            public int GetHashCode(DiscoutGroupPosition obj)
            {
                return obj == null ? 0 : ((obj.DiscoutGroupId * 397 ^ obj.SubGroupId) * 397 ^ obj.RotationId) * 397 ^ obj.PriceIntervalId;
            }

        }

        public class DiscoutGroupValues
        {
            public int ProfileId { get; set; }
            public float Value { get; set; }
        }
    }
}
