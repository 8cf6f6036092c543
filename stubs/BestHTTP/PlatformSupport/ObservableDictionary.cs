// Stand-in for BestHTTP's PlatformSupport ObservableDictionary (no BestHTTP here): a plain dictionary.
using System.Collections.Generic;

namespace PlatformSupport.Collections.ObjectModel
{
	public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
