/*
 * Credited POST request for one device's configuration, identified by product id and serial
 * number. The client returns the answer as a list of Control entries.
 */
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/getDeviceConfiguration", InternalHttpMethod.Post)]
	public class GetDeviceConfigurationRequest : UserCreditedRequest
	{
		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		public GetDeviceConfigurationRequest(int productId, string serialNumber)
		{
			ProductId = productId;
			SerialNumber = serialNumber;
		}
	}
}
