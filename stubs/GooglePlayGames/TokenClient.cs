// Stand-in for GooglePlayGames.TokenClient (no Google Play Games here): named by the first commit's fragments only.
namespace GooglePlayGames
{
	public interface TokenClient
	{
	}
}
