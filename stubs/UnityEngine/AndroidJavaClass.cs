// Stand-in for UnityEngine.AndroidJavaClass (engine not available here): no Java here; every call answers default(T).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(className)
		{
		}
	}
}
