using System;

namespace AlvoRia
{
    public static class StringExtensions
    {
        /// <summary>
        /// The member of T that the text names.
        /// </summary>
        public static T ParseEnum<T>(this string text) where T : struct, Enum
        {
            return Enum.Parse<T>(text);
        }
    }
}
