/*
 * Message-only exception that RefreshToken throws when no stored credentials exist to log in
 * again.
 */
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	public class NotLoggedInException : Exception
	{
		public NotLoggedInException(string message)
			: base(message)
		{

		}
	}
}
