// Stand-in for Google Play services' com.google.android.gms.common.api.GoogleApiClient (no Android here): named by the first commit's fragments only.
namespace Com.Google.Android.Gms.Common.Api
{
	public class GoogleApiClient
	{
	}
}
