namespace ValviMex.eConnect.MobileClientApi.Models
{
	/// <summary>
	/// Stores the bookmarked parameter ids of one unit type, as a comma separated list in Data.
	/// </summary>
	[Url("/api/connectMobileV2/saveUnitConfigBookmarks", InternalHttpMethod.Post)]
	public class SaveUnitConfigBookmarksRequest : UserCreditedRequest
	{
		[Body("unitTypeId", false)]
		public int UnitTypeId { get; set; }

		[Body("data", false)]
		public string Data { get; set; }
	}
}
