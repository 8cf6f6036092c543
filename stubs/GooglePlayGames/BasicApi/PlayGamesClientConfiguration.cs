// Stand-in for GooglePlayGames.BasicApi.PlayGamesClientConfiguration (no Google Play Games here): named by the first commit's fragments only.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
	}
}
