// Stand-in for GooglePlayGames.BasicApi.PlayerStats (no Google Play Games here): named by the first commit's fragments only.
namespace GooglePlayGames.BasicApi
{
	public class PlayerStats
	{
	}
}
