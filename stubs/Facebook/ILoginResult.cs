// Stand-in for Facebook.Unity.ILoginResult (no Facebook SDK here): the answer to a login.
namespace Facebook.Unity
{
	public interface ILoginResult : IResult
	{
	}
}
