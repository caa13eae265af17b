/*
 * Requires two digits, a colon, one or two digits, a colon and one or two digits, as in 12:5:30;
 * empty is rejected.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_time : StringControlSubType
    {
        public override string RegexPattern => @"^[0-9]{2}:[0-9]{1,2}:[0-9]{1,2}$";
        public override string Terms => "Fdt5_time_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
