// Stand-in for BestHTTP's SocketIO.Socket (no BestHTTP here): the event handlers of the root namespace and its
// emits, through its SocketManager.
using System;
using System.Collections.Generic;
using BestHTTP.SocketIO.Events;
using UnityEngine;

namespace BestHTTP.SocketIO
{
	public sealed class Socket
	{
		private readonly SocketManager m_manager;
		private readonly Dictionary<string, List<SocketIOCallback>> m_callbacks = new Dictionary<string, List<SocketIOCallback>>();

		internal Socket(SocketManager manager)
		{
			m_manager = manager;
		}

		/// <summary>Adds a handler of the event; "connect", "disconnect", "error", "reconnect", "reconnecting",
		/// "reconnect_attempt" and "reconnect_failed" come from the manager, the rest from the server.</summary>
		public void On(string eventName, SocketIOCallback callback)
		{
			List<SocketIOCallback> callbacks;
			if (!m_callbacks.TryGetValue(eventName, out callbacks))
				m_callbacks[eventName] = callbacks = new List<SocketIOCallback>();
			callbacks.Add(callback);
		}

		/// <summary>Removes every handler.</summary>
		public void Off()
		{
			m_callbacks.Clear();
		}

		public Socket Emit(string eventName, params object[] args)
		{
			return Emit(eventName, null, args);
		}

		/// <summary>Sends the event with its arguments (a byte[] goes as a binary attachment) while the manager is
		/// open, and drops it otherwise; the server's acknowledgement comes to the callback.</summary>
		public Socket Emit(string eventName, SocketIOAckCallback callback, params object[] args)
		{
			m_manager.Emit(eventName, callback, args);
			return this;
		}

		internal void Fire(string eventName, Packet packet, object[] args)
		{
			List<SocketIOCallback> callbacks;
			if (!m_callbacks.TryGetValue(eventName, out callbacks))
				return;
			foreach (var callback in callbacks.ToArray())
			{
				try
				{
					callback(this, packet, args);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
