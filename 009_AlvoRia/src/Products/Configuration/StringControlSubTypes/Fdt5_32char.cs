/*
 * Accepts up to 32 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_32char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,32})?$";
        public override string Terms => "Fdt5_32char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
