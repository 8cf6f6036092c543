/*
 * Shows the whole seconds left in a preview, counting down from 30 at start and reset on each
 * init. Each playing frame it shows previewTime minus the note manager's playback time.
 */
using UnityEngine;

/// <summary>
/// 미리보기 플레이 시간 표시
/// </summary>
public class UIPlayPreviewTime : MonoBehaviour {
    public UISpriteNumber timeCount;

    UINoteManager noteMgr;

    void Start()
    {
        timeCount.value = 30;
    }

    void OnEnable()
    {
        UINoteManager.onInit += OnInit;
        noteMgr = UIPlaySceneManager.instance.noteManager;
    }

    void OnDisable()
    {
        UINoteManager.onInit -= OnInit;
    }

    void Update()
    {
        if (noteMgr.isPlaying)
        {
            // Truncated toward zero, e.g. 30 − 12.7 = 17.3 shows 17.
            timeCount.value = (int)(PriveRen.PlayInfo.previewTime - noteMgr.currentTime);
        }
    }

    void OnInit()
    {
        timeCount.value = 30;
    }
}
