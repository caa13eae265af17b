/*
 * Company record read from JSON, exposing the nullable id through a non-null Id that uses -1 for a
 * missing id.
 */
using Newtonsoft.Json;

namespace ValviMex.eConnect.MobileClientApi
{
	public class Company
	{
		public const int NullId = -1;

		[JsonProperty(PropertyName = "id")]
		public int? internalId { get; set; }
		public int Id
		{
			// A JSON null reads as -1, and setting -1 stores null again, so Id = 5 keeps 5 while
			// Id = -1 round-trips to null.
			get { return internalId ?? NullId; }
			set { internalId = value == NullId ? (int?)null : value; }
		}

		private string name;
		[JsonProperty(PropertyName = "companyName")]
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Null becomes an empty string, so Name is never null once it has been set.
				if (value == null)
				{
					name = "";
					return;
				}

				name = value;
			}
		}

		[JsonProperty(PropertyName = "address")]
		public Address Address { get; set; }
	}
}
