/*
 * Declares a helper that is initialized, is told when the navigation view context changes or is
 * lost, and holds navigation data keyed by string.
 */
using System.Collections.Generic;

namespace AlvoRia.Services.Navigation
{
    public interface INavigationManagerHelper
    {
        void Initialize();

        void NavigationViewContextChanged(INavigationViewContext navigationViewContext);
        void NavigationViewContextWasLost();
        Dictionary<string, object> NavigationData { get; set; }
    }
}
