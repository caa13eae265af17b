/*
 * An attribute that carries one settable name string, given in its constructor.
 */
using System;

namespace AlvoRia.Services.DeviceConfiguration
{
    public class FactoryDefaultOptionAttribute : Attribute
    {
        public string Name { get; set; }

        public FactoryDefaultOptionAttribute(string name)
        {
            Name = name;
        }
    }
}
