/*
 * Exception carrying the HTTP status and parsed error body of a failed call.
 */
using System;
using System.Net;

namespace ValviMex.eConnect.MobileClientApi
{
	public class FailedRequestException : Exception
	{
		public ErrorResponse ErrorResponse { get; set; }

		public HttpStatusCode StatusCode { get; set; }

		public FailedRequestException(HttpStatusCode statusCode, ErrorResponse errorResponse)
			: base(string.Format("Status code: {0}({1}), Error: {2}, ErrorCode: {3}", statusCode, (int)statusCode, errorResponse.Error, errorResponse.ErrorCode))
		{
			ErrorResponse = errorResponse;
			StatusCode = statusCode;
		}
	}
}
