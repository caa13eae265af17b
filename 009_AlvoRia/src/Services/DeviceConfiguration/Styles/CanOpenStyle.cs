/*
 * A concrete configuration style that adds nothing to ConfigStyle.
 */
namespace AlvoRia.Services.DeviceConfiguration.Styles
{
    public class CanOpenStyle : ConfigStyle
    {
        public CanOpenStyle() : base()
        {
        }
    }
}
