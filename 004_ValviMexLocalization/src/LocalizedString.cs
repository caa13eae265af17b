/*
 * Maps one XML str element: the name attribute is the key, and its text is the value.
 */
using System.Xml.Serialization;

namespace ValviMex.Localization
{
    [XmlType("str")]
    public class LocalizedString
    {
        [XmlAttribute]
        public string name { get; set; }
        [XmlText]
        public string value { get; set; }
    }
}
