using System;

namespace AlvoRia.Extensions
{
    public static class VersionExtensions
    {
        /// <summary>
        /// The version as the whole number that hardware ranges use: its major part.
        /// </summary>
        public static int ToInt(this Version version)
        {
            return version.Major;
        }
    }
}
