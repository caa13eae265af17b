/*
 * Credited POST request with no fields beyond the inherited credentials.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/companyV2/getUserCompanies", InternalHttpMethod.Post)]
	public class GetUserCompaniesRequest : UserCreditedRequest
	{
	}
}
