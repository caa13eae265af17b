using System;

namespace AlvoRia.ViewModels.NavigationBar
{
    /// <summary>
    /// One button of the bar that shows the way from the root to the current group; Tag holds
    /// the group it leads back to.
    /// </summary>
    public class NavigationBarItemViewModel : IClickable
    {
        public string Text { get; set; }
        public object Tag { get; set; }
        public Action<object> OnClick { get; set; }
    }
}
