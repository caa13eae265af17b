/*
 * Exposes the current UI culture of the calling thread, read fresh on every access rather than
 * cached.
 */
using AlvoRia.Services.Globalization;

namespace AlvoRia.Droid.Services;

[DependencyRegistration(typeof(ICultureProvider), DependencyRegistrationMethod.Transient)]
public class CultureService : ICultureProvider
{
    public System.Globalization.CultureInfo
        CurrentUICulture => System.Globalization.CultureInfo.CurrentUICulture;
}
