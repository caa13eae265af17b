/*
 * Accepts empty or six to eight digits and asks for a numeric keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class CPC : StringControlSubType
    {
        public override string RegexPattern => @"^([0-9]{6,8})?$";
        public override string Terms => "CPC_TERMS";
        public override InputType KeyboardPromptType => InputType.Number;
    }
}
