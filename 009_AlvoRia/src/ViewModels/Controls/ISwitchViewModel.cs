/*
 * Declares a switch view model with read-only text and icon and a settable bool value.
 */
namespace AlvoRia.ViewModels.Controls
{
    public interface ISwitchViewModel
    {
        string Text { get; }
        bool Value { get; set; }
        string Icon { get; }
    }
}
