/*
 * Diagnostics entry showing a single line of text whose Name can change after creation; the setter
 * raises PropertyChanged only for a different value, so a view bound to Name follows updates. Icon
 * starts empty and is a plain field.
 */
using AlvoRia.ComInterfaces;
using System.ComponentModel;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class TextItem : INotifyPropertyChanged, IDeviceDiagnosticsItem
    {
        public string Tag { get; set; }
        private string name;
        public string Name { 
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }
        public string Icon;

        public TextItem(string tag, string name)
        {
            Tag = tag;
            Name = name;
            Icon = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnValueUpdated(SlProtocolMessage message)
        {
            return;
        }

        public void OnEnabledUpdated(bool enabled)
        {
            return;
        }
    }
}
