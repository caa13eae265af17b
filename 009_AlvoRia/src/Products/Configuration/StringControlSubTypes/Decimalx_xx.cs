/*
 * Subtype that accepts any text and shows it as a number with two decimals.
 */
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Decimalx_xx : StringControlSubType
    {
        /// <summary>
        /// Unanchored and lazy, this pattern matches every string, so CheckRegex never rejects.
        /// </summary>
        public override string RegexPattern => @".*?";
        public override string Terms => "";
        public override string GetEditText(string input)
        {
            try
            {
                // Parses in the current culture: "3.14159" shows as "3.14" where the point is the
                // decimal separator, and anything unparseable shows "0.0".
                var d = double.Parse(input);
                return d.ToString("0.00");
            }
            catch
            {
                return "0.0";
            }
        }

        public override string GetListText(string input)
        {
            try
            {
                var d = double.Parse(input);
                return d.ToString("0.00");
            }
            catch
            {
                return "0.0";
            }
        }

        public override InputType KeyboardPromptType => InputType.Default;
    }
}
