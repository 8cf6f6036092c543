// Stand-in for Facebook.Unity.HttpMethod (no Facebook SDK here): the verb of a Graph API call.
namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}
