/*
 * Diagnostics entry for one switchable output: it shows the output's state decoded from status
 * messages and can send a command to change it. The command comes from an
 * ISetOutputMessageProvider for the output id and is sent over the shared IComIf.
 */
using AlvoRia.ComInterfaces;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class OutputItem : INotifyPropertyChanged, IDeviceDiagnosticsItem
    {
        public string Tag { get; set; }
        public string Name;

        public string Image;
        public bool Value;

        int bytePosition;
        int bitPosition;
        int outputId;

        ISetOutputMessageProvider setOutputMessageProvider;
        IComIf comIf;

         public OutputItem(string name, string image, int bitPosition, int bytePosition, int outputId, ISetOutputMessageProvider setOutputMessageProvider, IComIf comIf) : base()
        {
            Tag = string.Empty;
            Name = name;
            Image = image;
            this.bitPosition = bitPosition;
            this.bytePosition = bytePosition;
            this.outputId = outputId;
            this.setOutputMessageProvider = setOutputMessageProvider;
            this.comIf = comIf;
        }

        /// <summary>
        /// Sends the command and awaits the reply but leaves Value untouched; Value changes only
        /// when a later status message is passed to OnValueUpdated.
        /// </summary>
        public async Task SetOutput(bool value, CancellationToken cancellationToken)
        {
            var command = setOutputMessageProvider.CreateSetOutputMessage(outputId, value);
            await comIf.SendReceive(command, cancellationToken);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnValueUpdated(SlProtocolMessage message)
        {
            var old = Value;
            // bitPosition is a mask: for relay 1 in the S3000 list, which uses mask 1 at byte 3,
            // Value is true when the low bit of that byte is set.
            Value = Convert.ToBoolean(message[bytePosition] & bitPosition);

            if (old != Value)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }

        public void OnEnabledUpdated(bool enabled)
        {
            return;
        }
    }
}
