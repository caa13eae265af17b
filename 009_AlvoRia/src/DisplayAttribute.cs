using System;

namespace AlvoRia
{
    /// <summary>
    /// The display value of an enum member: a localization key, or the member's string form where
    /// a service wants one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayAttribute : Attribute
    {
        public string Value { get; }

        public DisplayAttribute(string value)
        {
            Value = value;
        }
    }
}
