/*
 * Credited request tagged for PATCH that identifies a device and carries a Unit whose IMEI comes
 * from the constructor.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/patchDeviceInfo", InternalHttpMethod.Patch)]
	public class PatchDeviceInformationRequest : UserCreditedRequest, IDeviceRequest
	{
		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		/// <summary>
		/// The named Ignore = true overrides the false the constructor sets, so this attribute ends
		/// with Ignore true.
		/// </summary>
		[Body("unit", false, Ignore = true)]
		public Unit Unit { get; set; } = new Unit();

		public PatchDeviceInformationRequest(int productId, string serialNumber, string imeiNumber)
		{
			ProductId = productId;
			SerialNumber = serialNumber;
			Unit.IMEI = imeiNumber;
		}
	}
}
