using System;

namespace AlvoRia.Models.AlarmSimulator
{
    /// <summary>
    /// One alarm type that a product can simulate: its member of the product's alarm enum and the
    /// text shown for it.
    /// </summary>
    public class Alarm
    {
        public Enum Value { get; }
        public string Display { get; }

        public Alarm(Enum value, string display)
        {
            Value = value;
            Display = display;
        }
    }
}
