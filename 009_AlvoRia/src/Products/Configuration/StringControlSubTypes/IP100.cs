/*
 * Accepts up to 20 characters of any kind, empty included, on the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class IP100 : StringControlSubType
    {
        public override string RegexPattern=> @"^([\s\S]{0,20})?$";
        public override string Terms => "IP100_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
