/*
 * Exception type that carries only a message passed to the base.
 */
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	public class HttpResponseException : Exception
	{
		public HttpResponseException(string message)
			: base(message)
		{

		}
	}
}
