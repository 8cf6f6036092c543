/*
 * Shows the local player's side of a versus screen: photo, name, HP and MP sliders, score effects,
 * skill and buff displays, and a connection indicator. While enabled, it subscribes to
 * note-manager init, play-score events and network connect events, and forwards most of them
 * straight to child display components. A BattleNet.UserStatus held here is passed to
 * PlayInfo.playUser in Start and filled in on init, completion, failure or UpdateResult.
 * Completion and failure clear isPlaying, record a PlayResult, and raise onPlayComplete or
 * onPlayFailed so the owning component can react.
 */
using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;

public class UIPlayAIUser1P : MonoBehaviour {
    public  UIPlayUserPhoto     userPhoto;
    public  TextMesh            userName;

    public  UISliderEffect      sliderHP;
    public  UISliderEffect      sliderMP;

    public  UISpriteScore       scoreEffect;
    public  UIScoreAddEffect    addEffect;

    public  UIPlayUseSkill      useSkillEffect;
    public  UIPlayUserBuff      userBuff;

    public  SpriteRenderer      onlineStatus;

    public  UIPlayHPLabel       labelHP;

    public  Action              onPlayFailed;
    public  Action              onPlayComplete;

    /// <summary>
    /// This status is passed to PlayInfo.playUser.SetBattleUser in Start, and its fields are
    /// updated afterwards.
    /// </summary>
    PriveRen.Network.BattleNet.UserStatus m_userStatus = new PriveRen.Network.BattleNet.UserStatus();

    /// <summary>
    /// True from OnInit until completion, failure or UpdateResult.
    /// </summary>
    public bool      isPlaying { get; private set; }

    void Start () {
        userBuff.onVampire  = OnVampire;

        // The indicator starts green; the network connect and disconnect handlers switch it
        // between green and red.
        onlineStatus.color = Color.green;

        PlayInfo.playUser.SetBattleUser(m_userStatus);
    }

    /// <summary>
    /// Each += here has a matching -= in OnDisable; an event added here without its removal would
    /// keep calling this component after it is disabled.
    /// </summary>
    void OnEnable()
    {
        UINoteManager.onInit             += OnInit;
        PlayScore.onResetBuff            += useSkillEffect.Reset;
        PlayScore.onResetBuff            += userBuff.Reset;
        PlayScore.onScoreEvent           += scoreEffect.SetValue;
        PlayScore.onAddScoreEvent        += addEffect.OnAddScore;
        PlayScore.onHPEvent              += OnChangeHP;
        PlayScore.onMPEvent              += sliderMP.Set;
        PlayScore.onUseStoneEvent        += OnUseStone;
        PlayScore.onReceiveStoneEvent    += userBuff.ReceiveStone;
        PlayScore.onAddPassiveBuffEvent  += userBuff.OnAddPassive;
        PlayScore.onActivePassiveBuffEvent += userBuff.OnActivePassive;
        PlayScore.onRemovePassiveBuffEvent += userBuff.OnRemovePassive;
        PlayScore.onPlayComplete         += OnPlayComplete;
        PlayScore.onFailedEvent          += OnPlayFailed;
        GameNet.onConnect                += OnNetConnect;
        GameNet.onDisconnect             += OnNetDisconnect;
    }
	
    void OnDisable()
    {
        UINoteManager.onInit             -= OnInit;
        PlayScore.onResetBuff            -= useSkillEffect.Reset;
        PlayScore.onResetBuff            -= userBuff.Reset;
        PlayScore.onScoreEvent           -= scoreEffect.SetValue;
        PlayScore.onAddScoreEvent        -= addEffect.OnAddScore;
        PlayScore.onHPEvent              -= OnChangeHP;
        PlayScore.onMPEvent              -= sliderMP.Set;
        PlayScore.onUseStoneEvent        -= OnUseStone;
        PlayScore.onReceiveStoneEvent    -= userBuff.ReceiveStone;
        PlayScore.onAddPassiveBuffEvent  -= userBuff.OnAddPassive;
        PlayScore.onActivePassiveBuffEvent -= userBuff.OnActivePassive;
        PlayScore.onRemovePassiveBuffEvent -= userBuff.OnRemovePassive;
        PlayScore.onPlayComplete         -= OnPlayComplete;
        PlayScore.onFailedEvent          -= OnPlayFailed;
        GameNet.onConnect                -= OnNetConnect;
        GameNet.onDisconnect             -= OnNetDisconnect;
    }

    void OnInit()
    {
        userPhoto.SetImage(Me.image, Me.name);
        userName.text = Me.name;

        // Resets the status for a new play: connected, alive, not left, loaded and online.
        m_userStatus.isConnect      = true;
        m_userStatus.isDie          = false;
        m_userStatus.isLeave        = false;
        m_userStatus.isLoadComplete = true;
        m_userStatus.isOnline       = true;

        // Both bars start full at the beginning of a play.
        sliderHP.value = 1.0F;
        sliderMP.value = 1.0F;

        isPlaying = true;
    }

    /// <summary>
    /// value is the fraction shown on the slider, while cur and max go to the HP label.
    /// </summary>
    void OnChangeHP(float value, float cur, float max)
    {
        sliderHP.value = value;
        labelHP.SetHP(value, cur, max);
    }

    void OnUseStone(int slot_id, Stone stone)
    {
        useSkillEffect.ActiveStone(stone);
        userBuff.UseStone(stone);
    }

    void OnVampire(bool vampireEnable)
    {
    }
    
    void OnNetConnect()
    {
        onlineStatus.color = Color.green;
    }

    void OnNetDisconnect()
    {
        onlineStatus.color = Color.red;
    }

    void OnPlayComplete(PlayScore playScore)
    {
        isPlaying = false;

        m_userStatus.isConnect = true;
        m_userStatus.isDie     = false;
        m_userStatus.result    = new PlayResult(playScore);

        // The owner may not have assigned a callback, so it is checked before the call.
        if(onPlayComplete != null) onPlayComplete();
    }

    void OnPlayFailed(PlayScore playScore)
    {
        isPlaying = false;

        m_userStatus.isConnect = true;
        // Differs from OnPlayComplete only in marking the player dead and raising onPlayFailed.
        m_userStatus.isDie     = true;
        m_userStatus.result    = new PlayResult(playScore);

        if(onPlayFailed != null) onPlayFailed();
    }

    /// <summary>
    /// The owner calls this when the other side finishes, so the current score is recorded here.
    /// isDie comes from playScore.died rather than a fixed value. With no scene manager, only
    /// isPlaying is cleared.
    /// </summary>
    public void UpdateResult()
    {
        isPlaying = false;

        if(UIPlaySceneManager.instance != null)
        {
           var playScore = UIPlaySceneManager.instance.noteManager.playScore;

           m_userStatus.isDie  = playScore.died;
           m_userStatus.result = new PlayResult(playScore);
        }
    }
}
