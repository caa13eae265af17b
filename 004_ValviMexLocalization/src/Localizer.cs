/*
 * Resolves a key to text by asking the main provider, then the fallback, then returning the key
 * itself, and expands each bracketed key inside the result in the same way.
 */
using System;

namespace ValviMex.Localization
{
    public class Localizer : ILocalizer
    {
        private IDictionaryProvider dictionaryProvider;
        private IDictionaryProvider fallbackProvider;

        public string this[string key] => Locale(key);

        public Localizer(IDictionaryProvider dictionaryProvider, IDictionaryProvider fallbackProvider)
        {
            this.dictionaryProvider = dictionaryProvider;
            this.fallbackProvider = fallbackProvider;
        }

        public string Locale(string key)
        {
            if (string.IsNullOrEmpty(key))
                return "";

            var str = GetStringFromDictionary(key);
            // Each pass replaces the first '['…']' pair with the lookup of the key inside it, e.g.
            // "Hi [who]" with who = "Ann" becomes "Hi Ann"; the inserted text is scanned again on
            // the next pass.
            while (true)
            {
                var startIndex = str.IndexOf('[');
                var endIndex = str.IndexOf(']');

                // Stops when either bracket is missing or the first ']' comes before the first
                // '['.
                if (startIndex == -1 || endIndex == -1 || endIndex < startIndex)
                    break;

                var subKey = str.Substring(startIndex + 1, endIndex - startIndex - 1);
                str = str.Remove(startIndex, endIndex - startIndex + 1);
                var subStr = GetStringFromDictionary(subKey);
                str = str.Insert(startIndex, subStr);
			}
            return str;
        }

        private string GetStringFromDictionary(string key)
        {
            if (dictionaryProvider.TryGetString(key, out var str))
                return str;
            if (fallbackProvider.TryGetString(key, out str))
                return str;
            return key;
        }
    }
}
