using AlvoRia.ComInterfaces;

namespace AlvoRia.Services.DeviceDiagnostics.Items
{
    /// <summary>
    /// Builds the command that switches one output of a unit.
    /// </summary>
    public interface ISetOutputMessageProvider
    {
        SerialDataCommand CreateSetOutputMessage(int outputId, bool value);
    }
}
