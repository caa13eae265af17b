namespace ValviMex.eConnect.MobileClientApi
{
	/// <summary>
	/// A request about one device, identified by product id and serial number.
	/// </summary>
	public interface IDeviceRequest
	{
		int ProductId { get; set; }

		string SerialNumber { get; set; }
	}
}
