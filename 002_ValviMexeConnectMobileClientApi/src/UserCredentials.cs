/*
 * Mutable holder for email, password and token, shared by reference between the client and its
 * requests.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	class UserCredentials
	{
		public string Email;
		public string Password;
		public string Token;
	}
}
