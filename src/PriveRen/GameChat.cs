/*
 * The chat: joins the public channel while the main menu is up, keeps the latest messages (chat
 * lines, whispers, notices and new music records, as the server pushes them), counts other
 * players' messages the chat box has not shown yet, and raises each new message for the ticker.
 * The server echoes a chat line to everyone in the channel, the sender included; a whisper goes
 * only to its target, so the sender's copy is added here.
 */
using System;
using System.Collections.Generic;
using PriveRen.Network;

namespace PriveRen
{
	public static class GameChat
	{
		public const string Channel = "global";
		public const int MaxMessages = 100;

		private static List<IChatEvent> s_messages = new List<IChatEvent>(MaxMessages);

		// Server time (ms) of the last join or leave; the server sends what was said since.
		private static long s_leaveTime;

		/// <summary>
		/// Raised with the new unread count when it changes.
		/// </summary>
		public static event Action<int> onNewUserChatTotalCount;

		/// <summary>
		/// Raised for every message that arrives while the game runs.
		/// </summary>
		public static event Action<IChatEvent> onChatNotice;

		/// <summary>
		/// Raised for every message added, history included; the chat box listens to it.
		/// </summary>
		public static event Action<IChatEvent> onAddMessage;

		/// <summary>
		/// Other players' chat lines and whispers not yet seen in the chat box.
		/// </summary>
		public static int newUserChatCount { get; private set; }

		/// <summary>
		/// The kept messages, oldest first.
		/// </summary>
		public static List<IChatEvent> messages
		{
			get { return s_messages; }
		}

		/// <summary>
		/// Joins the channel; the reply carries the lines said since the last leave.
		/// </summary>
		public static void Enter()
		{
			NetJoinChat.Param param = new NetJoinChat.Param();
			param.channel = Channel;
			param.leavetime = s_leaveTime;

			GameNet.Request<NetJoinChat>("joinChat", param, (error, data) =>
			{
				if (error != 0 || data == null)
				{
					return;
				}

				s_leaveTime = ToServerTime(ServerTime.Now);
				if (data.messages != null)
				{
					for (int i = 0; i < data.messages.Count; ++i)
					{
						if (data.messages[i] == null || data.messages[i].Length < 4)
						{
							continue;
						}
						NetEventChat chat = new NetEventChat();
						chat.message = data.messages[i];
						chat.time = ServerTime.ToDateTime(chat.chattime);
						Add(chat);
					}
				}
			}, false);
		}

		public static void Leave()
		{
			NetLeaveChat.Param param = new NetLeaveChat.Param();
			param.channel = Channel;
			GameNet.Request("leaveChat", param, null, false);

			s_leaveTime = ToServerTime(ServerTime.Now);
		}

		/// <summary>
		/// A pushed chat line, notice or new music record.
		/// </summary>
		public static void AddChatEvent(IChatEvent chatEvent)
		{
			if (chatEvent == null)
			{
				return;
			}

			Add(chatEvent);

			NetEventChat chat = chatEvent as NetEventChat;
			if (chat != null && chat.uid != 0 && chat.uid != Me.uid)
			{
				SetNewCount(newUserChatCount + 1);
			}

			if (onChatNotice != null)
			{
				onChatNotice(chatEvent);
			}
		}

		/// <summary>
		/// A pushed whisper to this player.
		/// </summary>
		public static void AddWhisper(NetEventWhisper whisper)
		{
			if (whisper == null)
			{
				return;
			}

			Add(whisper);

			if (whisper.uid != Me.uid)
			{
				SetNewCount(newUserChatCount + 1);
			}

			if (onChatNotice != null)
			{
				onChatNotice(whisper);
			}
		}

		/// <summary>
		/// Says a line in the channel; it comes back as a pushed chat line.
		/// </summary>
		public static void Send(string message, Action<bool> callback)
		{
			NetChat.Param param = new NetChat.Param();
			param.channel = Channel;
			param.message = message;

			GameNet.Request("chat", param, error =>
			{
				if (callback != null)
				{
					callback(error == 0);
				}
			}, false);
		}

		/// <summary>
		/// Whispers to one player; on success the sender's own copy is added (from this player, with
		/// the target's name after an arrow).
		/// </summary>
		public static void Whisper(int uid, string name, string message, Action<bool> callback)
		{
			NetWhisper.Param param = new NetWhisper.Param();
			param.uid = uid;
			param.message = message;

			GameNet.Request("whisper", param, error =>
			{
				if (error == 0)
				{
					NetEventWhisper mine = new NetEventWhisper();
					mine.uid = Me.uid;
					mine.name = string.Format("{0} > {1}", Me.name, name);
					mine.message = message;
					mine.time = ServerTime.Now;
					Add(mine);
				}

				if (callback != null)
				{
					callback(error == 0);
				}
			}, false);
		}

		/// <summary>
		/// The chat box has shown everything.
		/// </summary>
		public static void ClearNewCount()
		{
			SetNewCount(0);
		}

		private static void Add(IChatEvent chatEvent)
		{
			if (s_messages.Count >= MaxMessages)
			{
				s_messages.RemoveAt(0);
			}
			s_messages.Add(chatEvent);

			if (onAddMessage != null)
			{
				onAddMessage(chatEvent);
			}
		}

		private static void SetNewCount(int count)
		{
			if (newUserChatCount == count)
			{
				return;
			}

			newUserChatCount = count;
			if (onNewUserChatTotalCount != null)
			{
				onNewUserChatTotalCount(count);
			}
		}

		private static long ToServerTime(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}
	}
}
