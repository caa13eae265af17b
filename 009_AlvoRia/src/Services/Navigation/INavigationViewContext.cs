/*
 * Declares running an action on the UI thread and mapping a message object to an
 * INavigationRequestHandler.
 */
using System;

namespace AlvoRia.Services.Navigation
{
    public interface INavigationViewContext
    {
        void RunOnUiThread(Action action);
        INavigationRequestHandler GetNavigationRequestHandler(object message);
    }
}
