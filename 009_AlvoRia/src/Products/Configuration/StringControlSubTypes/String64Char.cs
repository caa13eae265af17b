/*
 * Accepts up to 64 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class String64Char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,64})?$";
        public override string Terms => "String64Char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
