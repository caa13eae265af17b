/*
 * Credited POST request naming one device by product id and serial number. The Url attribute
 * supplies the path. The email, password and token body fields come from the UserCreditedRequest
 * base once the client attaches credentials.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/clearDeviceConfigurationChanged", InternalHttpMethod.Post)]
	public class ClearDeviceConfigurationChangedRequest : UserCreditedRequest, IDeviceRequest
	{
		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		public ClearDeviceConfigurationChangedRequest(int productId, string serialNumber)
		{
			ProductId = productId;
			SerialNumber = serialNumber;
		}
	}
}
