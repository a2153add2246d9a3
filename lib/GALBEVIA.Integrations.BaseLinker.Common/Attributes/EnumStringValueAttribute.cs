using System;

namespace GALBEVIA.Integrations.BaseLinker.Common.Attributes
{
    /// <summary>Text value attached to an enum member (read by EnumExtensions.GetString).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumStringValueAttribute : Attribute
    {
        public string Value { get; }

        public EnumStringValueAttribute(string value)
        {
            Value = value;
        }
    }
}
