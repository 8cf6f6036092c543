/*
 * Shows the local player's panel: photo, name, HP and MP sliders, score, skill and buff effects,
 * and online status. While enabled, it passes PlayScore events straight to child widgets or to
 * small handlers here. It also listens to BattleNet for the local user's connection state.
 * OnDisable removes each handler that OnEnable adds, so the two lists must be edited together.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIPlayBattleUser1P : MonoBehaviour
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
	
	private void Start()
	{
		// The buff widget reports vampire changes through OnVampire, which sends them to the
		// battle server as the local user's buff.
		userBuff.onVampire = OnVampire;
		// The initial colour comes from PlayInfo, and later changes arrive through onUserConnect.
		onlineStatus.color = PlayInfo.playUser.isBattleOnline ? Color.green : Color.red;
	}
	
	private void OnEnable()
	{
		UINoteManager.onInit += OnInit;
		// Both reset handlers are attached to the same onResetBuff event, so one reset clears the
		// skill effect and the buff list together.
		PlayScore.onResetBuff += useSkillEffect.Reset;
		PlayScore.onResetBuff += userBuff.Reset;
		PlayScore.onScoreEvent += scoreEffect.SetValue;
		PlayScore.onAddScoreEvent += addEffect.OnAddScore;
		PlayScore.onHPEvent += OnChangeHP;
		PlayScore.onMPEvent += sliderMP.Set;
		PlayScore.onUseStoneEvent += OnUseStone;
		PlayScore.onReceiveStoneEvent += userBuff.ReceiveStone;
		
		PlayScore.onAddPassiveBuffEvent += userBuff.OnAddPassive;
		PlayScore.onActivePassiveBuffEvent += userBuff.OnActivePassive;
		PlayScore.onRemovePassiveBuffEvent += userBuff.OnRemovePassive;
		
		BattleNet.onUserConnect += OnBattleUserConnect;
	}
	
	private void OnDisable()
	{
		UINoteManager.onInit -= OnInit;
		PlayScore.onResetBuff -= useSkillEffect.Reset;
		PlayScore.onResetBuff -= userBuff.Reset;
		PlayScore.onScoreEvent -= scoreEffect.SetValue;
		PlayScore.onAddScoreEvent -= addEffect.OnAddScore;
		PlayScore.onHPEvent -= OnChangeHP;
		PlayScore.onMPEvent -= sliderMP.Set;
		PlayScore.onUseStoneEvent -= OnUseStone;
		PlayScore.onReceiveStoneEvent -= userBuff.ReceiveStone;
		
		PlayScore.onAddPassiveBuffEvent -= userBuff.OnAddPassive;
		PlayScore.onActivePassiveBuffEvent -= userBuff.OnActivePassive;
		PlayScore.onRemovePassiveBuffEvent -= userBuff.OnRemovePassive;
		
		BattleNet.onUserConnect -= OnBattleUserConnect; 
	}
	
	private void OnInit()
	{
		userPhoto.SetImage(Me.image, Me.name);
		userName.text = Me.name;
		sliderHP.value = 1.0f;
		sliderMP.value = 1.0f;
	}
	
	/// <summary>
	/// value is the HP fraction and becomes the slider position directly, while cur and max are
	/// only passed on to the label.
	/// </summary>
	private void OnChangeHP(float value,float cur, float max)
	{
		sliderHP.value = value;
		labelHP.SetHP(value, cur, max);
	}
	
	/// <summary>
	/// slot_id is not used here; the stone both plays the use-skill effect and is added to the buff
	/// display.
	/// </summary>
	private void OnUseStone(int slot_id, Stone stone)
	{
		useSkillEffect.ActiveStone(stone);
		userBuff.UseStone(stone);
	}
	
	void OnVampire(bool vampireEnable)
	{
		BattleNet.SetUserBuff(SecondaryAttribute.Vampire, vampireEnable);
	}
	
	private void OnBattleUserConnect(bool online)
	{
		onlineStatus.color = online ? Color.green : Color.red;
	}
}
