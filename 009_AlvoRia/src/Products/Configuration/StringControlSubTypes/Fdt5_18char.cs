/*
 * Accepts up to 18 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fdt5_18char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,18})?$";
        public override string Terms => "Fdt5_18char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
