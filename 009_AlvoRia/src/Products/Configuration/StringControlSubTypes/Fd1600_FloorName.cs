/*
 * Accepts empty or one to four characters and writes them zero-padded.
 */
using System.Collections.Generic;
using AlvoRia.Products.Configuration;
using Acr.UserDialogs;

namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class Fd1600_FloorName : StringControlSubType
    {
        public override string RegexPattern => @"^([\s\S]{1,4})?$";
        public override string Terms => "FD1600_FLOOR_NAME_TERMS";
        public override InputType KeyboardPromptType => InputType.Default;
        /// <summary>
        /// outData already holds the two ID bytes, and padding fills it to six, so "G" gives 2 + 1
        /// bytes plus 3 zeros. Returning true stops the default encoding.
        /// </summary>
        public override bool OverrideGetSlProtocolMessageData(string value, List<byte> outData)
        {
            outData.AddRange(Utils.Utf8Str2Latin1Bytes(value));
            for (var i = outData.Count; i < 6; i++)
                outData.Add(0);
            return true;
        }

    }
}
