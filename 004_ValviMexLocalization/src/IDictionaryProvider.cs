/*
 * Contract for looking up a localized string by key, reporting success.
 */
namespace ValviMex.Localization
{
    public interface IDictionaryProvider
    {
        bool TryGetString(string key, out string valu);
    }
}
