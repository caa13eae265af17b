using System;

namespace AlvoRia.Models.AlarmSimulator
{
    /// <summary>
    /// One DTMF monitor event: a type byte and a character byte, as the device sends them.
    /// </summary>
    public class DtmfMonitorData
    {
        public enum ResponseType
        {
            NewLine = 0,
            DtmfRxCharacter = 1,
            DtmfTxCharacter = 2
        }

        public ResponseType Type { get; }
        public char Character { get; }

        public DtmfMonitorData(byte type, byte character)
        {
            Type = (ResponseType)type;
            Character = (char)character;
        }

        /// <summary>
        /// A new line for NewLine, otherwise the character itself.
        /// </summary>
        public override string ToString()
        {
            return Type == ResponseType.NewLine ? Environment.NewLine : Character.ToString();
        }
    }
}
