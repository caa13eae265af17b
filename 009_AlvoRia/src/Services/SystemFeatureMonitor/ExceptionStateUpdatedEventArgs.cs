/*
 * Event data carrying one flag, fixed at construction, that tells whether all services are
 * permitted.
 */
using System;

namespace AlvoRia.Services.SystemFeatureMonitor
{
    public class ExceptionStateUpdatedEventArgs : EventArgs
    {
        public bool AllServicesArePermitted { get; private set; }

        public ExceptionStateUpdatedEventArgs(bool allServicesArePermitted)
        {
            AllServicesArePermitted = allServicesArePermitted;
        }
    }
}
