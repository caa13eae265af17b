/*
 * Diagnostics list entry that runs a command when triggered: SetAction forwards to the
 * IActionItemProvider given at construction, and an Enabled flag tells the view whether the entry
 * can be used. Status messages are ignored.
 */
using AlvoRia.ComInterfaces;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;


namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class ActionItem : IDeviceDiagnosticsItem, INotifyPropertyChanged
    {
        public string Tag { get; set; }

        public string Name;

        public bool Enabled { get; set; }

        IActionItemProvider actionItemProvider;

        public ActionItem(string name, IActionItemProvider actionItemProvider) : base ()
        {
            Tag = string.Empty;
            Name = name;
            this.actionItemProvider = actionItemProvider;
            Enabled = true;
        }

        public ActionItem(string tag, string name, IActionItemProvider actionItemProvider)
        {
            Tag = tag;
            Name = name;
            this.actionItemProvider = actionItemProvider;
            Enabled = true;
        }

        public ActionItem(string tag, string name, bool enabled, IActionItemProvider actionItemProvider)
        {
            Tag = tag;
            Name = name;
            this.actionItemProvider = actionItemProvider;
            Enabled = enabled;
        }

        /// <summary>
        /// Exceptions and cancellation behaviour come from the provider's PerformAction; nothing is
        /// caught here.
        /// </summary>
        public async Task SetAction(CancellationToken cancellationToken)
        {
            await actionItemProvider.PerformAction(cancellationToken);
        }

        public void OnValueUpdated(SlProtocolMessage message)
        {
            return;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting Enabled directly raises no event; this method raises PropertyChanged for Enabled
        /// only when the value differs, so passing true while it is already true notifies nothing.
        /// </summary>
        public void OnEnabledUpdated(bool enabled)
        {
            var oldEnabled = Enabled;
            Enabled = enabled;
            
            if (oldEnabled != Enabled)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
        }
    }
}
