using System.IO;

namespace AlvoRia.Resources.Configuration
{
    /// <summary>
    /// The products' parameter definitions, embedded from Resources/Configuration/*.xml under this
    /// namespace (e.g. AlvoRia.Resources.Configuration.SL6.xml).
    /// </summary>
    public static class ConfigurationResources
    {
        /// <summary>
        /// Opens the definition by its file name, e.g. "SL6.xml"; the name is case-sensitive.
        /// </summary>
        public static Stream Open(string fileName)
        {
            var name = typeof(ConfigurationResources).Namespace + "." + fileName;
            return typeof(ConfigurationResources).Assembly.GetManifestResourceStream(name)
                ?? throw new FileNotFoundException("Missing configuration resource", name);
        }
    }
}
