// Stand-in for BestHTTP's SocketIO.Packet (no BestHTTP here): a received event or acknowledgement, its json text
// and its binary attachments.
using System.Collections.Generic;

namespace BestHTTP.SocketIO
{
	public sealed class Packet
	{
		public Packet(string payload, List<byte[]> attachments)
		{
			Payload = payload;
			Attachments = attachments;
		}

		/// <summary>The json text of the packet's data (an array, starting with the event name for an event).</summary>
		public string Payload { get; private set; }

		/// <summary>The binary attachments, in order; empty when there are none.</summary>
		public List<byte[]> Attachments { get; private set; }
	}
}
