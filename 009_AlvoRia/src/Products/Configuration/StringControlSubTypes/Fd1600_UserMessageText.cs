/*
 * Accepts empty or up to 20 characters of any kind and uses the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fd1600_UserMessageText : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,20})?$";
        public override string Terms => "FD1600_USER_MESSAGE_TEXT_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
