/*
 * Exception type that carries only a message passed to the base.
 */
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	public class ResponseParsingException : Exception
	{
		public ResponseParsingException(string message)
			: base(message)
		{

		}
	}
}
