using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// A named group of items; the trunk of a configuration is one. Its items keep the order of the
    /// xml.
    /// </summary>
    public class GroupControl : ConfigurationItem
    {
        private bool _enabled = true;

        [XmlAttribute("Name")] public string Name { get; set; }

        [XmlAttribute("Description")] public string Description { get; set; }

        [XmlAttribute("Icon")] public string Icon { get; set; }

        [XmlElement("Group", typeof(GroupControl))]
        [XmlElement("Numeric", typeof(NumericControl))]
        [XmlElement("Hex", typeof(HexControl))]
        [XmlElement("Slider", typeof(SliderControl))]
        [XmlElement("String", typeof(StringControl))]
        [XmlElement("Options", typeof(OptionsControl))]
        [XmlElement("Bool", typeof(BoolControl))]
        [XmlElement("BitMask", typeof(BitMaskControl))]
        [XmlElement("Color", typeof(ColorPickerControl))]
        [XmlElement("Mac", typeof(MacControl))]
        [XmlElement("SoundFileIndex", typeof(SoundFileIndexControl))]
        public List<ConfigurationItem> Items { get; set; } = new List<ConfigurationItem>();

        [XmlIgnore]
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        /// <summary>
        /// The items of this group and of all groups in it, each group before its own items.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ConfigurationItem> ItemsAndSubitems =>
            Items.SelectMany(item => item is GroupControl group
                ? new[] { item }.Concat(group.ItemsAndSubitems)
                : new[] { item });

        /// <summary>
        /// The parameters that the items of this group depend on, to be read before the items.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ParameterBaseControl> DependenciesForItemsInGroup =>
            ItemsAndSubitems.SelectMany(item => item.Dependencies).OfType<ParameterBaseControl>().Distinct();

        public override void Initialize(object bindContext, ConfigurationHandler configurationHandler, GroupControl parent = null,
                                        Configuration configuration = null)
        {
            base.Initialize(bindContext, configurationHandler, parent, configuration);
            foreach (var item in Items)
            {
                item.Initialize(bindContext, configurationHandler, this, configuration);
            }
        }
    }
}
