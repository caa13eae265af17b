/*
 * Abstract base for configuration styles; it has only a protected constructor.
 */
namespace AlvoRia.Services.DeviceConfiguration.Styles
{
    public abstract class ConfigStyle
    {
        protected ConfigStyle()
        {

        }
    }
}
