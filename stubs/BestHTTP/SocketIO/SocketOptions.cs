// Stand-in for BestHTTP's SocketIO.SocketOptions (no BestHTTP here): how a SocketManager connects and reconnects.
using System;
using BestHTTP.SocketIO.Transports;
using PlatformSupport.Collections.ObjectModel;

namespace BestHTTP.SocketIO
{
	public sealed class SocketOptions
	{
		public SocketOptions()
		{
			ConnectWith = TransportTypes.Polling;
			Reconnection = true;
			ReconnectionAttempts = int.MaxValue;
			ReconnectionDelay = TimeSpan.FromMilliseconds(1000);
			ReconnectionDelayMax = TimeSpan.FromMilliseconds(5000);
			RandomizationFactor = 0.5f;
			Timeout = TimeSpan.FromMilliseconds(20000);
			AutoConnect = true;
			QueryParamsOnlyForHandshake = true;
		}

		/// <summary>Polling upgrades to WebSocket when it can; WebSocket connects with WebSocket only.</summary>
		public TransportTypes ConnectWith { get; set; }

		/// <summary>Whether the manager reconnects after the connection drops; read at the drop.</summary>
		public bool Reconnection { get; set; }

		public int ReconnectionAttempts { get; set; }

		/// <summary>The wait before reconnect attempt n is n times this, at most ReconnectionDelayMax.</summary>
		public TimeSpan ReconnectionDelay { get; set; }

		public TimeSpan ReconnectionDelayMax { get; set; }

		/// <summary>Kept; the wait between attempts is not randomized here.</summary>
		public float RandomizationFactor { get; set; }

		/// <summary>The time a connection attempt may take.</summary>
		public TimeSpan Timeout { get; set; }

		/// <summary>Whether the manager opens as it is made.</summary>
		public bool AutoConnect { get; set; }

		/// <summary>The query of the handshake, read at each Open and reconnect attempt.</summary>
		public ObservableDictionary<string, string> AdditionalQueryParams { get; set; }

		public bool QueryParamsOnlyForHandshake { get; set; }
	}
}
