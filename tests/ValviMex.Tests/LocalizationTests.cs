using System.Collections.Generic;
using System.IO;
using ValviMex.Localization;
using Xunit;

namespace ValviMex.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Builds a provider from the test assembly's resources, passing "strings_missing" before
        /// the wanted name, so a list where only some names match still loads.
        /// </summary>
        private static XmlDictionaryProvider Load(string name)
        {
            var provider = new XmlDictionaryProvider(typeof(LocalizationTests).Assembly);
            provider.Deserialize(new List<string> { "strings_missing", name });
            return provider;
        }

        [Fact]
        public void Localizer_LooksUpFallsBackAndExpandsBrackets()
        {
            var localizer = new Localizer(Load("strings_en"), Load("strings_fallback"));

            // The lookup expands bracketed parts, an empty primary entry falls back to the second
            // provider, and a key found in neither comes back as itself. A null key gives an empty
            // string.
            Assert.Equal("Hello Alvo!", localizer["Hello"]);
            Assert.Equal("Fallback text", localizer["Empty"]);
            Assert.Equal("From fallback", localizer["OnlyFallback"]);
            Assert.Equal("Unknown", localizer["Unknown"]);
            Assert.Equal("", localizer[null]);
        }

        [Fact]
        public void XmlDictionaryProvider_WithNoMatchingResource_Throws()
        {
            var provider = new XmlDictionaryProvider(typeof(LocalizationTests).Assembly);
            // A list where no name matches a resource throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => provider.Deserialize(new List<string> { "nothing_here" }));
        }
    }
}
