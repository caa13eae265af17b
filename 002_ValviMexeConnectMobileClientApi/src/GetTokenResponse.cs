/*
 * Login reply holding the token and the UTC instant it stays valid through, which the client uses
 * as its expiry.
 */
using System;
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	class GetTokenResponse
	{
		[JsonProperty(PropertyName = "token")]
		public string Token { get; set; }

		[JsonProperty(PropertyName = "validThroughUtc")]
		public DateTime ValidThroughUtc { get; set; }
	}
}
