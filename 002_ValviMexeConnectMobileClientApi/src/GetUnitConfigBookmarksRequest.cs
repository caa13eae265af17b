namespace ValviMex.eConnect.MobileClientApi.Models
{
	/// <summary>
	/// Fetches the bookmarked parameter ids of one unit type.
	/// </summary>
	[Url("/api/connectMobileV2/getUnitConfigBookmarks", InternalHttpMethod.Post)]
	public class GetUnitConfigBookmarksRequest : UserCreditedRequest
	{
		[Body("unitTypeId", false)]
		public int UnitTypeId { get; set; }
	}
}
