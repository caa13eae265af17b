using System;

namespace AlvoRia.Models.AlarmSimulator
{
    /// <summary>
    /// Marks the alarm type that asks the device to call back a number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CallbackEnumAttribute : Attribute
    {
    }
}
