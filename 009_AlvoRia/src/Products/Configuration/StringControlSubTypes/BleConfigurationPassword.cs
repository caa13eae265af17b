/*
 * Password subtype that accepts empty or 4 to 12 characters and never shows the stored text.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class BleConfigurationPassword : StringControlSubType
    {
        private const string PASSWORD_PLACEHOLDER = "********";
        private const string PASSWORD_EMPTY_PLACEHOLDER = "";
        public override string RegexPattern => @"^([\s\S]{4,12})?$";
        public override string Terms => "BLE_CONFIGURATION_PASSWORD_TERMS";

        public override string GetEditText(string input)
        {
            // Editing always starts from an empty field.
            return PASSWORD_EMPTY_PLACEHOLDER;
        }

        public override string GetListText(string input)
        {
            // Lists eight asterisks for any non-empty value, and nothing when the value is empty.
            return (input == PASSWORD_EMPTY_PLACEHOLDER) ? PASSWORD_EMPTY_PLACEHOLDER : PASSWORD_PLACEHOLDER;
        }

        public override InputType KeyboardPromptType => InputType.Default;
    }
}
