namespace AlvoRia.Models.DeviceConfig
{
    /// <summary>
    /// A bookmarked parameter, as cached in the product's bookmarks file.
    /// </summary>
    public class DeviceConfigBookmarksModel
    {
        public int ParameterId { get; set; }
    }
}
