// Stand-in for UnityEngine.Purchasing.IExtensionProvider (Unity IAP not available here): the stores' extensions (none here).
namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
	}
}
