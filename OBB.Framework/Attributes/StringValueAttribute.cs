using System;

namespace OBB.Framework.Attributes
{
    /// <summary>
    /// Gives an enum member the string key it is saved and localized under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }
}
