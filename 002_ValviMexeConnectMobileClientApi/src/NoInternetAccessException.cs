/*
 * Exception with no message or data; its type alone signals the condition.
 */
using System;

namespace ValviMex.eConnect.MobileClientApi
{
	public class NoInternetAccessException : Exception
	{
		public NoInternetAccessException()
		{
		}
	}
}
