/*
 * Declares a read-only text and icon pair for a control's view model.
 */
namespace AlvoRia.ViewModels.Controls
{
    public interface IIconTextViewModel
    {
        string Text { get; }
        string Icon { get; }
    }
}
