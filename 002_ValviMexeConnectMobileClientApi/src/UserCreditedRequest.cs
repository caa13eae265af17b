/*
 * Base for requests that need login, exposing the email, password and token of the attached
 * credentials as body fields.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	public abstract class UserCreditedRequest
	{
		UserCredentials userCredentials;
		[Body("email", false)]
		public string Email { get { return UserCredentials.Email; } }

		[Body("password", false)]
		public string Password { get { return UserCredentials.Password; } }

		[Body("token", false)]
		public string Token { get { return UserCredentials.Token; } }

		internal UserCredentials UserCredentials
		{
			get
			{
				// Created on demand, so the body properties return null strings instead of
				// throwing when no credentials were attached.
				userCredentials = userCredentials ?? new UserCredentials();
				return userCredentials;
			}
			set { userCredentials = value; }
		}
	}
}
