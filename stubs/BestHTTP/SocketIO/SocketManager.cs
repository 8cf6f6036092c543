// Stand-in for BestHTTP's SocketIO.SocketManager (no BestHTTP here): one socket.io connection over the SocketIOClient
// package, with BestHTTP's states and reconnection, handing every event to the game on the engine's main thread.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SocketIO.Events;
using BestHTTP.SocketIO.JsonEncoders;
using BestHTTP.SocketIO.Transports;
using SocketIOClient;
using SocketIOClient.Common;
using UnityEngine;

namespace BestHTTP.SocketIO
{
	public sealed class SocketManager : IManager
	{
		public enum States
		{
			Initial,
			Closed,
			Opening,
			Open,
			Paused,
			Reconnecting
		}

		private readonly Uri m_uri;
		private readonly Socket m_socket;
		private SocketIOClient.SocketIO m_client;
		private Task m_sendChain = Task.CompletedTask;
		private int m_generation;
		private int m_reconnectAttempts;
		private bool m_errorFired;

		public SocketManager(Uri uri) : this(uri, new SocketOptions())
		{
		}

		/// <summary>uri: the server and the engine path, as "http://host:port/socket.io/".</summary>
		// the app's end (EngineLoop.Reset) drops every connection at once, with no event
		static readonly List<WeakReference<SocketManager>> s_managers = new List<WeakReference<SocketManager>>();

		static SocketManager()
		{
			UnityEngine.EngineLoop.onReset += () =>
			{
				foreach (var reference in s_managers)
				{
					SocketManager manager;
					if (reference.TryGetTarget(out manager) && manager.State != States.Closed)
					{
						manager.State = States.Closed;
						manager.m_reconnectAttempts = 0;
						++manager.m_generation;
						manager.DropClient();
					}
				}
			};
		}

		public SocketManager(Uri uri, SocketOptions options)
		{
			s_managers.Add(new WeakReference<SocketManager>(this));
			m_uri = uri;
			Options = options;
			State = States.Initial;
			Encoder = new DefaultJSonEncoder();
			m_socket = new Socket(this);
			if (options.AutoConnect)
				Open();
		}

		public SocketOptions Options { get; private set; }

		public States State { get; private set; }

		/// <summary>The json of events, acknowledgements and emits.</summary>
		public IJsonEncoder Encoder { get; set; }

		/// <summary>The root namespace's socket.</summary>
		public Socket Socket
		{
			get { return m_socket; }
		}

		public void Open()
		{
			if (State != States.Initial && State != States.Closed && State != States.Reconnecting)
				return;
			if (State != States.Reconnecting)
			{
				State = States.Opening;
				Fire("connecting");
			}
			Connect();
		}

		/// <summary>Closes and removes the event handlers.</summary>
		public void Close()
		{
			((IManager)this).Close(true);
		}

		/// <summary>Closes; "disconnect" fires first when the manager was open.</summary>
		void IManager.Close(bool removeSockets)
		{
			if (State != States.Closed)
			{
				var wasOpen = State == States.Open;
				State = States.Closed;
				m_reconnectAttempts = 0;
				++m_generation;
				DropClient();
				if (wasOpen)
					Fire("disconnect");
			}
			if (removeSockets)
				m_socket.Off();
		}

		internal void Emit(string eventName, SocketIOAckCallback callback, object[] args)
		{
			var client = m_client;
			if (State != States.Open || client == null)
				return;
			var data = Encode(eventName, args ?? new object[0]);
			var generation = m_generation;
			Func<Task> send;
			if (callback == null)
			{
				send = () => client.EmitAsync(eventName, data);
			}
			else
			{
				send = () => client.EmitAsync(eventName, data, message =>
				{
					Post(generation, () => Acknowledge(callback, message.RawText, index => message.GetValue<byte[]>(index)));
					return Task.CompletedTask;
				});
			}
			Chain(send);
		}

		private void Connect()
		{
			var generation = ++m_generation;
			m_errorFired = false;
			var path = m_uri.AbsolutePath.TrimEnd('/');
			var options = new SocketIOOptions
			{
				Path = path.Length > 0 ? path : "/socket.io",
				Reconnection = false,
				ConnectionTimeout = Options.Timeout,
				Transport = Options.ConnectWith == TransportTypes.WebSocket ? TransportProtocol.WebSocket : TransportProtocol.Polling,
			};
			if (Options.AdditionalQueryParams != null && Options.AdditionalQueryParams.Count > 0)
			{
				options.Query = new NameValueCollection();
				foreach (var pair in Options.AdditionalQueryParams)
					options.Query[pair.Key] = pair.Value;
			}
			var client = new SocketIOClient.SocketIO(new Uri(m_uri.GetLeftPart(UriPartial.Authority)), options);
			client.OnConnected += (sender, e) => Post(generation, OnConnected);
			client.OnDisconnected += (sender, reason) => Post(generation, () => OnDropped(reason));
			client.OnError += (sender, message) => Post(generation, () => OnError(SocketIOErrors.Custom, message));
			client.OnAny((eventName, context) =>
			{
				Post(generation, () => Deliver(eventName, context));
				return Task.CompletedTask;
			});
			m_client = client;
			Task.Run(async () =>
			{
				try
				{
					await client.ConnectAsync();
					if (Volatile.Read(ref m_generation) != generation)
						await client.DisconnectAsync();
				}
				catch (Exception e)
				{
					Post(generation, () => OnConnectFailed(e.Message));
				}
			});
		}

