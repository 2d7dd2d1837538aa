using System;
using OBB.Framework.Attributes;

namespace OBB.Framework.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's StringValue, or null when the value is no named member or has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            var name = Enum.GetName(value.GetType(), value);
            if (name == null)
                return null;

            var field = value.GetType().GetField(name);
            var attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : null;
        }
    }
}
