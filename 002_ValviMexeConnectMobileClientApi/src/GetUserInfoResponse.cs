/*
 * User details read from JSON, including the user's company, whose missing id reads as -1 through
 * Company.Id.
 */
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	public class GetUserInfoResponse
	{
		[JsonProperty(PropertyName = "userName")]
		public string UserName { get; set; }

		[JsonProperty(PropertyName = "email")]
		public string Email { get; set; }

		[JsonProperty(PropertyName = "company")]
		public Company Company { get; set; }
	}
}
