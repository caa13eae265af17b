/*
 * Declares config item view model traits: responding to a click, and holding a settable
 * ConfigurationItem.
 */
using AlvoRia.Products.Configuration;

namespace AlvoRia.ViewModels.DeviceConfiguration
{
    public interface IClickableConfigItemViewModel
    {
        void Clicked();
    }

    public interface IConfigItemViewModel
    {
        ConfigurationItem ConfigurationItem { get; set; }
    }

    /// <summary>
    /// A parameter shown as strings for text, description, value, icons and error, with an enabled
    /// flag and a settable bookmark flag. It inherits Clicked, so each such parameter also responds
    /// to clicks.
    /// </summary>
    public interface IStringDescribedParameter : IClickableConfigItemViewModel
    {
        string Text { get; }
        string Description { get; }
        string Value { get; }
        string SyncIcon { get; }
        bool Enabled { get; }
        string EndIcon { get; }
        string ErrorText { get; }
        bool IsBookmarked { get; set; }
    }
}
