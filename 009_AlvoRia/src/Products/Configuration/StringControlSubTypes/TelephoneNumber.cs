/*
 * Accepts up to 20 characters, each a digit or asterisk, empty included, on a phone keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class TelephoneNumber : StringControlSubType
    {
        public override string RegexPattern => @"^([*0-9]{0,20})?$";
        public override string Terms => "TELEPHONE_NUMBER_TERMS";
        public override InputType KeyboardPromptType => InputType.Phone;
    }
}
