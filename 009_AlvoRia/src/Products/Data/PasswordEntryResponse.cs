/*
 * Holds a password-entry state, taken from data byte 2 of a reply or given directly.
 */
using AlvoRia.ComInterfaces;

namespace AlvoRia.Products.Data
{
    public class PasswordEntryResponse : SerialDataCommandResponse
    {
        public PasswordEntryResponse() { }
        public PasswordEntryResponse(States state)
        {
            State = state;
        }
        public PasswordEntryResponse(SlProtocolMessage message)
        {
            if (message == null)
                return;

            SetState(message.Data[2]);
        }

        /// <summary>
        /// Negative states never come from SetState, since a byte cast can't be negative; bytes
        /// above 3 give values with no named member.
        /// </summary>
        public enum States
        {
            CommunicationFailure = -3,
            NotConnected = -2,
            Timeout = -1,
            SystemBusy = 0,
            Ok = 1,
            PasswordRequired = 2,
            NotReady = 3
        }

        public States State { get; set; }

        public void SetState(byte data)
        {
            State = (States)data;
        }
    }
}
