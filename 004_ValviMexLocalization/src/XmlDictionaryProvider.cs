/*
 * Loads key/value strings from one XML file embedded in an assembly into an in-memory dictionary
 * and answers lookups from it. Deserialize picks the first name in the priority list that matches
 * a resource, and it must run before lookups can return anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace ValviMex.Localization
{
    public class XmlDictionaryProvider : IDictionaryProvider
    {
        private Assembly assembly;
        private Dictionary<string, string> Dictionary { get; }

        public XmlDictionaryProvider(Assembly assembly)
        {
            this.assembly = assembly;
            Dictionary = new Dictionary<string, string>();
        }

        public void Deserialize(List<string> fileNamePriority)
        {
            var filePath = GetResourceFileFromPriorityList(fileNamePriority);
            using (var stream = assembly.GetManifestResourceStream(filePath))
            using (var reader = new StreamReader(stream))
            {
                var arrayType = typeof(LocalizedString[]);
                var rootAttribute = new XmlRootAttribute
                {
                    ElementName = "strs"
                };
                var serializer = new XmlSerializer(arrayType, rootAttribute);
                var strs = (LocalizedString[])serializer.Deserialize(stream);
                foreach (var item in strs)
                {
                    // Add throws on a duplicate name, so each key may appear only once per file.
                    Dictionary.Add(item.name, item.value);
                }
            }
        }

        public string GetResourceFileFromPriorityList(List<string> fileNamePriority)
        {
            foreach (var name in fileNamePriority)
            {
                var path = GetEmbeddedResourceFilePath(name);
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }
            // Reached when no listed name matches a resource, including when the list is empty.
            throw new FileNotFoundException("Failed to find any resource to load from priority list");
        }

        public string GetEmbeddedResourceFilePath(string fileNameWithoutExtension)
        {
            var fileName = fileNameWithoutExtension + ".xml";
            // Case-insensitive suffix match, so "en" matches "Some.Path.EN.xml"; returns null when
            // nothing matches and throws when several resources match.
            return assembly.GetManifestResourceNames().SingleOrDefault(name => name.ToLower().EndsWith(fileName.ToLower()));
        }

        public bool TryGetString(string key, out string valu)
        {
            if(!Dictionary.TryGetValue(key, out valu))
            {
                return false;
            }
            // Empty values count as missing, so Localizer moves on to its fallback provider.
            return !string.IsNullOrEmpty(valu);
        }
    }
}
