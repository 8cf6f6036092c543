/*
 * Shows the opponent's panel and predicts the opponent's score between network updates. BattleNet
 * supplies the opponent's real score, HP and MP. Between those updates, Update advances a
 * predicted score from two time-sorted lists that InitTimeList builds from the current track.
 * OnInit must run before play, because it sets the note manager, score rate, lists and max HP/MP
 * that the other methods read. Stones the opponent uses over the network are also applied to the
 * local PlayScore.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;
using System.Collections.Generic;

public class UIPlayBattleUser2P : MonoBehaviour
{
	public UIPlayUserPhoto		userPhoto;
	public TextMesh				userName;
	public UISliderEffect		sliderHP;
	public UISliderEffect		sliderMP;
	public UISpriteScore		scoreEffect;
	public UIScoreAddEffect		addEffect;
	public UIPlayUseSkill		useSkillEffect;
	public UIPlayUserBuff		userBuff;
	public SpriteRenderer		onlineStatus;
	public UIPlayHPLabel		labelHP;
	public AudioClip			failedSound;
	
	private UINoteManager					m_noteMgr;
	/// <summary>
	/// Holds note times, moved earlier by the sync time, paired with the note type: one entry per
	/// short note and one per long or link note end.
	/// </summary>
	private TimeList<NoteType>				m_noteScoreList;
	/// <summary>
	/// Holds combo tick times of long and link notes, each paired with that tick's share of a GREAT
	/// score.
	/// </summary>
	private TimeList<double>				m_addScoreList;
	private ScoreRate						m_scoreRate;
	/// <summary>
	/// m_score is the displayed predicted score, m_realScore the last server score, and m_addScore
	/// the predicted extra since that score.
	/// </summary>
	private double							m_score;
	private int 							m_combo;
	private int								m_realScore;
	private double							m_addScore;
	private bool							m_playing;
	
	private float							m_maxHP;
	private float							m_maxMP;
	
	public int Score
	{
		// Rounds to the nearest integer, e.g. 1234.5 becomes 1235.
		get { return (int)(m_score + 0.5);}
	}
	
	private void Awake()
	{
		// Compares b to a, so skill icons are ordered by name in descending order.
		userBuff.skillGrid.onCustomSort = delegate(Transform a, Transform b) {
			return string.Compare(b.name, a.name);
		};
	}
	
	private void Start()
	{
		userBuff.onVampire = OnVampire;
		onlineStatus.color = PlayInfo.matchUser.isBattleOnline ? Color.green : Color.red;
	}
	
	private void OnEnable()
	{
		UINoteManager.onInit += OnInit;
		UINoteManager.onPlay += OnPlay;
		UINoteManager.onStop += OnStop;
		
		PlayScore.onUseStoneEvent += OnReceiveStone;
		
		BattleNet.onOtherConnect += OnBattleUserConnect;
		BattleNet.onScore += OnBattleScore;
		BattleNet.onMiss += OnBattleMiss;
		BattleNet.onUserStone += OnBattleUserStone;
		BattleNet.onActivePassive += OnBattleActivePassive;
		BattleNet.onRemovePassive += OnBattleRemovePassive;
		BattleNet.onPlayEnd += OnBattlePlayEnd;
		BattleNet.onPlayFailed += OnBattlePlayFailed;
	}
	
	private void OnDisable()
	{
		UINoteManager.onInit -= OnInit;
		UINoteManager.onPlay -= OnPlay;
		UINoteManager.onStop -= OnStop;
		
		PlayScore.onUseStoneEvent -= OnReceiveStone;
		
		BattleNet.onOtherConnect -= OnBattleUserConnect;
		BattleNet.onScore -= OnBattleScore;
		BattleNet.onMiss -= OnBattleMiss;
		BattleNet.onUserStone -= OnBattleUserStone;
		BattleNet.onActivePassive -= OnBattleActivePassive;
		BattleNet.onRemovePassive -= OnBattleRemovePassive;
		BattleNet.onPlayEnd -= OnBattlePlayEnd;
		BattleNet.onPlayFailed -= OnBattlePlayFailed;
	}
	
	private void Update()
	{
		if(m_playing == false)
			return;
		
		// Prediction waits for the first server score, and until then the display stays as it is.
		if(m_realScore == 0)
			return;
		
		bool bDirty = false;
		
		// Each list gives up at most one entry per frame, so notes sharing a time are credited
		// over consecutive frames.
		if(m_noteScoreList.Count > 0)
		{
			if(m_noteMgr.currentTime >= m_noteScoreList.Time)
			{
				bDirty = true;
				// Short notes score as GREAT at the predicted combo, and long or link note ends
				// use ComboScore.
				if( m_noteScoreList.Value == NoteType.SHORT)
				{
					m_addScore += m_scoreRate.DecideScore(NoteDecision.GREAT, m_combo);
				}
				else
				{
					m_addScore += m_scoreRate.ComboScore(m_combo);
				}
				// The combo is predicted as well, and OnBattleMiss sets it back to 0.
				m_combo ++;
				
				m_noteScoreList.Next();
			}
		}
		
		if(m_addScoreList.Count > 0)
		{
			if(m_noteMgr.currentTime >= m_addScoreList.Time)
			{
				bDirty = true;
				m_addScore += m_addScoreList.Value;
				addEffect.OnAddScore((int)m_addScoreList.Value);
				m_addScoreList.Next();
			}
		}
		
		if(bDirty)
		{
			// The display only rises: if server score plus prediction is below what is shown, it
			// holds, and it is capped at ScoreRate.MAX_SCORE.
			if(m_score <= m_realScore + m_addScore)
			{
				m_score = m_realScore + m_addScore;
				if(m_score > ScoreRate.MAX_SCORE)
					m_score = ScoreRate.MAX_SCORE;
				scoreEffect.value = (int)(m_score + 0.5);
			}
		}
	}

	#region 노래방 정보 처리
	private void OnInit()
	{
		// m_noteMgr must be set before InitTimeList, which reads its PlayScore.
		m_noteMgr = UIPlaySceneManager.instance.noteManager;
		
		useSkillEffect.Reset();
		userBuff.Reset();
		
		userPhoto.SetImage(PlayInfo.matchUser.image, PlayInfo.matchUser.name);
		userName.text = PlayInfo.matchUser.name;
		m_playing = false;
		sliderHP.value = 1.0f;
		sliderMP.value = 1.0f;
		
		m_score = 0;
		m_combo = 0;
		m_realScore = 0;
		m_addScore = 0;
		m_scoreRate = new ScoreRate(PlayInfo.curMusic.noteTrack.noteCount, 0);
		
		InitTimeList();
		
		StopAllCoroutines();
		
		// MaxHP and MaxMP passives are percents summed over all stones, e.g. 10 and 5 give 0.15,
		// so a base HP of 1000 becomes 1150.
		float incHPRate = 0.0f;
		float incMPRate = 0.0f;
		
		for(int i = 0; i < PlayInfo.matchUser.stones.Count; i++)
		{
			if(PlayInfo.matchUser.stones[i].secondary != null)
			{
				// Barrier and Capsule are only shown as passive buffs, and attributes not listed
				// are ignored here.
				foreach(KeyValuePair<SecondaryAttribute, Stone.SecondaryData> v in PlayInfo.matchUser.stones[i].secondary)
				{
					switch(v.Key)
					{
					case SecondaryAttribute.PassiveBarrier:
						userBuff.OnAddPassive(v.Key, v.Value.value);
						break;
					case SecondaryAttribute.PassiveCapsule:
						userBuff.OnAddPassive(v.Key, v.Value.value);
						break;
					case SecondaryAttribute.PassiveMaxHP:
						incHPRate += v.Value.value * 0.01f;
						userBuff.OnAddPassive(v.Key, v.Value.value);
						break;
					case SecondaryAttribute.PassiveMaxMP:
						incMPRate += v.Value.value * 0.01f;
						userBuff.OnAddPassive(v.Key, v.Value.value);
						break;
					}
				}
			}
		}
		
		float baseHP = GameApp.levelTable.GetHP(PlayInfo.matchUser.singlePoint);
		float baseMP = GameApp.levelTable.GetMP(PlayInfo.matchUser.singlePoint);
		
		m_maxHP = baseHP + incHPRate * baseHP;
		m_maxMP = baseMP + incMPRate * baseMP;
		
		labelHP.SetHP(1.0f, m_maxHP, m_maxHP);
	}
	
	private void OnPlay()
	{
		m_playing = true;
	}
	
	private void OnStop()
	{
		m_playing = false;
	}
	#endregion
	
	#region 인게임 이벤트 처리
	
	private void OnVampire(bool vampireEnable)
	{
		BattleNet.SetOtherBuff(SecondaryAttribute.Vampire, vampireEnable);
	}
	
	private void OnReceiveStone(int slot_id, Stone stone)
	{
		userBuff.ReceiveStone(stone);
	}
	#endregion
	
	#region 배틀넷 처리
	private void OnBattleUserConnect(bool online)
	{
		onlineStatus.color = online ? Color.green : Color.red;
	}
	
	private void OnBattleScore(int score, float hp, float mp)
	{
		m_realScore = score;
		m_addScore = 0;
		// The server score replaces the display when it is higher or no predicted notes remain;
		// otherwise the higher predicted value stays on screen, and prediction restarts from the
		// new score.
		if(m_score < m_realScore || m_noteScoreList == null || m_noteScoreList.Count == 0)
		{
			m_score = m_realScore;
			scoreEffect.value = (int)(m_score + 0.5);
		}
		
		// HP and MP arrive as absolute values and are divided by the maxima computed in OnInit.
		sliderHP.value = hp / m_maxHP;
		sliderMP.value = mp / m_maxMP;
		
		labelHP.SetHP(hp / m_maxHP, hp, m_maxHP);
	}
	
	private void OnBattleMiss()
	{
		m_combo = 0;
	}
	
	private void OnBattleUserStone(int slotid)
	{
		// Stones reported while the room is not in the Playing state are ignored.
		if(BattleNet.roomStatus != BattleNet.RoomStatus.Playing)
		{
			return;
		}

		// A slot id past the opponent's stone list gives null, and the stone is skipped.
		Stone stone = slotid < PlayInfo.matchUser.stones.Count ? PlayInfo.matchUser.stones[slotid] : null;
		if(stone != null)
		{
			useSkillEffect.ActiveStone(stone);
			userBuff.UseStone(stone);
			// The stone is also handed to the local PlayScore through ReceiveStone.
			m_noteMgr.playScore.ReceiveStone(stone);
		}
	}
	
	private void OnBattleActivePassive(int attr, int value)
	{
		userBuff.OnActivePassive((SecondaryAttribute)attr, value);
	}
	
	private void OnBattleRemovePassive(int attr)
	{
		userBuff.OnRemovePassive((SecondaryAttribute)attr);
	}
	
	/// <summary>
	/// At the end of play the display snaps to the final server score, even if that is below the
	/// prediction.
	/// </summary>
	private void OnBattlePlayEnd(int score, float hp, float mp)
	{
		m_playing = false;
		m_realScore = score;
		m_addScore = 0;
		m_score = m_realScore;
		scoreEffect.value = (int)(m_score + 0.5);
		
		sliderHP.value = hp / m_maxHP;
		sliderMP.value = mp / m_maxMP;
	}
	
	private void OnBattlePlayFailed()
	{
		m_playing = false;
		NGUITools.PlaySound(failedSound);
	}
	#endregion
		
	/// <summary>
	/// With no track both lists are left empty, so the Count checks in Update simply skip.
	/// </summary>
	private void InitTimeList()
	{
		NoteTrack noteTrack = PlayInfo.curMusic.noteTrack;
		if(noteTrack == null)
		{
			m_noteScoreList = new TimeList<NoteType>();
			m_addScoreList = new TimeList<double>();
			return;
		}
		
		m_noteScoreList = new TimeList<NoteType>(noteTrack.noteCount);
		m_addScoreList = new TimeList<double>(noteTrack.noteCount);
		
		float syncTime = NoteSettings.NoteSyncTime;
		double greatScore = m_noteMgr.playScore.GetDecideScore(NoteDecision.GREAT);
		
		for(int i = 0; i < noteTrack.noteList.Count; i++)
		{
			INote iNote = noteTrack.noteList[i];
			switch(iNote.type)
			{
			case NoteType.SHORT:
				m_noteScoreList.Add(iNote.playTime - syncTime, iNote.type);
				break;
			case NoteType.LONG:
			case NoteType.LINK:
				{
					if(iNote.comboTimes.Count > 0)
					{
						// The GREAT score is split over the ticks, e.g. 300 over 3 ticks gives 100
						// per tick; a note with no ticks adds nothing to either list.
						double comboGap = greatScore / iNote.comboTimes.Count;
						if(comboGap > 0)
						{
							for(int j = 0; j < iNote.comboTimes.Count; j++)
							{
								m_addScoreList.Add(iNote.comboTimes[j] - syncTime, comboGap);
							}
						}
					
						m_noteScoreList.Add(iNote.endTime - syncTime, iNote.type);
					}
				}
				break;
			}
		}
		
		// The lists are sorted by time because Update only ever reads the front entry.
		m_noteScoreList.Sort();
		m_addScoreList.Sort();
	}
}
