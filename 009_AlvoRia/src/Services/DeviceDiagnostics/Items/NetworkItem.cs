/*
 * Diagnostics entry for a network that holds its name, icon, raw data bytes, a sync status, and
 * texts for signal strength and the sync icon. ASUText and SyncIcon raise PropertyChanged when
 * they change; the other members are plain and not observed. Status messages and enabled updates
 * are ignored.
 */
using AlvoRia.ComInterfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    public class NetworkItem : INotifyPropertyChanged, IDeviceDiagnosticsItem
    {
        string asuText;
        string syncIcon;

        public enum SyncStatusTypes
        {
            Active,
            Pending,
            Failed,
            Completed
        }

        /// <summary>
        /// Changing SyncStatus raises no event, unlike SyncIcon.
        /// </summary>
        public SyncStatusTypes SyncStatus { get; set; }

        public string Tag { get; set; }
        public string Name { get; private set; }
        public string ASUText
        {
            get
            {
                return asuText;
            }
            set
            {
                if (asuText != value)
                {
                    asuText = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ASUText"));
                }
            }
        }
        public string Icon { get; private set; }

        public string SyncIcon
        {
            get
            {
                return syncIcon;
            }
            set
            {
                if (syncIcon != value)
                {
                    syncIcon = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SyncIcon"));
                }
            }
        }

        public List<byte> Data { get; private set; }

        /// <summary>
        /// Properties are assigned through their setters, but no handler can be attached yet, so
        /// construction raises no events.
        /// </summary>
        public NetworkItem(string tag, string name, string asuText, string syncIcon, string icon, List<byte> data)
        {
            Tag = tag;
            Name = name;
            ASUText = asuText;
            Icon = icon;
            SyncIcon = syncIcon;
            Data = data;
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
