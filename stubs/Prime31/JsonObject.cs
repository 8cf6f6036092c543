// Stand-in for Prime31's JsonObject (no Prime31 here): a decoded json object.
using System.Collections.Generic;

namespace Prime31
{
	public class JsonObject : Dictionary<string, object>
	{
	}
}
