/*
 * Exposes the current UI culture as a CultureInfo behind an interface.
 */
using System.Globalization;

namespace AlvoRia.Services.Globalization
{
    public interface ICultureProvider
    {
        CultureInfo CurrentUICulture { get; }
    }
}
