using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace AlvoRia.Products.Configuration
{
    [XmlRoot("Options-list")]
    public class OptionsList
    {

        // Gets or sets for the parameters or items unique Id
        [XmlAttribute] public string Id { get; set; }

        //List of options that should be listed in the options list.
        [XmlElement("Option")] public List<Option> Options = new List<Option>();

        //Perform a device version check for each option, and remove it from the list if wrong version.
        public void RemoveNonVersionMatchItems(System.Version fw, int hw)
        {
            // Walks backwards so that removing an entry does not skip the one after it.
            for (int i = this.Options.Count - 1; i >= 0; i--)
            {
                var option = Options[i];
                if (!option.IsWithinVersionRange(fw, hw))
                    Options.Remove(option);
            }
        }

        /// <summary>
        /// Converts a list into a dictionary consisting of key value pairs
        /// </summary>
        /// <param name="values">Integers for which the items need to be added</param>
        /// <returns>The values and names of the matching options</returns>
        public Dictionary<int, string> ToDictionary(params int[] values)
        {
            // A null or empty filter returns all options. Otherwise only options whose Value is
            // listed are kept. Two options with the same Value make ToDictionary throw
            // ArgumentException.
            if (values == null || values.Length == 0)
                return Options.ToDictionary(key => key.Value, str => str.Name);

            return Options.FindAll(o => values.Contains(o.Value)).ToDictionary(key => key.Value, str => str.Name);
        }
    }
}
