namespace ValviMex.eConnect.MobileClientApi
{
	/// <summary>
	/// Server error codes known to this client; any other number reads as Unknown.
	/// </summary>
	public enum ErrorCode
	{
		Unknown = 0
	}
}
