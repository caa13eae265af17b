using System;

namespace AlvoRia.Extensions
{
    /// <summary>
    /// A type or enum member lacks the attribute T that the code needs from it.
    /// </summary>
    public class MissingAttributeException<T> : Exception where T : Attribute
    {
        public MissingAttributeException(Type type)
            : base($"{type.FullName} is missing the attribute {typeof(T).Name}")
        {
        }
    }
}
