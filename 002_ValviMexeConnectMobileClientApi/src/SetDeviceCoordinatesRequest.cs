/*
 * Credited POST request with a device's longitude, latitude and range nested under
 * contentCoordinates, plus a geocode status.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	public class ContentCoordinates
	{
		[Body("longitude", false)]
		public double Longitude { get; set; }

		[Body("latitude", false)]
		public double Latitude { get; set; }

		[Body("range", false)]
		public double Range { get; set; }
	}

	[Url("/api/connectMobileV2/setDeviceCoordinates", InternalHttpMethod.Post)]
	public class SetDeviceCoordinatesRequest : UserCreditedRequest, IDeviceRequest
	{
		[Body("productId", false)]
		public int ProductId { get; set; }

		[Body("serialNumber", false)]
		public string SerialNumber { get; set; }

		[Body("contentCoordinates", false)]
		public ContentCoordinates coordinates { get; set; }  = new ContentCoordinates();

		/// <summary>
		/// Has no Body attribute; the status goes out as its integer value through
		/// GeocodeStatusInt.
		/// </summary>
		public GeocodeStatus GeocodeStatus { get; set; }

		[Body("geocodeStatus", false)]
		public int GeocodeStatusInt => (int)GeocodeStatus;
		
		public SetDeviceCoordinatesRequest(int productId, string serialNumber, double longitude, double latitude, double range, GeocodeStatus geocodeStatus)
		{
			ProductId = productId;
			SerialNumber = serialNumber;

			// Fills the object the property initializer created, so coordinates is not null after
			// construction unless it is reassigned.
			coordinates.Longitude = longitude;
			coordinates.Latitude = latitude;
			coordinates.Range = range;
			GeocodeStatus = geocodeStatus;
		}
	}
}
