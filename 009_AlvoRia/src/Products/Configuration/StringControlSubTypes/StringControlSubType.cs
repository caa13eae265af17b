/*
 * Base for the text subtypes: each supplies a pattern, a terms key and a keyboard type, and may
 * reformat display text or write its own message bytes.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public abstract class StringControlSubType
    {
        private Regex _regex;

        public bool CheckRegex(string s)
        {
            // Compiled on the first check and then reused, so RegexPattern is read once per
            // instance.
            _regex = _regex ?? new Regex(RegexPattern);
            return _regex.IsMatch(s);
        }

        public abstract string RegexPattern { get; }
        public abstract string Terms { get; }
        public abstract InputType KeyboardPromptType { get; }

        public virtual string GetListText(string input)
        {
            return input;
        }

        public virtual string GetEditText(string input)
        {
            return input;
        }

        public virtual bool OverrideGetSlProtocolMessageData(string value, List<byte> outData)
        {
            return false;
        }
    }
}
