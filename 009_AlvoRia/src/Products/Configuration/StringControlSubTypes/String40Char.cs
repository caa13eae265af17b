/*
 * Accepts up to 40 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class String40Char : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,40})?$";
        public override string Terms => "String40Char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
