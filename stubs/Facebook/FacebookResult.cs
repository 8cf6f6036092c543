// Stand-in part of the Facebook SDK (none here): the one result class behind IGraphResult and ILoginResult.
namespace Facebook.Unity
{
	internal class FacebookResult : IGraphResult, ILoginResult
	{
		public FacebookResult(string rawResult, string error, bool cancelled)
		{
			RawResult = rawResult;
			Error = error;
			Cancelled = cancelled;
		}

		public string Error { get; private set; }

		public string RawResult { get; private set; }

		public bool Cancelled { get; private set; }
	}
}
