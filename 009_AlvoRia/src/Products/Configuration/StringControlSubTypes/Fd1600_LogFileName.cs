/*
 * Accepts empty or up to 17 characters of any kind and uses the default keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fd1600_LogFileName : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{0,17})?$";
        public override string Terms => "FD1600_LOG_FILE_NAME_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
    }
}
