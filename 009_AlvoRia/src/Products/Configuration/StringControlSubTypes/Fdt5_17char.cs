/*
 * Accepts up to 17 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_17char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,17})?$";
        public override string Terms => "Fdt5_17char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
