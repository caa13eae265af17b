/*
 * Lists the states of a system feature. Unknown is first, so it is the default value, and
 * NotPermitted is kept apart from Off.
 */
namespace AlvoRia.Services.SystemFeatureMonitor
{
    public enum SystemFeatureState
    {
        Unknown,
        On,
        Off,
        NotPermitted
    }
}
