/*
 * Declares saving and loading Preferences from a file and exposing the current Preferences.
 */
using AlvoRia.Models.Settings;

namespace AlvoRia.Services.Settings
{
    public interface ISettingsService
    {
        void SaveToFile();
        Preferences LoadFromFile();
        Preferences Preferences { get; }
    }
}
