// Stand-in for Prime31's JsonArray (no Prime31 here): a decoded json array.
using System.Collections.Generic;

namespace Prime31
{
	public class JsonArray : List<object>
	{
	}
}
