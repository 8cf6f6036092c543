/*
 * Shows a short intro animation with the song title, level and, when a music list exists, the step
 * within that list. It plays when playback starts and again on each track change. The scale
 * tween's completion hides the panel, and disabling the component stops both tweens.
 */
using UnityEngine;
using PriveRen.Tween;

/// <summary>
/// 재생 시작 시 음악 정보 연출
/// </summary>
public class UIPlayMusicEffect : MonoBehaviour
{
    public GameObject musicObject;
    public UITween tweenScale;
    public UITween tweenAlpha;
    public UILabel musicTitle;
    public UILabel musicLevel;
    public UILabel missionStep;

    void Awake()
    {
        musicObject.SetActive(false);
    }

    void OnEnable()
    {
        UINoteManager.onPlay += OnPlay;
        // The same handler serves both events, so each new track in a run replays the intro.
        UINoteManager.onChangeTrack += OnPlay;
    }

    void OnDisable()
    {
        UINoteManager.onPlay -= OnPlay;
        UINoteManager.onChangeTrack -= OnPlay;
        tweenAlpha.Stop();
        tweenScale.Stop();
    }

    void OnPlay()
    {
        if (PriveRen.PlayInfo.curMusic.music != null && PriveRen.PlayInfo.curMusic.note != null)
        {
            musicTitle.text = PriveRen.PlayInfo.curMusic.music.title;
            musicLevel.text = string.Format("{0} Lv.{1}", PriveRen.PlayInfo.curMusic.note.ToString(), PriveRen.PlayInfo.curMusic.note.level);
            if(PriveRen.PlayInfo.musicList != null)
            {
                // Step is zero-based, so step 0 of a three-song list reads "1/3".
                missionStep.text = string.Format("[i]{0}/{1}", PriveRen.PlayInfo.curMusicStep + 1, PriveRen.PlayInfo.musicList.Count);
                missionStep.enabled = true;
            }
            else
            {
                missionStep.enabled = false;
            }
            musicObject.SetActive(true);
            tweenAlpha.Play();
            // The scale tween's completion hides the panel; the alpha tween is expected to run
            // alongside it.
            tweenScale.Play(() =>
            {
                musicObject.SetActive(false);
            });
        }
    }
}
