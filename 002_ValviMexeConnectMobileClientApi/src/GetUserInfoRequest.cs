/*
 * Credited POST request whose body holds only the inherited credentials.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/connectMobileV2/getUserInfo", InternalHttpMethod.Post)]
	public class GetUserInfoRequest : UserCreditedRequest
	{
	}
}
