namespace ValviMex.eConnect.MobileClientApi.Models
{
	/// <summary>
	/// Client platform, sent by name.
	/// </summary>
	public enum SystemTypes
	{
		droid,
		Android,
		iOS
	}
}
