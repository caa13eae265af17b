/*
 * Same as TelephoneNumber, keeping its phone keyboard, but limited to ten digits or asterisks.
 */
namespace AlvoRia.Products.Configuration.StringControlSubTypes
{
    public class TelephoneNumber10Char : TelephoneNumber
    {
        public override string RegexPattern => @"^([*0-9]{0,10})?$";
        public override string Terms => "TELEPHONE_NUMBER_10_CHAR_TERMS";
    }
}
