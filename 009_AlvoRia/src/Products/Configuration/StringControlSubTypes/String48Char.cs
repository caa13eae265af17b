/*
 * Accepts up to 47 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class String48Char : StringControlSubType
    {
        public override string RegexPattern=>@"^([\s\S]{0,47})?$";
        public override string Terms => "String48Char_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
