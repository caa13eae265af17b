using System;

namespace AlvoRia.Messages
{
    /// <summary>
    /// Asks the navigation to close the current view, or every view above the one of
    /// ViewModelType when it is given.
    /// </summary>
    public class PopViewModelMessage
    {
        public Type ViewModelType { get; }

        public PopViewModelMessage(Type viewModelType = null)
        {
            ViewModelType = viewModelType;
        }
    }
}
