/*
 * ToStringFormat gives two hex digits per payload byte, e.g. PayloadLength 2 yields X4, which
 * formats 255 as 00FF; parsing uses NumberStyles.HexNumber.
 */
using System.Globalization;
using Acr.UserDialogs;
using AlvoRia.Products.Configuration;

namespace AlvoRia.Services.DeviceConfiguration.Configuration
{
    public class HexControl : NumericControl
    {
        public override InputType KeyboardPromptType => InputType.Default;

        protected override NumberStyles NumberStyle => NumberStyles.HexNumber;
        protected override string ToStringFormat => $"X{PayloadLength * 2}";
    }
}
