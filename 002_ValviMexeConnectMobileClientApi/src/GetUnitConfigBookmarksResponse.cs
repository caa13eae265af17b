using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi.Models
{
	/// <summary>
	/// Bookmarked parameter ids as a comma separated list.
	/// </summary>
	public class GetUnitConfigBookmarksResponse
	{
		[JsonProperty(PropertyName = "data")]
		public string Data { get; set; }
	}
}
