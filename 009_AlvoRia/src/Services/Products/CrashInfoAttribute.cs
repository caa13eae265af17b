/*
 * Attribute allowed once per property, carrying a string key set through its constructor.
 */
using System;

namespace AlvoRia.Services.Products
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    class CrashInfoAttribute : Attribute
    {
        public string Key { get; set; }

        public CrashInfoAttribute(string key)
        {
            this.Key = key;
        }
    }
}
