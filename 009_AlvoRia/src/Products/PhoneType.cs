namespace AlvoRia.Products
{
    /// <summary>
    /// The call types of a phone number, as the values of its CALL_TYPE options.
    /// </summary>
    public enum PhoneType
    {
        P100 = 0,
        Q23 = 2,
        CPC = 3
    }
}
