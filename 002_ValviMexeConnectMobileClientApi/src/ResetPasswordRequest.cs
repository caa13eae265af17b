/*
 * Credited POST request naming an end user's email and a language code. The logged-in credentials
 * are sent alongside them.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/userV2/passwordReset", InternalHttpMethod.Post)]
	public class ResetPasswordRequest : UserCreditedRequest
	{
		[Body("endUserEmail", false)]
		public string EndUserEmail { get; set; }

		[Body("langCode", false)]
		public string LangCode { get; set; }

		public ResetPasswordRequest(string endUserEmail, string langCode)
		{
			EndUserEmail = endUserEmail;
			LangCode = langCode;
		}
	}
}
