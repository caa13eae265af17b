/*
 * The HTTP method a [Url] request names; Rest sends Patch as PATCH, else POST.
 */
namespace ValviMex.eConnect.MobileClientApi
{
	internal enum InternalHttpMethod
	{
		Post,
		Patch
	}
}
