namespace AlvoRia.Services.DeviceFeatures
{
    /// <summary>
    /// A corner tag of a feature tile. The display value is the tag's drawable; None has none, so
    /// no tag is shown.
    /// </summary>
    public enum DeviceFeatureTagType
    {
        None,
        [Display("ic_sync_possible_24_dp")]
        PendingDownload
    }
}
