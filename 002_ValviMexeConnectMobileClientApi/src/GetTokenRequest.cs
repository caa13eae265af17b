/*
 * Login request body carrying the credentials and client identity. Enum values are sent as their
 * names through the Serialized properties, so SystemTypes.droid goes out as "droid".
 */
using ValviMex.eConnect.MobileClientApi.Models;

namespace ValviMex.eConnect.MobileClientApi
{
	[Url("/api/tokenV2/getToken", InternalHttpMethod.Post)]
	public class GetTokenRequest
	{
		[Body("email", false)]
		public string Email { get; set; }

		[Body("password", false)]
		public string Password { get; set; }

		[Body("major", false)]
		public int Major { get; set; }

		[Body("minor", false)]
		public int Minor { get; set; }

		[Body("build", false)]
		public int Build { get; set; }

		[Body("systemType", false)]
		public string SerializedSystemType => SystemType.ToString();
		public SystemTypes SystemType { get; set; } = SystemTypes.droid;

		[Body("clientId", false)]
		public string ClientId { get; set; } = "";

		[Body("client", false)]
		public string Client { get; set; } = "";

		[Body("releaseType", false)]
		public string SerializedReleaseType => ReleaseType.ToString();
		public ReleaseTypes ReleaseType { get; set; } = ReleaseTypes.beta;

		[Body("note", false)]
		public string Note { get; set; } = "";

		/// <summary>
		/// The userName argument is stored as Email and sent under the email key. The client later
		/// overwrites the version and identity fields.
		/// </summary>
		public GetTokenRequest(string userName, string password)
		{
			Email = userName;
			Password = password;
		}
	}
}
