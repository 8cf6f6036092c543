// Stand-in for Google Play services' com.google.android.gms.games.stats.PlayerStats (no Android here): named by the first commit's fragments only.
namespace Com.Google.Android.Gms.Games.Stats
{
	public class PlayerStats
	{
	}
}
