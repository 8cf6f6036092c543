// Stand-in for GooglePlayGames.BasicApi.CommonStatusCodes (no Google Play Games here): named by the first commit's fragments only.
namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		SuccessCached = -1,
		Success = 0,
		SignInRequired = 4,
		NetworkError = 7,
		InternalError = 8,
		Timeout = 15,
		Canceled = 16
	}
}
