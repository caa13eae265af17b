/*
 * Slider parameter control that inherits all numeric parsing, validation and message encoding
 * unchanged.
 */
using System.Xml.Serialization;
using AlvoRia.Services.DeviceConfiguration.Configuration;
using AlvoRia.Services.DeviceConfiguration.Styles;

namespace AlvoRia.Products.Configuration
{
    public class SliderControl : NumericControl
    {
        public SliderControl() : base() { }
    }
}
