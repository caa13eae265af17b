namespace AlvoRia.Models.Products
{
    /// <summary>
    /// The groups the product catalogue shows; the names are localization keys.
    /// </summary>
    public enum Category
    {
        [Category("CATEGORY_EMERGENCY_PHONES", "icon", 1)]
        EmergencyPhones,

        [Category("CATEGORY_DISPLAYS", "icon", 2)]
        Displays,

        [Category("CATEGORY_POSITIONING", "icon", 3)]
        Positioning
    }
}
