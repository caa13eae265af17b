/*
 * Marker attribute, at most one per field or property, carrying no data.
 */
using System;
namespace AlvoRia.Services.App
{
    [AttributeUsageAttribute (AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class InjectAttribute : Attribute
    {
        public InjectAttribute ()
        {
        }
    }
}
