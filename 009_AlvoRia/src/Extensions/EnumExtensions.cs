using System;
using System.Reflection;

namespace AlvoRia.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The attribute of type T on the enum member, or null.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }

        public static bool HasAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetAttribute<T>() != null;
        }

        /// <summary>
        /// The value of the member's DisplayAttribute (a localization key or an icon name), or
        /// null.
        /// </summary>
        public static string GetDisplayKey(this Enum value)
        {
            return value.GetAttribute<DisplayAttribute>()?.Value;
        }
    }
}
