/*
 * Accepts up to 128 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_128char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,128})?$";
        public override string Terms => "Fdt5_128char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
