using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using ValviMex.IndexFilePicker.Models.Serializables;
using AlvoRia.Resources.Configuration;

namespace AlvoRia.Products.Configuration
{
    /// <summary>
    /// A product's parameter definition: the options lists and the trunk group with all groups and
    /// parameters, read from the product's xml resource. The xml uses the names given by the
    /// classes' Xml attributes; it is read by reflection because XmlSerializer cannot read the
    /// nullable attributes the controls have.
    /// </summary>
    [XmlRoot("Configuration")]
    public class Configuration
    {
        [XmlElement("Options-list")] public List<OptionsList> OptionsLists { get; set; } = new List<OptionsList>();

        [XmlElement("Trunk")] public GroupControl Trunk { get; set; }

        //the sound index file that sound file parameters are resolved against; may be null
        [XmlIgnore] public IdxFile IdxFile { get; private set; }

        //the items that the current search shows
        [XmlIgnore] public IEnumerable<ConfigurationItem> SearchConfigItems { get; set; }

        //all groups and parameters below the trunk
        [XmlIgnore] public IEnumerable<ConfigurationItem> Items => Trunk.ItemsAndSubitems;

        [XmlIgnore] public IEnumerable<ParameterBaseControl> Parameters => Items.OfType<ParameterBaseControl>();

        public static Configuration Load(string resourceName, IdxFile idxFile)
        {
            using (var stream = ConfigurationResources.Open(resourceName))
            {
                var configuration = (Configuration)ReadElement(XElement.Load(stream), typeof(Configuration));
                configuration.IdxFile = idxFile;
                return configuration;
            }
        }

        /// <summary>
        /// Removes the items and options that the device's firmware and hardware do not have.
        /// </summary>
        public void RemoveNonVersionMatchItems(Version fw, int hw)
        {
            RemoveNonVersionMatchItems(Trunk, fw, hw);
            OptionsLists.ForEach(optionsList => optionsList.RemoveNonVersionMatchItems(fw, hw));
        }

        private static void RemoveNonVersionMatchItems(GroupControl group, Version fw, int hw)
        {
            group.Items.RemoveAll(item => !item.IsWithinVersionRange(fw, hw));
            foreach (var subgroup in group.Items.OfType<GroupControl>())
            {
                RemoveNonVersionMatchItems(subgroup, fw, hw);
            }
        }

        /// <summary>
        /// Initializes every item; a parameter value written as "{Property}" is taken from that
        /// property of bindContext.
        /// </summary>
        public void Initialize(object bindContext, ConfigurationHandler configurationHandler)
        {
            Trunk.Initialize(bindContext, configurationHandler, null, this);
        }

        /// <summary>
        /// The values and names of the options list with that id; throws when there is none.
        /// </summary>
        public Dictionary<int, string> GetOptionsList(string id)
        {
            var optionsList = OptionsLists.Find(ol => ol.Id.Equals(id)) ?? throw new Exception("Missing list with id: " + id);
            return optionsList.ToDictionary();
        }

        private static object ReadElement(XElement element, Type type)
        {
            var obj = Activator.CreateInstance(type);

            foreach (var attribute in element.Attributes())
            {
                var property = type.GetProperties().FirstOrDefault(p => p.CanWrite && GetXmlAttributeName(p) == attribute.Name.LocalName);
                property?.SetValue(obj, ParseValue(attribute.Value, property.PropertyType));
            }

            var members = type.GetProperties().Cast<MemberInfo>().Concat(type.GetFields());
            foreach (var child in element.Elements())
            {
                foreach (var member in members)
                {
                    var xmlElement = member.GetCustomAttributes<XmlElementAttribute>()
                        .FirstOrDefault(a => (string.IsNullOrEmpty(a.ElementName) ? member.Name : a.ElementName) == child.Name.LocalName);
                    if (xmlElement == null)
                    {
                        continue;
                    }

                    var memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                    var isList = typeof(IList).IsAssignableFrom(memberType);
                    var itemType = xmlElement.Type ?? (isList ? memberType.GetGenericArguments()[0] : memberType);
                    var value = ReadElement(child, itemType);

                    if (isList)
                    {
                        ((IList)GetMemberValue(member, obj)).Add(value);
                    }
                    else if (member is PropertyInfo property)
                    {
                        property.SetValue(obj, value);
                    }
                    else
                    {
                        ((FieldInfo)member).SetValue(obj, value);
                    }
                    break;
                }
            }

            return obj;
        }

        private static string GetXmlAttributeName(PropertyInfo property)
        {
            // Overridden properties carry the attribute of the property they override.
            var attribute = (XmlAttributeAttribute)Attribute.GetCustomAttribute(property, typeof(XmlAttributeAttribute), true);
            if (attribute == null)
            {
                return null;
            }
            return string.IsNullOrEmpty(attribute.AttributeName) ? property.Name : attribute.AttributeName;
        }

        private static object GetMemberValue(MemberInfo member, object obj)
        {
            return member is PropertyInfo property ? property.GetValue(obj) : ((FieldInfo)member).GetValue(obj);
        }

        private static object ParseValue(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(bool))
            {
                return XmlConvert.ToBoolean(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
