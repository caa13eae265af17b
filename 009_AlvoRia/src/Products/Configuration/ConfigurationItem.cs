using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// Base of everything in a product's parameter definition: groups and parameters. Items may be
    /// limited to firmware and hardware ranges, and react to the items they depend on through the
    /// handlers set up with OnFixedSetup and OnChangedByUserSetup.
    /// </summary>
    public abstract class ConfigurationItem : INotifyPropertyChanged, IVersionDependentItem
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Version _minfw;
        private Version _maxfw;
        private bool _removed;
        private bool _isBookmarked;
        private Synchronized _synchronized;

        // Each fixed handler is kept with the items it was set up with, and runs with them as its
        // arguments.
        private readonly List<(Action<ConfigurationItem, ConfigurationItem[]> Handler, ConfigurationItem[] Args)> fixedHandlers =
            new List<(Action<ConfigurationItem, ConfigurationItem[]>, ConfigurationItem[])>();
        private readonly List<(Func<ConfigurationItem, ConfigurationItem[], Task<bool>> Handler, ConfigurationItem[] Args)> changedByUserHandlers =
            new List<(Func<ConfigurationItem, ConfigurationItem[], Task<bool>>, ConfigurationItem[])>();

        //unique id of the item, used by code to find it
        [XmlAttribute("Id")] public string Id { get; set; }

        //minimum firmware, as text in the xml
        [XmlAttribute("Minfw")]
        public string MinfwStr
        {
            get => _minfw?.ToString();
            set => Version.TryParse(value, out this._minfw);
        }

        [XmlIgnore] public Version Minfw => _minfw;

        //maximum firmware, as text in the xml
        [XmlAttribute("Maxfw")]
        public string MaxfwStr
        {
            get => _maxfw?.ToString();
            set => Version.TryParse(value, out this._maxfw);
        }

        [XmlIgnore] public Version Maxfw => _maxfw;

        [XmlAttribute] public int? Minhw { get; set; }

        [XmlAttribute] public int? Maxhw { get; set; }

        /// <summary>
        /// Order of the item in the definition; list views insert items by it.
        /// </summary>
        [XmlIgnore] public long Position { get; set; }

        [XmlIgnore] public GroupControl Parent { get; private set; }

        [XmlIgnore] public Configuration Configuration { get; private set; }

        /// <summary>
        /// A removed item is neither shown, read nor written.
        /// </summary>
        [XmlIgnore]
        public bool Removed
        {
            get => _removed;
            set => SetProperty(ref _removed, value);
        }

        [XmlIgnore]
        public bool IsBookmarked
        {
            get => _isBookmarked;
            set => SetProperty(ref _isBookmarked, value);
        }

        [XmlIgnore]
        public Synchronized Synchronized
        {
            get => _synchronized;
            set => SetProperty(ref _synchronized, value);
        }

        /// <summary>
        /// The items that the fixed handlers of this item take as arguments. A change of one of
        /// them runs OnFixed of this item again.
        /// </summary>
        [XmlIgnore] public IEnumerable<ConfigurationItem> Dependencies => fixedHandlers.SelectMany(h => h.Args).Distinct();

        public virtual void Initialize(object bindContext, ConfigurationHandler configurationHandler, GroupControl parent = null,
                                       Configuration configuration = null)
        {
            Parent = parent;
            Configuration = configuration;
        }

        public virtual XElement GetXmlElement()
        {
            return null;
        }

        public bool IsWithinVersionRange(Version fwVersion, int hwVersion)
        {
            return Utils.IsBetween(fwVersion, Minfw, Maxfw) && Utils.IsBetween(hwVersion, Minhw, Maxhw);
        }

        /// <summary>
        /// Adds a handler that runs whenever the value of this item or of one of the given items is
        /// fixed (read from or written to the device).
        /// </summary>
        public void OnFixedSetup(Action<ConfigurationItem, ConfigurationItem[]> onFixed, params ConfigurationItem[] args)
        {
            fixedHandlers.Add((onFixed, args));
        }

        /// <summary>
        /// The same for a handler written as one assignment, whose value is not used.
        /// </summary>
        public void OnFixedSetup(Func<ConfigurationItem, ConfigurationItem[], bool> onFixed, params ConfigurationItem[] args)
        {
            OnFixedSetup((self, items) => { onFixed(self, items); }, args);
        }

        /// <summary>
        /// Adds a handler that runs when the user has changed the value of this item.
        /// </summary>
        public void OnChangedByUserSetup(Func<ConfigurationItem, ConfigurationItem[], Task<bool>> onChangedByUser, params ConfigurationItem[] args)
        {
            changedByUserHandlers.Add((onChangedByUser, args));
        }

        public void OnFixed()
        {
            foreach (var (handler, args) in fixedHandlers.ToList())
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Runs the changed-by-user handlers in the order they were set up; true when all of them
        /// returned true.
        /// </summary>
        public async Task<bool> OnChangedByUser()
        {
            bool result = true;
            foreach (var (handler, args) in changedByUserHandlers.ToList())
            {
                result &= await handler(this, args);
            }
            return result;
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
