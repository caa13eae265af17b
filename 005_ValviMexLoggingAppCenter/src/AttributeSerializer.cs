/*
 * Packs a message and an attribute object into one string laid out as message, marker, JSON, and
 * splits such strings back into a message and a string-to-string dictionary. Json.NET does both
 * conversions. The shared marker constant is what links the two directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

#nullable enable

namespace ValviMex.Logging.AppCenter
{
    public static class AttributeSerializer
    {
        /// <summary>
        /// Any occurrence of this text inside an ordinary message would be taken as the split point
        /// by `DeserializeMessage`.
        /// </summary>
        private const string MagicMessageStart = "§§§<";

        private static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        private static Dictionary<string, string> DeserializeDict(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }

        public static string SerializeMessage(object attrs)
        {
            return $"{AttributeSerializer.MagicMessageStart}{AttributeSerializer.SerializeObject(attrs)}";
        }

        public static string SerializeMessage(string message, object attrs)
        {
            return $"{message}{AttributeSerializer.MagicMessageStart}{AttributeSerializer.SerializeObject(attrs)}";
        }

        public static void DeserializeMessage(string serialized, out bool didDeserialize, out string message, out Dictionary<string, string>? attrs)
        {
            // Strings without the marker pass through unchanged, with `didDeserialize` false and
            // `attrs` null, so any log line can be fed in.
            if (!serialized.Contains(AttributeSerializer.MagicMessageStart))
            {
                didDeserialize = false;
                message = serialized;
                attrs = null;
                return;
            }

            didDeserialize = true;
            // `RemoveEmptyEntries` drops the empty piece before a leading marker, which is how an
            // attrs-only string yields one part. "Saved§§§<{...}" instead yields ["Saved",
            // "{...}"].
            var parts = serialized.Split(new string[] { AttributeSerializer.MagicMessageStart }, StringSplitOptions.RemoveEmptyEntries);

            string serializedAttrs;
            if (parts.Length == 1)
            {
                message = "";
                serializedAttrs = parts[0];
            }
            else
            {
                message = parts[0];
                serializedAttrs = parts[1];
            }

            // The JSON must be an object whose values read as strings. A serialized null ("null")
            // gives `attrs` null even though `didDeserialize` is true.
            attrs = AttributeSerializer.DeserializeDict(serializedAttrs);
        }
    }
}
