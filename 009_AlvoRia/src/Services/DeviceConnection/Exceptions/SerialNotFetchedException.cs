/*
 * An exception type with no message or data of its own, created with no arguments.
 */
using System;

namespace AlvoRia.Services.DeviceConnection.Exceptions
{
    public class SerialNotFetchedException : Exception
    {
        public SerialNotFetchedException()
        {
        }
    }
}
