using System;
using OBB.Framework.Extensions;

namespace OBB.Framework.Utils
{
    public static class EnumUtils
    {
        /// <summary>
        /// The reverse of GetStringValue: finds the member of T whose StringValue is the text.
        /// </summary>
        public static bool TryParseByStringValue<T>(string text, out T result) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                var stringValue = value.GetStringValue();
                if (stringValue != null && stringValue == text)
                {
                    result = value;
                    return true;
                }
            }

            result = default;
            return false;
        }
    }
}
