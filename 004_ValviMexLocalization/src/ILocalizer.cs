/*
 * Contract for reading a localized string through an indexer by key.
 */
namespace ValviMex.Localization
{
    public interface ILocalizer
    {
        string this[string key] { get; }
    }
}
