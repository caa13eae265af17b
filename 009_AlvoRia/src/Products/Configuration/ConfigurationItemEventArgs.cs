using System;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// An item of the configuration was removed or added back (its Removed flag changed).
    /// </summary>
    public class ConfigurationItemEventArgs : EventArgs
    {
        public enum EventType
        {
            Added,
            Removed
        }

        public ConfigurationItem Item { get; }
        public EventType Event { get; }

        public ConfigurationItemEventArgs(ConfigurationItem item, EventType eventType)
        {
            Item = item;
            Event = eventType;
        }
    }
}
