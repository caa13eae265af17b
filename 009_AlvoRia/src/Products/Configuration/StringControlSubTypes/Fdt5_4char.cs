/*
 * Accepts up to 4 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_4char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,4})?$";
        public override string Terms => "Fdt5_4char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
