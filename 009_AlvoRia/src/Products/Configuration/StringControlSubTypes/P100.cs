/*
 * Accepts empty or exactly eight digits, entered on a numeric keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class P100 : StringControlSubType
    {
        public override string RegexPattern => @"^([0-9]{8})?$";
        public override string Terms => "P100_TERMS";
        public override InputType KeyboardPromptType => InputType.Number;
    }
}
