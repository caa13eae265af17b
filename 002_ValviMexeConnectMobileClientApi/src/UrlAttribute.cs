using System;

namespace ValviMex.eConnect.MobileClientApi
{
	/// <summary>
	/// Path below the base URL and HTTP method of a request class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal class UrlAttribute : Attribute
	{
		public string Path { get; set; }
		public InternalHttpMethod Method { get; set; }

		public UrlAttribute(string path, InternalHttpMethod method)
		{
			Path = path;
			Method = method;
		}
	}
}
