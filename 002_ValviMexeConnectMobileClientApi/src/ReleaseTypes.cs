namespace ValviMex.eConnect.MobileClientApi.Models
{
	/// <summary>
	/// Release channel of the client, sent by name.
	/// </summary>
	public enum ReleaseTypes
	{
		beta,
		Production
	}
}
