/*
 * The chat box: the kept messages (chat lines, whispers, notices, new music records) as one text,
 * an input line that says to the public channel or whispers to one player, and a button back to
 * the public channel. While it is open everything counts as read.
 */
using System.Text;
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIChatting : UIPopupPanel
{
	public UILabel labelMessages;
	public UIInput input;
	public UILabel labelTarget;

	private int m_whisperUid;
	private string m_whisperName;

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClose;
		GameChat.onAddMessage += OnAddMessage;
		OpenTween();
	}

	void OnDisable()
	{
		UISceneManager.onBackButton -= OnButtonClose;
		GameChat.onAddMessage -= OnAddMessage;
	}

	/// <summary>
	/// Opens on the public channel.
	/// </summary>
	public void OpenChat()
	{
		Open(0, null);
	}

	/// <summary>
	/// Opens with the input whispering to that player.
	/// </summary>
	public void OpenChat(int uid, string name)
	{
		Open(uid, name);
	}

	public void OnButtonPublic()
	{
		SetTarget(0, null);
	}

	/// <summary>
	/// Sends the typed line (the input's submit and the send button).
	/// </summary>
	public void OnButtonSend()
	{
		string text = input.value == null ? string.Empty : input.value.Trim();
		if (text.Length == 0)
		{
			return;
		}
		input.value = string.Empty;

		if (m_whisperUid != 0)
		{
			GameChat.Whisper(m_whisperUid, m_whisperName, text, null);
		}
		else
		{
			GameChat.Send(text, null);
		}
	}

	public void OnButtonClose()
	{
		CloseTween();
	}

	private void Open(int uid, string name)
	{
		gameObject.SetActive(true);
		SetTarget(uid, name);
		Refresh();
		GameChat.ClearNewCount();
	}

	private void SetTarget(int uid, string name)
	{
		m_whisperUid = uid;
		m_whisperName = name;
		labelTarget.text = uid != 0 ? string.Format("To {0}", name) : string.Empty;
	}

	private void OnAddMessage(IChatEvent chatEvent)
	{
		Refresh();
		GameChat.ClearNewCount();
	}

	private void Refresh()
	{
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < GameChat.messages.Count; ++i)
		{
			string line = ToLine(GameChat.messages[i]);
			if (!string.IsNullOrEmpty(line))
			{
				if (text.Length > 0)
				{
					text.Append('\n');
				}
				text.Append(line);
			}
		}
		labelMessages.text = text.ToString();
	}

	/// <summary>
	/// One message as a line, coloured as the ticker colours it.
	/// </summary>
	private static string ToLine(IChatEvent chatEvent)
	{
		switch (chatEvent.type)
		{
			case ChatEventType.Chat:
				{
					NetEventChat chat = chatEvent as NetEventChat;
					if (chat == null)
					{
						return null;
					}
					return chat.uid != 0 ? string.Format("[90ff00]{0}[ffffff]: {1}", chat.name, chat.chatText) : chat.chatText;
				}

			case ChatEventType.Whisper:
				{
					NetEventWhisper whisper = chatEvent as NetEventWhisper;
					if (whisper == null)
					{
						return null;
					}
					return whisper.uid != 0 ? string.Format("[90ff00]{0}[ffffff]: [ff18dc]{1}", whisper.name, whisper.message) : whisper.message;
				}

			case ChatEventType.Notice:
				{
					NetEventNotice notice = chatEvent as NetEventNotice;
					return notice != null && notice.notice != null && notice.notice.Count > 0 ? notice.notice[0].body : null;
				}

			case ChatEventType.MusicRecord:
				{
					NetEventNewMusicRanking record = chatEvent as NetEventNewMusicRanking;
					Music music = record != null ? Music.Find(record.musicid) : null;
					Note note = music != null ? music.GetNote(record.noteid) : null;
					if (note == null)
					{
						return null;
					}
					return string.Format("[ffff00]{0}: {1} {2} {3:N0} #{4}", record.name, music.title, note, record.score, record.ranking + 1);
				}
		}
		return null;
	}
}
