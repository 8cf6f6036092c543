// Stand-in for GooglePlayGames.Native.PInvoke.PlatformConfiguration (no Google Play Games here): named by the first commit's fragments only.
namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}
