/*
 * Shows incoming chat events one at a time as a tweened banner, filtered by the player's chat
 * options. Notices are received from GameChat only while enabled. A non-whisper event that arrives
 * within 3 seconds of the last shown one is held in m_nextNotice, replacing any older held event.
 * It is shown when the tween's completion handler runs.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIChatNotice : MonoBehaviour
{
    public UILabel chatText;
    public UITweener chatTween;
    public UILocalizeLabels labels;

    float m_lastNoticeTime;
    /// <summary>
    /// At most one pending notice is kept; a newer one overwrites it.
    /// </summary>
    IChatEvent m_nextNotice;

    void Awake()
    {
    }

    //  채팅 이벤트 등록.
    public void OnEnable()
    {
        GameChat.onChatNotice += OnChatNotice;
    }
    //  채팅 이벤트 해제.
    public void OnDisable()
    {
        GameChat.onChatNotice -= OnChatNotice;
    }

    /// <summary>
    /// Completion handler of the tween: hides the banner, then shows the held notice, which starts
    /// a new 3-second window.
    /// </summary>
    public void OnTweenComplete()
    {
        chatTween.gameObject.SetActive(false);

        if (m_nextNotice != null)
        {
            UpdateNotice(m_nextNotice);
            m_nextNotice = null;
        }
    }

    void PlayTween()
    {
        chatTween.gameObject.SetActive(true);
        chatTween.ResetToBeginning();
        chatTween.PlayForward();
    }

    //  채팅 수신
    void OnChatNotice(IChatEvent chatEvent)
    {
        //  공개
        if (chatEvent.type == ChatEventType.Chat)
        {
            if (Me.gameOption.chatPublic == false) return;
        }
        //  귓속말
        else if (chatEvent.type == ChatEventType.Whisper)
        {
            if (Me.gameOption.chatPrivate == false) return;
        }
        //  시스템
        else if (chatEvent.type == ChatEventType.MusicRecord || chatEvent.type == ChatEventType.Notice)
        {
            if (Me.gameOption.chatSystem == false) return;
        }

        // Whispers are never held. A chat arriving 1 second after the last shown notice is held;
        // one arriving 4 seconds after is shown at once. Event types not matched above skip the
        // option checks.
        if (Time.time - m_lastNoticeTime < 3.0f && chatEvent.type != ChatEventType.Whisper)
        {
            m_nextNotice = chatEvent;
        }
        else
        {
            UpdateNotice(chatEvent);
        }
    }

    void UpdateNotice(IChatEvent chatEvent)
    {
        m_lastNoticeTime = Time.time;

        switch (chatEvent.type)
        {
            case ChatEventType.Chat:            SetChat(chatEvent as NetEventChat);             break;
            case ChatEventType.Whisper:         SetWhisper(chatEvent as NetEventWhisper);       break;
            case ChatEventType.Notice:          SetNotice(chatEvent as NetEventNotice);         break;
            case ChatEventType.MusicRecord:     SetNewMusicRanking(chatEvent as NetEventNewMusicRanking);     break;
        }
    }

    void SetChat(NetEventChat msg)
    {
        if (msg.uid != 0)
        {
            // Player messages show the name in the label's color tags first; uid 0 shows the text
            // alone.
            chatText.text = string.Format("[90ff00]{0}[ffffff]: {1}", msg.name, msg.chatText);
        }
        else
        {
            chatText.text = msg.chatText;
        }

        PlayTween();
    }

    void SetWhisper(NetEventWhisper msg)
    {
        if (msg.uid != 0)
        {
            chatText.text = string.Format("[ffffff]from [90ff00]{0}[ffffff]: [ff18dc]{1}", msg.name, msg.message);
        }
        else
        {
            chatText.text = msg.message;
        }

        PlayTween();
    }

    void SetNotice(NetEventNotice data)
    {
        // Only the first notice in the list is shown; an empty list shows nothing and plays no
        // tween.
        if (data.notice.Count > 0)
        {
            chatText.text = data.notice[0].body;
            PlayTween();
        }
    }

    void SetNewMusicRanking(NetEventNewMusicRanking data)
    {
        chatText.text = ConverNewMusicRankingString(data);
        PlayTween();
    }

    private string ConverNewMusicRankingString(NetEventNewMusicRanking data)
    {
        Music music = Music.Find(data.musicid);

        // An empty string is returned if the song or note is missing, and the banner then plays
        // with empty text.
        if (music == null) return string.Empty;

        Note note = music.GetNote(data.noteid);

        if (note == null) return string.Empty;

        if (Localization.language == "English")
        {
            string ranking;
            // ranking is 0-based. 0 gives 1st; 10 gives place 11, shown as 11th because 11–13 take
            // th; 20 gives 21st; 111 gives 112th.
            if( data.ranking == 0 ) ranking= "1st";
            else if( data.ranking == 1 ) ranking= "2nd";
            else if( data.ranking == 2 ) ranking= "3rd";
            else 
            {
                var place = data.ranking + 1;
                ranking= place.ToString(); 
                if (place % 100 >= 11 && place % 100 <= 13) ranking += "th";
                else if (place % 10 == 1) ranking += "st";
                else if (place % 10 == 2) ranking += "nd";
                else if (place % 10 == 3) ranking += "rd";
                else ranking += "th";
                
            }

            return string.Format(labels.GetText(0), data.name, music.title, note.ToString(), data.score, ranking); // 0번인덱스 레이블 키값
        }

        // Other languages get the plain 1-based place number.
        return string.Format(labels.GetText(0), data.name, music.title, note.ToString(), data.score, data.ranking + 1); // 0번인덱스 레이블 키값
    }
}