		private void OnConnected()
		{
			if (State == States.Open)
				return;
			var reconnected = State == States.Reconnecting;
			m_reconnectAttempts = 0;
			State = States.Open;
			if (reconnected)
				Fire("reconnect");
			Fire("connect");
		}

		private void OnDropped(string reason)
		{
			if (State != States.Open)
				return;
			if (reason == DisconnectReason.IOServerDisconnect || !Options.Reconnection)
			{
				((IManager)this).Close(false);
				return;
			}
			State = States.Reconnecting;
			var generation = m_generation;
			Fire("disconnect");
			if (generation == m_generation)
				Retry();
		}

		private void OnConnectFailed(string message)
		{
			var generation = m_generation;
			if (!m_errorFired)
				OnError(SocketIOErrors.Internal, message);
			if (generation == m_generation)
				Retry();
		}

		/// <summary>Fires "error"; a refused connection reports once, through the client's error or the failure.</summary>
		private void OnError(SocketIOErrors code, string message)
		{
			m_errorFired = true;
			Fire("error", new Error(code, message));
		}

		/// <summary>After a drop or a failed attempt: waits and reconnects while Options allow, else closes.</summary>
		private void Retry()
		{
			DropClient();
			var generation = ++m_generation;
			if (!Options.Reconnection)
			{
				State = States.Closed;
				m_reconnectAttempts = 0;
				return;
			}
			if (++m_reconnectAttempts > Options.ReconnectionAttempts)
			{
				State = States.Closed;
				m_reconnectAttempts = 0;
				Fire("reconnect_failed");
				return;
			}
			State = States.Reconnecting;
			var delay = Math.Min(Options.ReconnectionDelay.TotalMilliseconds * m_reconnectAttempts, Options.ReconnectionDelayMax.TotalMilliseconds);
			Task.Delay(TimeSpan.FromMilliseconds(delay)).ContinueWith(task => Post(generation, () =>
			{
				Fire("reconnect_attempt");
				Fire("reconnecting");
				Connect();
			}));
		}

		private void DropClient()
		{
			var client = m_client;
			m_client = null;
			if (client == null)
				return;
			Chain(async () =>
			{
				try
				{
					await client.DisconnectAsync();
				}
				finally
				{
					client.Dispose();
				}
			});
		}

		/// <summary>Runs the sends (and the closing) of this manager one after another, in order.</summary>
		private void Chain(Func<Task> action)
		{
			m_sendChain = m_sendChain.ContinueWith(task => action()).Unwrap().ContinueWith(task =>
			{
				if (task.Exception != null)
					Debug.LogWarning("SocketManager: " + task.Exception.GetBaseException().Message);
			});
		}

		private void Post(int generation, Action action)
		{
			EngineLoop.Post(() =>
			{
				if (generation == m_generation)
					action();
			});
		}

		private void Deliver(string eventName, IEventContext context)
		{
			// SocketIOClient may report the connection after its first events: an event means it is connected.
			OnConnected();
			if (State != States.Open)
				return;
			object[] args;
			var packet = Decode(context.RawText, 1, index => context.GetValue<byte[]>(index), out args);
			m_socket.Fire(eventName, packet, args);
		}

		private void Acknowledge(SocketIOAckCallback callback, string rawText, Func<int, byte[]> getBytes)
		{
			object[] args;
			var packet = Decode(rawText, 0, getBytes, out args);
			try
			{
				callback(m_socket, packet, args);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void Fire(string eventName, params object[] args)
		{
			m_socket.Fire(eventName, new Packet(string.Empty, new List<byte[]>()), args);
		}

		/// <summary>Decodes a received json array with the Encoder, from item `first` on; each binary placeholder
		/// among the arguments brings its bytes into the packet's attachments.</summary>
		private Packet Decode(string rawText, int first, Func<int, byte[]> getBytes, out object[] args)
		{
			var items = Encoder.Decode(rawText) ?? new List<object>();
			var attachments = new List<byte[]>();
			args = new object[Math.Max(0, items.Count - first)];
			for (var i = 0; i < args.Length; ++i)
			{
				args[i] = items[i + first];
				var placeholder = args[i] as IDictionary<string, object>;
				if (placeholder != null && placeholder.ContainsKey("_placeholder"))
					attachments.Add(getBytes(i));
			}
			return new Packet(rawText, attachments);
		}

		/// <summary>Encodes the arguments with the Encoder, as the json elements that SocketIOClient sends as they
		/// are; a byte[] stays as it is, to go as a binary attachment.</summary>
		private List<object> Encode(string eventName, object[] args)
		{
			var items = new List<object>(args.Length + 1) { eventName };
			foreach (var arg in args)
				items.Add(arg is byte[] ? null : arg);
			var data = new List<object>(args.Length);
			using (var document = JsonDocument.Parse(Encoder.Encode(items)))
			{
				var index = 0;
				foreach (var element in document.RootElement.EnumerateArray())
				{
					if (index > 0)
						data.Add(args[index - 1] is byte[] ? args[index - 1] : element.Clone());
					++index;
				}
			}
			return data;
		}
	}
}
