/*
 * Accepts up to 15 characters, each a digit or asterisk, empty included, and asks for a phone
 * keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class IMSI : StringControlSubType
    {
        public override string RegexPattern => @"^([*0-9]{0,15})?$";
        public override string Terms => "IMSI_TERMS";
        public override InputType KeyboardPromptType => InputType.Phone;
    }
}
