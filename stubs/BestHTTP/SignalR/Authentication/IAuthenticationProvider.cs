// Stand-in for BestHTTP's SignalR.Authentication.IAuthenticationProvider (no BestHTTP here): named by the first commit's BestHTTP fragments only.
namespace BestHTTP.SignalR.Authentication
{
	public interface IAuthenticationProvider
	{
	}
}
