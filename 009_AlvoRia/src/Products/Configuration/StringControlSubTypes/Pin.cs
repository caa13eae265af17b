/*
 * Accepts empty or exactly four digits, entered on a numeric keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Pin : StringControlSubType
    {
        public override string RegexPattern => @"^([0-9]{4})?$";
        public override InputType KeyboardPromptType => InputType.Number;
        public override string Terms => "PIN_TERMS";
    }
}
