/*
 * Error body returned by the API, read from JSON, with the raw numeric code mapped onto the
 * ErrorCode enum.
 */
using Newtonsoft.Json;
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	public class ErrorResponse
	{
		[JsonProperty("apiErrorModule")]
		public string ApiErrorModule { get; set; }

		[JsonProperty("error")]
		public string Error { get; set; }

		[JsonProperty("errorCode")]
		public int NumericErrorCode { get; set; }

		public ErrorCode ErrorCode
		{
			get
			{
				// Enum.IsDefined screens the raw number, so a code missing from ErrorCode reads as
				// ErrorCode.Unknown instead of an unnamed cast value.
				if (!Enum.IsDefined(typeof(ErrorCode), NumericErrorCode))
				{
					return ErrorCode.Unknown;
				}

				return (ErrorCode)NumericErrorCode;
			}
		}

		[JsonProperty("dateTimeUtc")]
		public DateTime DateTimeUtc { get; set; }
	}
}
