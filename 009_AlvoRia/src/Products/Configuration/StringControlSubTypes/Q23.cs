/*
 * Accepts empty or exactly twelve digits, entered on a numeric keyboard.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Q23 : StringControlSubType
    {
        public override string RegexPattern => @"^([0-9]{12})?$";
        public override string Terms => "Q23_TERMS";
        public override InputType KeyboardPromptType => InputType.Number;
    }
}
