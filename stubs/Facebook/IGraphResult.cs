// Stand-in for Facebook.Unity.IGraphResult (no Facebook SDK here): the answer to a Graph API call.
namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
	}
}
