/*
 * Declares a view model that exposes only read-only text.
 */
namespace AlvoRia.ViewModels.Controls
{
    public interface ISimpleTextViewModel
    {
        string Text { get; }
    }
}
