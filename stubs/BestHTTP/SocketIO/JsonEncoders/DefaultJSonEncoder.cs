// Stand-in for BestHTTP's SocketIO.JsonEncoders.DefaultJSonEncoder (no BestHTTP here): the manager's json, as
// Prime31's Json reads and writes it.
using System.Collections.Generic;

namespace BestHTTP.SocketIO.JsonEncoders
{
	public sealed class DefaultJSonEncoder : IJsonEncoder
	{
		public List<object> Decode(string json)
		{
			return Prime31.Json.decode(json) as List<object>;
		}

		public string Encode(List<object> obj)
		{
			return Prime31.Json.encode(obj);
		}
	}
}
