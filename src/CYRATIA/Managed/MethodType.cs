namespace CYRATIA.Managed
{
	/// <summary>
	/// The HTTP method of a request context. POST carries the body as the request content; GET
	/// carries it in the query string as data=... (see NetHttpClient).
	/// </summary>
	public enum MethodType
	{
		GET = 0,
		POST = 1,
	}
}
