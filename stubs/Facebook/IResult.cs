// Stand-in for Facebook.Unity.IResult (no Facebook SDK here): the answer to a call.
namespace Facebook.Unity
{
	public interface IResult
	{
		/// <summary>Null on success.</summary>
		string Error { get; }

		string RawResult { get; }

		bool Cancelled { get; }
	}
}
