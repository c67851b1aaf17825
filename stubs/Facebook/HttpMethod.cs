// Stand-in for the Facebook SDK for Unity 6.x Facebook.HttpMethod: the HTTP method of a graph call.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}
}
