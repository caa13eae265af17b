namespace ValviMex.eConnect.MobileClientApi
{
	/// <summary>
	/// How device coordinates were found; sent as its number.
	/// </summary>
	public enum GeocodeStatus
	{
		NotResolved = 0,
		GPS = 1
	}
}
