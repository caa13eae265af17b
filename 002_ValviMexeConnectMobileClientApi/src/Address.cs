/*
 * Plain data holder for a postal address with four string fields. Each field carries a Body key
 * for outgoing requests and a JsonProperty name for JSON, and both use the same spelling.
 */
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	public class Address
	{
		[Body("AddressLine1", false)]
		[JsonProperty(PropertyName = "AddressLine1")]
		public string AddressLine1 { get; set; }

		[Body("AddressLine2", false)]
		[JsonProperty(PropertyName = "AddressLine2")]
		public string AddressLine2 { get; set; }
		
		[Body("PostalCode", false)]
		[JsonProperty(PropertyName = "PostalCode")]
		public string PostalCode { get; set; }
		
		[Body("City", false)]
		[JsonProperty(PropertyName = "City")]
		public string City { get; set; }
	}
}
