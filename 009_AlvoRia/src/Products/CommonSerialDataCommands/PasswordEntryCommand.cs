/*
 * Command whose reply is read as a PasswordEntryResponse; this class builds its request only in
 * SetPassword.
 */
using AlvoRia.ComInterfaces;
using AlvoRia.Products.Data;

namespace AlvoRia.Products.CommonSerialDataCommands
{
    public class PasswordEntryCommand : SerialDataCommand<PasswordEntryResponse>
    {
        public PasswordEntryCommand(byte commandByte) : base(commandByte) { }

        /// <summary>
        /// Each call replaces the request with one carrying the password as Latin-1 bytes.
        /// </summary>
        public void SetPassword(string password = "")
        {
            var b = Utils.Utf8Str2Latin1Bytes(password);
            RequestMessage = new SlProtocolMessage(CommandByte, b);
        }
    }
}
