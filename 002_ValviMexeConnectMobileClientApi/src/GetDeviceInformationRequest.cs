/*
 * Credited POST request for one device's information, keyed by product id and serial number. The
 * client parses the reply into GetDeviceInformationResponse.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/getDeviceInfo", InternalHttpMethod.Post)]
	public class GetDeviceInformationRequest : UserCreditedRequest
	{
		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		public GetDeviceInformationRequest(int productId, string serialNumber)
		{
			ProductId = productId;
			SerialNumber = serialNumber;
		}
	}
}
