using System;

namespace AlvoRia.Messages
{
    [Flags]
    public enum PushSettings
    {
        None = 0,
        /// <summary>
        /// The view model that pushes is disposed once the new one has replaced it.
        /// </summary>
        DisposeSource = 1
    }
}
