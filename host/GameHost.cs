// The program's start: does Unity's part (scene table, frame loop) and reads a player's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
	// scene name -> the root components the scene holds (its manager first)
	public static readonly Dictionary<string, Type[]> scenes = new Dictionary<string, Type[]>
	{
		{ "LogoScene", new[] { typeof(UILogoSceneManager) } },
		{ "LoginScene", new[] { typeof(UILoginSceneManager) } },
		{ "MainScene", new[] { typeof(UIMainSceneManager), typeof(UIMainPopup), typeof(UIMainMode) } },
		{ "PlayScene", new[] { typeof(UIPlaySceneManager), typeof(UISkillFX), typeof(UICamera), typeof(UIPlayPopup) } },
		{ "ChallengeScene", new[] { typeof(UIChallengeScene) } },
		{ "ToolScene", new[] { typeof(UIToolMenu) } },
		{ "TopPlayScene", new[] { typeof(XPlayNoteTrack), typeof(XToolOption) } },
	};

	// a message box of a screen: one of its own, hidden until the code opens it; one the code opens with no text of its
	// own says the text of that key
	static readonly (Type[], Action<Component[]>) s_box = (new[] { typeof(UIMessageBox) }, Hide);

	static (Type[], Action<Component[]>) Box(string key) => (s_box.Item1, parts => { Hide(parts); Say((UIMessageBox)parts[0], key); });

	// prefab field -> the components its prefab holds where the code finds them by a base class or in a list (see
	// EngineLoop.RegisterPrefab), and the values the prefab gives them
	public static readonly Dictionary<string, (Type[] parts, Action<Component[]> setup)> prefabs = new Dictionary<string, (Type[], Action<Component[]>)>
	{
		// the logo fades in; its tween's end goes on to the login
		{ "UILogoSceneManager.spriteLogo", (new[] { typeof(UISprite) }, parts =>
			{
				var tween = parts[0].gameObject.AddComponent<TweenAlpha>();
				(tween.from, tween.to, tween.enabled) = (0f, 1f, false);
				tween.onFinished.Add(new EventDelegate(parts[0].transform.parent.GetComponent<UILogoSceneManager>(), "OnTweenComplete"));
			}) },
		// Enter in the new account's name field
		{ "UILoginSceneManager.createAccount", (new[] { typeof(UICreateAccount) }, parts =>
			{
				var create = (UICreateAccount)parts[0];
				create.userInfo.inputName.onSubmit.Add(new EventDelegate(create, "OnInputSubmit"));
			}) },
		// every message box; the switch's warning
		{ "UIMessageBox", s_box },
		// a scene's wait overlay, shown while the code waits (a request, a scene load), when the back key does nothing
		{ "UIInputWait", (new[] { typeof(UIInputWait) }, Hide) },
		{ "UISelectAccount.warningBox", (new[] { typeof(UISwitchWarning) }, parts =>
			{
				var warning = (UISwitchWarning)parts[0];
				warning.input.onSubmit.Add(new EventDelegate(warning, "OnInputSubmit"));	// Enter after the confirm word
				warning.acceptButton.onClick.Add(new EventDelegate(warning, "OnButtonAccept"));
				Hide(warning);
			}) },
		// the main menu's chat ticker and its button with the badge
		{ "UIMainSceneManager.chatNotice", (new[] { typeof(UIChatNotice), typeof(UIChatButton) }, parts =>
			{
				var button = (UIChatButton)parts[1];
				button.noticeCount.transform.parent = button.noticeObject.transform;	// the badge's count
			}) },
		// the main menu's festival poster: its countdown's digits and its badge's count shown with them
		{ "UIMainMode.festivalObject", (new[] { typeof(UIMainFestival) }, parts =>
			{
				var poster = (UIMainFestival)parts[0];
				var time = poster.timeCount;
				foreach (var digits in new[] { time.days, time.hours, time.minutes, time.seconds }) digits.transform.parent = time.gameObject.transform;
				poster.rewardNotice.noticeCount.transform.parent = poster.rewardNotice.gameObject.transform;
			}) },
		// the chat box: Enter in its input sends, as its send button does
		{ "UIMainPopup.chattingPrefab", (new[] { typeof(UIChatting) }, parts =>
			{
				var chat = (UIChatting)parts[0];
				Asset(chat);
				chat.input.onSubmit.Add(new EventDelegate(chat, "OnButtonSend"));
			}) },
		// the friends: a tab a list (following first), each list with a scroll view of its own, shown by its toggle
		{ "UIMainPopup.friendsPrefab", (new[] { typeof(UIFriendsPanel) }, parts => Friends((UIFriendsPanel)parts[0])) },
		{ "UIFriendFollowingList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFollowerList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFacebookList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIFriendFindList.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		// a profile: the view and its editor fade in as a whole (their widget is their own); the editor's message preview
		// is its own, the message typed and its options (toggles and sliders of scroll, blink and colour) go to it; the
		// editor's name, country and photo screens
		{ "UIMainPopup.profilePrefab", (new[] { typeof(UIUserInfoPanel) }, parts =>
			{
				var profile = ((UIUserInfoPanel)parts[0]).userProfile;
				Asset(parts[0]);
				profile.widget = profile.GetComponent<UIWidget>();
			}) },
		{ "UIUserInfoPanel.editProfilePrefab", (new[] { typeof(UIUserEditProfile) }, parts =>
			{
				var edit = (UIUserEditProfile)parts[0];
				Asset(edit);
				edit.widget = edit.GetComponent<UIWidget>();
				edit.inputMessage.onSubmit.Add(new EventDelegate(edit, "OnInputMessage"));
				edit.buttonChangeUsername.onClick.Add(new EventDelegate(edit, "OnButtonUsername"));	// a name and a country are changed once
				edit.buttonChangeCountry.onClick.Add(new EventDelegate(edit, "OnButtonNation"));
				foreach (var (toggle, handler) in new[] { (edit.toggleScrolling, "OnToggleScrolling"), (edit.toggleBlink, "OnToggleBlink"), (edit.toggleRandomColor, "OnToggleRandomColor") })
					Wire(toggle, edit, handler, 0);
				foreach (var (slider, handler) in new[] { (edit.sliderScrolling, "OnSliderScrolling"), (edit.sliderBlink, "OnSliderBlink"), (edit.sliderColorR, "OnSliderColorR"),
					(edit.sliderColorG, "OnSliderColorG"), (edit.sliderColorB, "OnSliderColorB") }) slider.onChange.Add(new EventDelegate(edit, handler));
			}) },
		{ "UIUserEditProfile.userMessage", (new[] { typeof(UIUserMessage) }, null) },
		{ "UIUserEditProfile.changeUsernamePrefab", (new[] { typeof(UIUserChangeName) }, parts =>
			{
				var change = (UIUserChangeName)parts[0];
				change.inputName.onSubmit.Add(new EventDelegate(change, "OnInputSubmit"));	// Enter with a new name enables the accept
				change.buttonAccept.onClick.Add(new EventDelegate(change, "OnButtonAccept"));
				Hide(change);
			}) },
		{ "UIUserEditProfile.changeCountryPrefab", (new[] { typeof(UIUserChangeCountry) }, parts =>
			{
				var change = (UIUserChangeCountry)parts[0];
				change.buttonAccept.onClick.Add(new EventDelegate(change, "OnButtonAccept"));	// enabled by another country
				Hide(change);
			}) },
		{ "UIUserEditProfile.changePhotoPrefab", (new[] { typeof(UIUserChangePhoto) }, Hide) },
		// the rankings: a tab a list, each list with a scroll view of its own; the region lists are their own
		{ "UIMainPopup.rankingPrefab", (new[] { typeof(UIRankingPanel) }, parts => Ranking((UIRankingPanel)parts[0])) },
		{ "UIRankingPanel.singleRegion", (new[] { typeof(UIRankingSingle) }, parts => ((UIRankingSingle)parts[0]).singleMode = UIRankingSingle.SingleMode.REGION) },
		{ "UIRankingPanel.battleRegion", (new[] { typeof(UIRankingBattle) }, parts => ((UIRankingBattle)parts[0]).battleMode = UIRankingBattle.BattleMode.REGION) },
		{ "UIRankingSingle.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIRankingBattle.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		{ "UIRankingNation.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		// a song's ranking: a tab a difficulty (its toggle named after it), each with a ranking list of its own
		{ "UIMainPopup.musicRankingPrefab", (new[] { typeof(UIMusicRanking) }, parts => MusicRanking((UIMusicRanking)parts[0])) },
		{ "UIMusicRanking.rankList", (new[] { typeof(UIRankingMusic) }, null) },
		{ "UIRankingMusic.scrollView", (new[] { typeof(UIScrollView2) }, null) },
		// the result screen holds its popup manager (a blank placeholder adds a filled one), the play's own from its first showing
		{ "UIPlaySceneManager.result", (new[] { typeof(UIResult) }, parts => parts[0].GetComponent<UIResultPopup>()) },
		{ "UIGameLoading.singlePrefab", (new[] { typeof(UISingleLoading) }, null) },
		{ "UIGameLoading.battlePrefab", (new[] { typeof(UIBattleLoading) }, null) },
		{ "UIGameLoading.missionPrefab", (new[] { typeof(UIMissionLoading) }, null) },
		{ "UIGameLoading.aiPrefab", (new[] { typeof(UIAILoading) }, null) },
		{ "UINoteManager.ShortNotePrefab", (new[] { typeof(UIShortNote) }, note => NoteFlight(note[0].transform.parent.GetComponent<UINoteManager>())) },
		{ "UINoteManager.LongNotePrefab", (new[] { typeof(UILongNote) }, null) },
		{ "UINoteManager.LinkNotePrefab", (new[] { typeof(UILinkNote) }, null) },
		{ "UINoteManager.LinkTailNotePrefab", (new[] { typeof(UILinkTail) }, null) },
		{ "UINoteManager.BombNotePrefab", (new[] { typeof(UIBombNote) }, null) },
		{ "UIPlayStatus.playToolPrefab", (new[] { typeof(UIPlayTool) }, parts => PlayTool((UIPlayTool)parts[0])) },
		// the chart tool's top-down player: a key layout a key count (their keys side by side, KeyLayout), the notes' and
		// the measure lines' prefabs, the track's values with its display (TopPlay); its options' auto and play toggles and
		// time slider (the play toggle's label its text)
		{ "XPlayNoteTrack.interfaceKey4", (new[] { typeof(XPlayInterface) }, parts => KeyLayout((XPlayInterface)parts[0], 4)) },
		{ "XPlayNoteTrack.interfaceKey5", (new[] { typeof(XPlayInterface) }, parts => KeyLayout((XPlayInterface)parts[0], 5)) },
		{ "XPlayNoteTrack.interfaceKey6", (new[] { typeof(XPlayInterface) }, parts => KeyLayout((XPlayInterface)parts[0], 6)) },
		{ "XPlayInterface.keys", (Enumerable.Repeat(typeof(XTouchKey), 6).ToArray(), null) },
		{ "XPlayNoteTrack.notePrefab", (new[] { typeof(SpriteRenderer) }, null) },
		{ "XPlayNoteTrack.longPrefab", (new[] { typeof(LineRenderer), typeof(XLineRenderer) }, null) },
		{ "XPlayNoteTrack.slidePrefab", (new[] { typeof(LineRenderer), typeof(XLineRenderer), typeof(TSlideNote) }, parts => Hide(((TSlideNote)parts[2]).effect.transform)) },
		{ "XPlayNoteTrack.tunePrefab", (new[] { typeof(LineRenderer) }, null) },
		{ "XPlayNoteTrack.userInterface", (new[] { typeof(TUserInterface) }, parts => TopPlay(parts[0].transform.parent.GetComponent<XPlayNoteTrack>())) },
		{ "XToolOption.toggleAuto", (new[] { typeof(UIToggle) }, parts =>
			{
				var option = parts[0].transform.parent.GetComponent<XToolOption>();
				Wire(option.toggleAuto = (UIToggle)parts[0], option, "OnToggleAuto", 0);
				option.labelToggle.transform.parent = NewToggle("play", option.transform, option, "OnTogglePlay", 0).transform;
				option.sliderPlayTime.onChange.Add(new EventDelegate(option, "OnSlideChange"));
			}) },
		// the play HUD's panels, each made from its prefab for the modes that show it
		{ "UIPlayStatus.singleUser", (new[] { typeof(UIPlaySingleUser) }, hud =>
			{
				var user = (UIPlaySingleUser)hud[0];
				Asset(user);
				foreach (var part in new Component[] { user.hpMode.sliderHP, user.hpMode.labelHP }) part.transform.parent = user.hpMode.gameObject.transform;	// the bars of the mode shown
				foreach (var part in new Component[] { user.mpMode.sliderHP, user.mpMode.sliderMP, user.mpMode.labelHP }) part.transform.parent = user.mpMode.gameObject.transform;
				foreach (var slider in new[] { user.mpMode.sliderHP, user.mpMode.sliderMP })	// each bar its own
					slider.progessHP = UnityEngine.Object.Instantiate(slider.progessHP.gameObject, slider.transform).GetComponent<SpriteProgress>();
			}) },
		{ "UIPlayStatus.battleUser", (new[] { typeof(UIPlayBattleUser) }, hud => Asset(hud[0])) },
		{ "UIPlayStatus.missionInfo", (new[] { typeof(UIPlayMission) }, hud => Asset(hud[0])) },
		{ "UIPlayStatus.contestInfo", (new[] { typeof(UIPlayContest) }, hud => Asset(hud[0])) },
		{ "UIPlayStatus.replayInfo", (new[] { typeof(UIPlayReplayInfo) }, hud => Asset(hud[0])) },
		{ "UIPlayStatus.previewInfo", (new[] { typeof(UIPlayPreviewTime) }, hud => Asset(hud[0])) },
		{ "UIPlayStatus.aiUser", (new[] { typeof(UIPlayAIUser) }, hud => Asset(hud[0])) },
		// a mode's help: its pages shown one at a time, each hidden until its turn (the art is not here: blank pages)
		{ "UIGameHelp.gameWidget", (new[] { typeof(UIWidget), typeof(UIWidget), typeof(UIWidget) }, Hide) },
		{ "UIBattleMode.historyPrefab", (new[] { typeof(UIBattleHistory) }, null) },
		// the battle screen: its grade opens the grade info, the friendly battle lists the followers; a locked arena's box
		// holds its conditions and tells them
		{ "UIMainSceneManager.battleModePrefab", (new[] { typeof(UIBattleMode) }, parts =>
			{
				var mode = (UIBattleMode)parts[0];
				Asset(mode);
				mode.userInfo.userGrade.gameObject.AddComponent<UIBattleGradeButton>();
				var box = mode.battleArena.lockMsgBox;
				foreach (var part in new Component[] { box.labelArena, box.arenaPass.transform, box.arenaNoPass.transform, box.labelClear, box.clearPass.transform,
					box.clearNoPass.transform }) part.transform.parent = box.msgbox.transform;
			}) },
		{ "UIBattleMode.friendListObject", (new[] { typeof(UIBattleFriendList) }, null) },
		// the keys of the texts that screens format (UILocalizeLabels, by index): the campaign's coupon reward, the locked
		// arena's message
		{ "UIResultCampaignReward.labels", (new[] { typeof(UILocalizeLabels) }, parts => ((UILocalizeLabels)parts[0]).keys = new[] { "fmt_campaign_reward" }) },
		{ "UIBattleArena.labels", (new[] { typeof(UILocalizeLabels) }, parts => ((UILocalizeLabels)parts[0]).keys = new[] { "fmt_arena_lock" }) },
		// a mission stage's panel: each objective's text shown with its part, the texts' keys by condition
		{ "UIMissionList.missionPlay", (new[] { typeof(UIMissionPlay) }, parts =>
			{
				var c = ((UIMissionPlay)parts[0]).condition;
				foreach (var (text, part) in new[] { (c.score, c.scoreObject), (c.maxCombo, c.maxComboObject), (c.allCombo, c.allComboObject), (c.missCount, c.missObject),
					(c.speed, c.speedObject), (c.health, c.healthObject), (c.justGreat, c.justGreatObject), (c.survival, c.npcObject) }) text.transform.parent = part.transform;
				c.labels.keys = new[] { "fmt_mission_score", "fmt_mission_max_combo", "label_mission_all_combo", "fmt_mission_miss_count", "fmt_mission_speed",
					"fmt_mission_health", "label_mission_just_great", "label_mission_survival" };
			}) },
		// the player's stone buttons (each shown when a stone is set on it) and the skill effects, one for each attribute
		// (an active skill's particles play as it is shown)
		{ "UIPlayStatus.stoneInfo", (new[] { typeof(UIPlayStone) }, stone => Asset(stone[0])) },
		{ "UIPlayStone.skillButton", (Enumerable.Repeat(typeof(UIPlayStoneButton), 3).ToArray(), Hide) },
		{ "UISkillFX.primaryFX", (new[] { typeof(UISkillFXHeal), typeof(UISkillFXShield), typeof(UISkillFXDispel), typeof(UISkillFXMeteor),
			typeof(UISkillFXBlizzard), typeof(UISkillFXBomb), typeof(UISkillFXThunder), typeof(UISkillFXPoison), typeof(UISkillFXQuake),
			typeof(UISkillFXCloud), typeof(UISkillFXFlash), typeof(UISkillFXSpeed), typeof(UISkillFXSilence), typeof(UISkillFXFriendly) },
			fx => { foreach (var f in fx) { f.transform.parent.GetComponent<UISkillFX>().primaryFX.First(r => r.prefab == f.gameObject).attr = ((UISkillFXBase)f).primaryAttr; PlayOnAwake(f); f.gameObject.SetActive(false); } }) },
		{ "UISkillFX.secondaryFX", (new[] { typeof(UISkillFXDisease), typeof(UISkillFXFast), typeof(UISkillFXManaBurn), typeof(UISkillFXPassiveBarrier),
			typeof(UISkillFXPassiveCapsule), typeof(UISkillFXRegenHP), typeof(UISkillFXRegenMP), typeof(UISkillFXSlow), typeof(UISkillFXVampire) },
			fx => { foreach (var f in fx) { f.transform.parent.GetComponent<UISkillFX>().secondaryFX.First(r => r.prefab == f.gameObject).attr = ((UISkillFXBase)f).secondaryAttr; f.gameObject.SetActive(false); } }) },
		// the song's rankers beside the player: the player and up to three rankers
		{ "UIPlayStatus.rankerInfo", (new[] { typeof(UIPlayRanker) }, ranker => Asset(ranker[0])) },
		{ "UIPlayRanker.userList", (Enumerable.Repeat(typeof(UIPlayRankerUser), 4).ToArray(), users => { foreach (UIPlayRankerUser u in users) RankerParts(u); }) },
		// the tutorial's texts over its song (time and seconds shown, a localized label each), each shown when its time comes
		{ "UITutorialManager.tutorialItems", (Enumerable.Repeat(typeof(UITutorialItem), 5).ToArray(), items =>
			{
				float[] times = { 0.5f, 2f, 3.5f, 5.5f, 8f }, durations = { 1.5f, 1.5f, 2f, 2.5f, 3f };
				for (int i = 0; i < items.Length; i++)
				{
					var item = (UITutorialItem)items[i];
					(item.showTime, item.duration) = (times[i], durations[i]);
					item.labelText.gameObject.AddComponent<UILocalize>().key = "tutorial_" + (i + 1);
					item.gameObject.SetActive(false);
				}
			}) },
		// the battle screen's three stone slots
		{ "UIBattleMode.stoneSlot", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// a battle result's stones of each player, a tap shows a stone's info
		{ "UIResultBattleComplete.stones", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		{ "UIResultBattleStop.stones", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// a battle result: the complete and the stopped one hidden until opened (a play ends in one); its rank and BP in their box
		{ "UIResultBattle.resultComplete", (new[] { typeof(UIResultBattleComplete) }, parts =>
			{
				var status = ((UIResultBattleComplete)parts[0]).userStatus;
				status.userRanking.transform.parent = status.gameObject.transform;
				status.userPoint.transform.parent = status.gameObject.transform;
				Hide(parts);
			}) },
		{ "UIResultBattle.resultStop", (new[] { typeof(UIResultBattleStop) }, parts =>
			{
				var status = ((UIResultBattleStop)parts[0]).userStatus;
				status.userRanking.transform.parent = status.gameObject.transform;
				status.userPoint.transform.parent = status.gameObject.transform;
				Hide(parts);
			}) },
		// the six touch buttons of the decide ring, KEY_1 to KEY_6
		{ "UIDecideRing.decideTouches", (Enumerable.Repeat(typeof(UIDecideTouch), 6).ToArray(),
			touches => { for (int i = 0; i < touches.Length; i++) ((UIDecideTouch)touches[i]).noteKey = (PriveRen.NoteKeyType)(i + 1); }) },
		// the shop: a tab a list, each with its scroll view, shown by its toggle; the stone tab lists all stones first
		{ "UIMainPopup.shopPrefab", (new[] { typeof(UIShopPanel) }, parts => Shop((UIShopPanel)parts[0])) },
		// a package's goods named by their kind (UIShopPackageItem.Goods)
		{ "UIShopPackageItem.labels", (new[] { typeof(UILocalizeLabels) }, parts => ((UILocalizeLabels)parts[0]).keys =
			new[] { "label_goods_crystal", "label_goods_gold", "label_goods_diamond", "label_goods_easy", "label_goods_normal", "label_goods_hard", "label_goods_extreme" }) },
		// the stone inventory: five slots a line, filtered by four toggles; a slot is picked by its toggle; the refine panel,
		// its progress hidden until opened; the boxes' texts
		{ "UIMainPopup.inventoryPrefab", (new[] { typeof(UIStoneInven) }, parts =>
			{
				var inven = (UIStoneInven)parts[0];
				Asset(inven);
				var refine = inven.stoneRefine;
				Hide(refine);
				refine.refineProgress.gameObject.SetActive(false);
				foreach (var (box, key) in new[] { (inven.msgboxRequestStoneDestroy, "msg_stone_destroy"), (inven.msgboxRequestItemDestroy, "msg_stone_destroy"),
					(refine.msgboxRefineComplete, "msg_stone_refined"), (refine.msgboxRefineError, "msg_stone_refine_error"), (refine.msgboxNotEnoughGold, "msg_not_enough_gold"),
					(refine.msgboxRequestReset, "msg_stone_reset"), (refine.msgboxRequestRefine, "msg_stone_refine_gold") }) Say(box, key);
				inven.itemGrid.maxPerLine = 5;
				foreach (var filter in new[] { "OnToggleAll", "OnToggleSelf", "OnToggleDamage", "OnToggleDisturb" }) NewToggle(filter, inven.transform, inven, filter, 2);
			}) },
		// a stone's info, in the inventory and alone
		{ "UIStoneInvenInfo.attrInfo", (new[] { typeof(UIStoneInfoAttribute) }, StoneAttributes) },
		{ "UIStoneInfo.attrInfo", (new[] { typeof(UIStoneInfoAttribute) }, StoneAttributes) },
		{ "UIStoneInven.itemPrefab", (new[] { typeof(UIStoneInvenSlot) }, parts =>
			{
				Asset(parts[0]);
				Wire(((UIStoneInvenSlot)parts[0]).toggle, (UIStoneInvenSlot)parts[0], "OnToggle", 3);
			}) },
		// the daily reward's five steps
		{ "UIMainPopup.dailyPrefab", (new[] { typeof(UIDailyReward) }.Concat(Enumerable.Repeat(typeof(UIDailyRewardItem), 5)).ToArray(), parts =>
			{
				Asset(parts[0]);
				for (int i = 1; i < parts.Length; i++) ((UIDailyRewardItem)parts[i]).dailyStep = i;
			}) },
		// the options, their parts that their buttons show, and the language list: an item a language, named after it
		{ "UIMainPopup.optionsPrefab", (new[] { typeof(UIGameOptions) }, parts =>
			{
				var options = (UIGameOptions)parts[0];
				Asset(options);
				Hide(options.newsList, options.newsList.newsContents);
				options.newsList.newsContents.transform.parent = options.transform;	// shown when the list closes
			}) },
		// the play options: show rankers and speed lock, a toggle each
		{ "UIMainPopup.playModePrefab", (new[] { typeof(UIPlayMode) }, parts =>
			{
				var mode = (UIPlayMode)parts[0];
				Asset(mode);
				Wire(mode.toggleShowRanker, mode, "OnToggleShowRanker", 0);
				Wire(mode.toggleSpeedLock, mode, "OnToggleSpeedLock", 0);
			}) },
		// the game settings: vibration and push alerts, each a pair of on and off toggles, the one on marked
		{ "UIGameOptions.gameSettings", (new[] { typeof(UISettingGameOption) }, parts =>
			{
				var settings = (UISettingGameOption)parts[0];
				Hide(settings, settings.musicDownload);
				OnOff(settings.Vibration, "Vibration", 10);
				OnOff(settings.PushAlram, "PushAlram", 11);
			}) },
		// the redeem code: its two halves and accept (enabled by four characters in each) shown while redeeming is allowed
		{ "UIGameOptions.redeemObject", (new[] { typeof(UISettingRedeem) }, parts =>
			{
				var redeem = (UISettingRedeem)parts[0];
				var input = redeem.enableObject;
				foreach (var half in new[] { input.inputCoupon1, input.inputCoupon2 })
				{
					half.onChange.Add(new EventDelegate(redeem, "OnInputChange"));
					half.onSubmit.Add(new EventDelegate(redeem, "OnInputSubmit"));
				}
				input.acceptButton.onClick.Add(new EventDelegate(redeem, "OnButtonAccept"));
				foreach (var part in new Component[] { input.inputCoupon1, input.inputCoupon2, input.acceptButton }) part.transform.parent = input.gameObject.transform;
				redeem.disableObject.labelTime.transform.parent = redeem.disableObject.gameObject.transform;
				Hide(redeem);
			}) },
		{ "UIGameOptions.languagePrefab", (new[] { typeof(UISettingLanguage) }, parts => Languages((UISettingLanguage)parts[0])) },
		{ "UICreateAccount.selectLanguagePrefab", (new[] { typeof(UISettingLanguage) }, parts => Languages((UISettingLanguage)parts[0])) },
		{ "UIMainPopup.visOptionPrefab", (new[] { typeof(UISettingVisualizer) }, parts => Visualizer((UISettingVisualizer)parts[0])) },
		{ "UISettingVisualizer.sliderGlow", (new[] { typeof(UISlider) }, null) },
		{ "UISettingVisualizer.sliderBlur", (new[] { typeof(UISlider) }, null) },
		{ "UISettingVisualizer.sliderBrightness", (new[] { typeof(UISlider) }, null) },
		// the song lists centre the item tapped: NGUI's UICenterOnChild on the grid of their scroll view (the single mode's
		// list runs top to bottom; the campaign's row is its mode's grid); the mission's chapters and stages each scroll
		{ "UIMainSceneManager.singleModePrefab", (new[] { typeof(UISingleMode) }, parts =>
			{
				var list = ((UISingleMode)parts[0]).musicList.scrollView;
				list.movement = UIScrollView.Movement.Vertical;
				list.itemGrid.arrangement = UIGrid.Arrangement.Vertical;
				list.itemGrid.transform.localPosition = new Vector3(0f, 2 * list.itemGrid.cellHeight, 0f);	// two songs above the centre
				list.itemGrid.gameObject.AddComponent<UICenterOnChild>();
				Wire(((UISingleMode)parts[0]).musicInfo.toggleMusicLike, (UISingleMode)parts[0], "OnToggleFavorite", 0);
				Asset(parts[0]);
			}) },
		// a song of the list, picked for unlocking by its toggle; the unlock mode's toggle picks them all
		{ "UICurveScrollView.itemPrefab", (new[] { typeof(UISingleMusicListItem) }, parts =>
			{
				Asset(parts[0]);
				Wire(((UISingleMusicListItem)parts[0]).buySelectToggle, (UISingleMusicListItem)parts[0], "OnToggleUnlockSelect", 0);
			}) },
		{ "UISingleMusicList.unlockModePrefab", (new[] { typeof(UISingleUnlockMode) }, parts =>
			{
				var mode = (UISingleUnlockMode)parts[0];
				Asset(mode);
				Wire(mode.toggleAll, mode, "OnToggleAll", 0);
				mode.unlockButton.onClick.Add(new EventDelegate(mode, "OnButtonUnlock"));	// enabled by songs selected that the coupons pay
				foreach (var part in new Component[] { mode.unlockMsgBox.labelCoupon, mode.unlockMsgBox.spriteCoupon, mode.unlockMsgBox.labelCouponCount })
					part.transform.parent = mode.unlockMsgBox.msgbox.transform;	// the confirm box's coupon and cost
			}) },
		{ "UIMainSceneManager.campaignModePrefab", (new[] { typeof(UICampaignMode) }, parts =>
			{
				var mode = (UICampaignMode)parts[0];
				mode.itemGrid.transform.parent = mode.scrollView.transform;
				mode.scrollView.itemGrid = mode.itemGrid;
				mode.centerOnChild = mode.itemGrid.gameObject.AddComponent<UICenterOnChild>();
				mode.levelPanel.gameObject.SetActive(false);	// the level list, opened by its button
				Asset(parts[0]);
			}) },
		// the challenge's song choice, opened by its button: a toggle a difficulty lists its songs
		{ "UIChallengeRequest.selectMusic", (new[] { typeof(UIChallengeSelectMusic) }, parts =>
			{
				var select = (UIChallengeSelectMusic)parts[0];
				Hide(select);
				select.toggleMode = new[] { "EASY", "NORMAL", "HARD", "EXTREME", "ANOTHER" }.Zip(new[] { "OnToggleEasy", "OnToggleNormal", "OnToggleHard",
					"OnToggleExtra", "OnToggleAnother" }, (mode, handler) => NewToggle(mode, select.transform, select, handler, 15)).ToArray();
			}) },
		// the festival: its screens and popups hidden until the code opens one; each screen's diamond count its own
		{ "UIMainSceneManager.festivalModePrefab", (new[] { typeof(UIFestivalMode) }, parts =>
			{
				var mode = (UIFestivalMode)parts[0];
				Hide(mode.festivalComing, mode.festivalLobby, mode.festivalResult, mode.contestRewardList, mode.festivalRanking, mode.festivalMission, mode.festivalShop);
				Asset(mode);
			}) },
		// the festival shop: a tab a list (songs first), each list's grid and bar in it; the confirm boxes' parts in them, the
		// other boxes' texts
		{ "UIFestivalMode.festivalShop", (new[] { typeof(UIFestivalShop) }, parts =>
			{
				var shop = (UIFestivalShop)parts[0];
				foreach (var list in new[] { shop.musicShop, shop.stoneShop, shop.couponShop })
					(list.itemGrid.transform.parent, list.scrollBar.transform.parent) = (list.gameObject.transform, list.gameObject.transform);
				Tab(shop, 16, shop.musicShop.gameObject, "OnToggleMusic").startsActive = true;
				Tab(shop, 16, shop.stoneShop.gameObject, "OnToggleStone");
				Tab(shop, 16, shop.couponShop.gameObject, "OnToggleCoupon");
				Tab(shop, 16, shop.diamondShop, "OnToggleDiamond");
				InBox(shop.musicInfo, shop.musicInfo.msgbox);
				InBox(shop.msgboxPurchaseCoupon, shop.msgboxPurchaseCoupon.msgbox);
				foreach (var (box, key) in new[] { (shop.msgboxPurchaseComplete, "msg_purchase_complete"), (shop.msgboxNotEnoughDiamond, "msg_not_enough_diamond"),
					(shop.msgboxPurchaseError, "msg_purchase_error") }) Say(box, key);
			}) },
		// a contest's box when it closes
		{ "UIConcoursMode.msgboxClosing", Box("msg_contest_closing") },
		// the exit box of the back key
		{ "UILoginSceneManager.msgboxExit", Box("msg_exit") },
		{ "UIMainSceneManager.msgboxExit", Box("msg_exit") },
		{ "UIConcoursPlay.closingBox", Box("msg_contest_closing") },
		// a concours stage's play panel (from the days and from a result): its retry box's OK, enabled by the retry's gold
		{ "UIConcoursMode.playPrefab", (new[] { typeof(UIConcoursPlay) }, RetryBox) },
		{ "UIResultContest.concoursPrefab", (new[] { typeof(UIConcoursPlay) }, RetryBox) },
		{ "UISurvivalPlay.closingBox", Box("msg_contest_closing") },
		{ "UIFestivalComing.labelDiamond", (new[] { typeof(UIIntEffect) }, null) },
		{ "UIFestivalLobby.labelPoint", (new[] { typeof(UIIntEffect) }, null) },
		{ "UIFestivalResult.labelDiamond", (new[] { typeof(UIIntEffect) }, null) },
		// the festival's screens and survival map each open and close by a tween player of their own
		{ "UIFestivalComing.tweenPlayer", (new[] { typeof(STweenPlayer) }, null) },
		{ "UIFestivalLobby.tweenPlayer", (new[] { typeof(STweenPlayer) }, null) },
		{ "UIFestivalResult.tweenPlayer", (new[] { typeof(STweenPlayer) }, null) },
		{ "UISurvivalMode.tweenPlayer", (new[] { typeof(STweenPlayer) }, null) },
		// the survival map: its path's points from the top (a start and a point a stage), and the play panel's three stone slots
		{ "UISurvivalMode.stageList", (new[] { typeof(UISurvivalStageList) }, parts =>
			{
				var list = (UISurvivalStageList)parts[0];
				list.pointTR = Enumerable.Range(0, 11).Select(i => new GameObject("point" + i).transform).ToArray();
				for (int i = 0; i < list.pointTR.Length; i++) (list.pointTR[i].parent, list.pointTR[i].localPosition) = (list.transform, new Vector3(0f, -100f * i, 0f));	// stage 1 on top
			}) },
		{ "UISurvivalPlay.stoneSlot", (Enumerable.Repeat(typeof(UIStone), 3).ToArray(), null) },
		// the top three players of a song and of a contest's stage, each with parts of their own
		{ "UISingleMusicInfo.musicRanker", (Enumerable.Repeat(typeof(UISingleMusicInfo.TopRanker), 3).ToArray(), null) },
		{ "UISurvivalPlay.ranker", (Enumerable.Repeat(typeof(UISurvivalPlay.Ranker), 3).ToArray(), null) },
		{ "UIConcoursStageInfo.uiRanker", (Enumerable.Repeat(typeof(UIConcoursStageInfo.UIRanker), 3).ToArray(), null) },
		// the concours days: pages on the grid of its scroll view, centred as the campaign's list; a page holds six stages
		{ "UIFestivalMode.concoursPrefab", (new[] { typeof(UIConcoursMode) }, parts =>
			{
				var mode = (UIConcoursMode)parts[0];
				mode.itemGrid.transform.parent = mode.scrollView.transform;
				mode.centerOnChild = mode.itemGrid.gameObject.AddComponent<UIConcoursOnCenter>();
				Asset(mode);
			}) },
		{ "UIConcoursStep.stage", (Enumerable.Repeat(typeof(UIConcoursStage), 6).ToArray(), null) },
		{ "UIMainPopup.missionPrefab", (new[] { typeof(UIMissionPanel) }, parts =>
			{
				var list = ((UIMissionPanel)parts[0]).missionList;
				list.scrollView = NGUITools.AddChild(list.gameObject, list.scrollView.itemPrefab).GetComponent<UIScrollView2>();
				Asset(parts[0]);
			}) },
	};

	// A prefab is no part of the scene: it waits as it is under an inactive holder, and is cloned where the code opens it.
	static Transform s_prefabs;

	static void Asset(Component prefab)
	{
		if (s_prefabs == null)
		{
			s_prefabs = new GameObject("prefabs").transform;
			s_prefabs.gameObject.SetActive(false);
		}
		prefab.transform.parent = s_prefabs;
	}

	// Parts of a screen that are hidden until the code shows them.
	static void Hide(params Component[] parts)
	{
		foreach (var part in parts) part.gameObject.SetActive(false);
	}

	// The toggle calls the handler of its owner when it changes; toggles of one group (not 0) turn each other off.
	static UIToggle Wire(UIToggle toggle, MonoBehaviour owner, string handler, int group)
	{
		toggle.group = group;
		toggle.onChange.Add(new EventDelegate(owner, handler));
		return toggle;
	}

	// An on and an off toggle of one group, each marked by a label of the option's name that shows while it is on.
	static void OnOff(UISettingGameOption.ToggleOption option, string name, int group)
	{
		foreach (var (toggle, text) in new[] { (option.toggleOn, "ON"), (option.toggleOff, "OFF") })
		{
			var mark = new GameObject(name).AddComponent<UILabel>();
			(mark.text, mark.transform.parent) = (text, toggle.transform);
			(toggle.group, toggle.activeSprite) = (group, mark);
		}
	}

	static UIToggle NewToggle(string name, Transform parent, MonoBehaviour owner, string handler, int group)
	{
		var item = new GameObject(name);
		item.transform.parent = parent;
		return Wire(item.AddComponent<UIToggle>(), owner, handler, group);
	}

	static void Shop(UIShopPanel shop)
	{
		Asset(shop);
		var crystals = ShopTab<UIShopCrystal>(shop, shop.crystalList, shop.toggleCrystal, "OnToggleCrystal", (tab, view) => tab.scrollView = view);
		var gold = ShopTab<UIShopGold>(shop, shop.goldList, shop.toggleGold, "OnToggleGold", (tab, view) => tab.scrollView = view);
		var stone = ShopTab<UIShopStone>(shop, shop.stoneList, shop.toggleStone, "OnToggleStone", (tab, view) => tab.scrollView = view);
		foreach (var filter in new[] { "OnToggleAll", "OnToggleSelf", "OnToggleDamage", "OnToggleDisturb" }) NewToggle(filter, stone.transform, stone, filter, 4).startsActive = filter == "OnToggleAll";
		var coupons = ShopTab<UIShopCoupon>(shop, shop.couponList, shop.toggleCoupon, "OnToggleCoupon", (tab, view) => tab.scrollView = view);
		InBox(crystals.purchaseBox, crystals.purchaseBox.msgbox);
		InBox(gold.purchaseBox, gold.purchaseBox.msgbox);
		InBox(coupons.purchaseBox, coupons.purchaseBox.msgbox);
		crystals.packagePurchase.transform.parent = shop.transform;	// the tabs' one package box, over the lists
		Hide(crystals.packagePurchase);
		Say(shop.msgboxNotEnoughCrystal, "msg_not_enough_crystal");
		Say(shop.msgboxNotEnoughGold, "msg_not_enough_gold");
	}

	// A stone's attributes: the refine count, mana cost and cooldown named (labels 5, 1, 2); an attribute's icon and text
	// shown with its row.
	static void StoneAttributes(Component[] parts)
	{
		var info = (UIStoneInfoAttribute)parts[0];
		info.localLabels.keys = new[] { null, "label_stone_mana", "label_stone_cooldown", null, null, "label_stone_refine" };
		foreach (var row in info.activeInfo.Concat(info.passiveInfo))
		{
			foreach (var name in new[] { "sprite", "label" })
				((Component)typeof(UIStoneInfoAttribute.AttributeInfo).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(row)).transform.parent = row.gameObject.transform;
		}
	}

	// A confirm box's parts (the settings beside its box: what is bought, its price) inside the box.
	static void InBox(object settings, UIMessageBox box)
	{
		foreach (var field in settings.GetType().GetFields())
		{
			object part = field.GetValue(settings);
			if (part is Component c && c != box) c.transform.parent = box.transform;
			else if (field.FieldType.IsValueType) InBox(part, box);	// a struct of parts (a coupon's icon, count, table)
		}
	}

	static void RetryBox(Component[] parts)
	{
		var retry = ((UIConcoursPlay)parts[0]).retryMsgBox;
		InBox(retry, retry.msgbox);
		retry.button.onClick.Add(new EventDelegate(retry.msgbox, "OnButtonOK"));
	}

	// A box's text: its message label localized.
	static void Say(UIMessageBox box, string key)
	{
		box.labelMessage.gameObject.AddComponent<UILocalize>().key = key;
	}

	static T ShopTab<T>(UIShopPanel shop, GameObject list, UIToggle toggle, string handler, Action<T, UIScrollView2> setView) where T : Component
	{
		Tab(shop, 1, list, handler, toggle);
		var view = list.GetComponent<UIScrollView2>();
		var tab = list.GetComponent<T>();
		setView(tab, view);
		return tab;
	}

	static void Languages(UISettingLanguage panel)
	{
		Asset(panel);
		var list = new GameObject("languageList").transform;
		list.parent = panel.transform;
		foreach (var language in new[] { "English", "Russian" })	// the languages the code names (Russian layouts); one without text is off
		{
			var item = NewToggle(language, list, panel, "OnToggleLanguage", 5).gameObject;
			item.AddComponent<UIButton>();
			item.AddComponent<UILabel>().text = language;
		}
		panel.languageList = new[] { list };
	}

	static void Visualizer(UISettingVisualizer panel)
	{
		Asset(panel);
		Wire(panel.toggleSet1, panel, "OnToggleSet1", 6);
		Wire(panel.toggleSet2, panel, "OnToggleSet2", 6);
		Wire(panel.toggleSet3, panel, "OnToggleSet3", 6);
		Wire(panel.toggleUser, panel, "OnToggleSet4", 6);
		Wire(panel.toggleVis, panel, "OnToggleVisualization", 0);
		Wire(panel.toggleGlow, panel, "OnToggleGlowShader", 0);
		panel.sliderGlow.onChange.Add(new EventDelegate(panel, "OnSliderGlow"));
		panel.sliderBlur.onChange.Add(new EventDelegate(panel, "OnSliderBlur"));
		panel.sliderBrightness.onChange.Add(new EventDelegate(panel, "OnSliderBrightness"));
	}

	// The chart tool's panel: a toggle for auto beside the one that shows its contents, the play's time and speed and the
	// sync's and the visualizer's parts, each shown by a toggle of its own; each toggle and slider calls its handler
	static void PlayTool(UIPlayTool tool)
	{
		Transform contents = tool.contents.transform, vis = tool.visObject.transform, sync = tool.syncObject.transform;
		foreach (var part in new Component[] { tool.uiTimeLabel, tool.uiSpeedLabel, tool.uiTimeSlider, tool.uiSpeedSlider, tool.uiPlayButton,
			tool.uiStopButton, vis, sync }) part.transform.parent = contents;
		foreach (var part in new Component[] { tool.uiSyncLabel, tool.uiSyncSlider1, tool.uiSyncSlider2, tool.uiSyncSlider3 }) part.transform.parent = sync;
		foreach (var part in new Component[] { tool.visGlow, tool.visBlur, tool.visBrightness, tool.visToggle }) part.transform.parent = vis;
		Hide(vis, sync);
		Wire(tool.uiToggleShow, tool, "OnEnableToggle", 0);
		Wire(tool.visToggle, tool, "OnToggleVisualizer", 0);
		NewToggle("auto", tool.transform, tool, "OnToggleAuto", 0);
		foreach (var handler in new[] { "OnToggleVis", "OnToggleSync" }) NewToggle(handler, contents, tool, handler, 0);
		foreach (var (slider, handler) in new[] { (tool.uiTimeSlider, "OnSliderTimeChange"), (tool.uiSpeedSlider, "OnSliderSpeedChange"),
			(tool.uiSyncSlider1, "OnSliderSyncChange"), (tool.uiSyncSlider2, "OnSliderSyncChange"), (tool.uiSyncSlider3, "OnSliderSyncChange"),
			(tool.visGlow, "OnSliderGlow"), (tool.visBlur, "OnSliderBlur"), (tool.visBrightness, "OnSliderBrightness") })
			slider.onChange.Add(new EventDelegate(tool, handler));
	}

	// The top-down player's keys of a layout: the first count of the prefab's, a key wide each, centred at the track's foot,
	// each its note key; a key's decide effect hidden until a note is judged on it.
	static void KeyLayout(XPlayInterface layout, int count)
	{
		foreach (var key in layout.keys.Skip(count)) UnityEngine.Object.DestroyImmediate(key.gameObject);
		layout.keys = layout.keys.Take(count).ToArray();
		for (int i = 0; i < count; i++)
		{
			(layout.keys[i].noteKey, layout.keys[i].transform.localPosition) = (i, new Vector3(i - (count - 1) / 2f, 0f, 0f));
			Hide(layout.keys[i].decideParticle.transform);
		}
	}

	// The top-down track: ten units long at the first speed; a note is judged by its distance from the keys, within a
	// judgement's time window at a song of 120 beats a minute (NoteSettings.DecideTime); each key layout turns the screen's
	// touches into its keys' (a key's collider, the track's camera).
	static void TopPlay(XPlayNoteTrack track)
	{
		(track.size, track.speed) = (10f, 1f);
		var rate = track.decideRate;
		(rate.great, rate.cool, rate.good, rate.bad) = (0.3f, 0.5f, 0.7f, 1f);
		foreach (var layout in new[] { track.interfaceKey4, track.interfaceKey5, track.interfaceKey6 })
		{
			var touches = layout.gameObject.AddComponent<XTouchDispatcher>();	// the screen's touches to the layout's keys
			(touches.rayCastCamera, touches.keyCollider) = (track.mainCamera, layout.keys.Select(key => key.gameObject.AddComponent<Collider>()).ToArray());
		}
	}

	// The notes fly from the ring's start to its keys (z 0) evenly in time, z counting down the flight; a touch before a
	// note's time is judged by the note's z: the ring lays its decide distances (ExecutePosition) at the ratios of the
	// flight where a note is each judgement's time window before its time at the first speed.
	static void NoteFlight(UINoteManager notes)
	{
		UIDecideRing ring = notes.decideRing;
		notes.noteOption.animationCurve = ring.decideDistance.noteCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
		ring.startObject.localPosition = new Vector3(0f, 0f, ring.noteDistance);
		float flight = PriveRen.SpeedModeExtensions.ToFloat(PriveRen.GameOption.Default.speed);
		var decide = ring.decideDistance;
		foreach (var (at, window) in new[] { (decide.great, PriveRen.NoteSettings.DecideTime.great), (decide.cool, PriveRen.NoteSettings.DecideTime.cool),
			(decide.good, PriveRen.NoteSettings.DecideTime.good), (decide.bad, PriveRen.NoteSettings.DecideTime.bad) }) at.ratio = 1f - window / flight;
		ring.ExecutePosition();
	}

	static void PlayOnAwake(Component fx)
	{
		foreach (var system in fx.GetComponentsInChildren<ParticleSystem>(true))
		{
			var main = system.main;
			main.playOnAwake = true;
		}
	}

	// A ranker's own score, ranking and miss mark (a miss shows the mark, its tween's end the score again).
	static void RankerParts(UIPlayRankerUser user)
	{
		user.userScore = UnityEngine.Object.Instantiate(user.userScore.gameObject, user.transform).GetComponent<UISpriteScore>();
		user.userRanking = UnityEngine.Object.Instantiate(user.userRanking.gameObject, user.transform).GetComponent<UISpriteNumber>();
		user.missTweener = UnityEngine.Object.Instantiate(user.missTweener.gameObject, user.transform).GetComponent<UITweener>();
		user.missTweener.onFinished.Add(new EventDelegate(user, "OnMissTweenComplete"));
	}

	// Starts the engine stand-in with its data folder and the server's address, registers the scenes, loads LogoScene.
	public static void Start(string dataPath, string serverURL)
	{
		if (string.IsNullOrEmpty(serverURL) == false) PriveRen.GameApp.serverURL = serverURL;
		Directory.CreateDirectory(dataPath);
		Application.Configure(dataPath, FindAssets());
		foreach (var scene in scenes) EngineLoop.RegisterScene(scene.Key, scene.Value);
		foreach (var prefab in prefabs) EngineLoop.RegisterPrefab(prefab.Key, prefab.Value.parts, prefab.Value.setup);
		SpriteFonts();
		SceneManager.LoadScene("LogoScene");
		EngineLoop.Step();
	}

	// The sprite fonts of the score and number displays (a font a style, its digits blank sprites), kept for the whole run.
	static void SpriteFonts()
	{
		var fonts = new GameObject("GameObject - SpriteFont");
		fonts.SetActive(false);
		foreach (UISpriteFont.FontStyle style in Enum.GetValues(typeof(UISpriteFont.FontStyle)))
		{
			var font = fonts.AddComponent<UISpriteFont>();
			font.fontStyle = style;
			typeof(UISpriteFont).GetField("numFonts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(font,
				Enumerable.Range(0, 10).Select(i => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f))).ToArray());
		}
		UnityEngine.Object.DontDestroyOnLoad(fonts);
		fonts.SetActive(true);
	}

	public static string FindAssets()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			var assets = Path.Combine(dir.FullName, "assets");
			if (Directory.Exists(Path.Combine(assets, "Resources"))) return assets;
		}
		return Path.Combine(Directory.GetCurrentDirectory(), "assets");
	}

	// One command a line: call <Type>[#n].<Method> [args], drag <Type> <x,y>, touch <finger> <Type>[#n], lift <finger>,
	// cc <line>, type <text>, labels, wait <seconds>, pause, resume, back, quit. Returns false at the app's end: quit, or
	// the game's Application.Quit.
	public static bool Execute(string line, TextWriter output)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
		case "quit":
			break;
		case "pause":	// the player leaves the app (home button) and looks at the phone's notifications
			EngineLoop.SendApplicationPause(true);
			Notifications(output);
			break;
		case "resume":	// and comes back
			EngineLoop.SendApplicationPause(false);
			break;
		case "back":	// the phone's back key (Android's KeyCode.Escape): down in one frame, up in the next
			Input.PressKey(KeyCode.Escape);
			EngineLoop.Step();
			EngineLoop.Step();
			break;
		case "wait":
			EngineLoop.Run(words.Length > 1 ? float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1f, true);
			break;
		case "type":	// the player types into the text field that has the focus (else the first empty one), and presses Enter
			var inputs = UnityEngine.Object.FindObjectsOfType<UIInput>().Where(i => i.gameObject.activeInHierarchy).ToList();
			var input = inputs.FirstOrDefault(i => i.isSelected) ?? inputs.FirstOrDefault(i => i.value == "") ?? inputs.FirstOrDefault();
			if (input == null) { output.WriteLine("no active input"); break; }
			input.value = line.Trim().Substring(4).Trim();
			UIInput.current = input;
			input.Submit();
			break;
		case "labels":
			foreach (var label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			{
				if (label.gameObject.activeInHierarchy && label.alpha > 0f && string.IsNullOrEmpty(label.text) == false)
					output.WriteLine("[{0}] {1}", label.name, label.text);
			}
			break;
		case "call":
			Call(words.Skip(1).ToArray(), output);
			EngineLoop.Step();
			break;
		case "touch":	// finger n put on the screen over the shown object, or moved there while held (the screen shows the world one to one)
			var over = words.Length == 3 ? Shown(words[2], out _, out _) : null;
			if (over == null) { output.WriteLine("usage: touch <finger> <Type>[#n], over one shown"); break; }
			Input.Finger(int.Parse(words[1]), over.transform.position);
			EngineLoop.Step();
			break;
		case "lift":	// and lifted: the touch ends in one frame and is gone in the next
			Input.LiftFinger(words.Length == 2 ? int.Parse(words[1]) : 0);
			EngineLoop.Step();
			EngineLoop.Step();
			break;
		case "drag":	// a finger pressed on it, moved by x,y and lifted
			Drag(words.Skip(1).ToArray(), output);
			EngineLoop.Step();
			break;
		case "cc":	// a line typed into the game's developer console; its handler's output (also a later one) is printed
			PriveRen.CC.Execute(line.Trim().Substring(2).Trim(), output.WriteLine);
			EngineLoop.Step();
			break;
		default:
			output.WriteLine("unknown command: " + words[0]);
			break;
		}
		if (words[0] != "quit" && Application.quitRequested == false) return true;
		// the app's end (quit, or the game's Application.Quit): OnApplicationQuit as Unity sends it; the local notifications
		// it schedules are printed
		EngineLoop.SendApplicationQuit();
		Notifications(output);
		return false;
	}

	static void Notifications(TextWriter output)
	{
		foreach (var note in Prime31.EtceteraAndroid.scheduledNotifications)
			output.WriteLine("[notification in {0} s] {1}: {2}", note.secondsFromNow, note.title, note.subtitle);
	}

	static void Call(string[] words, TextWriter output)
	{
		int dot = words.Length > 0 ? words[0].LastIndexOf('.') : -1;
		if (dot < 0) { output.WriteLine("usage: call <Type>.<Method> [args]"); return; }
		string methodName = words[0].Substring(dot + 1);
		var target = Shown(words[0].Substring(0, dot), out Type type, out string typeName);
		if (type == null) { output.WriteLine("no type " + typeName); return; }
		var args = words.Skip(1).ToArray();
		bool Wired(Behaviour control, List<EventDelegate> onChange) =>
			control.isActiveAndEnabled && target != null && onChange.Any(d => d.target == target && d.methodName == methodName);
		// a touch on the toggle wired to it or held by its field of that name (an on/off pair), the one of that name when a
		// name is given
		object held = target == null ? null : type.GetField(methodName)?.GetValue(target);
		bool Held(UIToggle t) => held != null && (held == (object)t || held.GetType().GetFields().Any(f => f.GetValue(held) == (object)t));
		var toggle = UnityEngine.Object.FindObjectsOfType<UIToggle>().FirstOrDefault(t => (Wired(t, t.onChange) || (t.isActiveAndEnabled && Held(t))) &&
			(args.Length == 0 || t.name == args[0]));
		if (toggle != null)
		{
			var button = toggle.gameObject.GetComponents<UIButton>().FirstOrDefault();
			if (button != null) button.Click(); else toggle.SendMessage("OnClick");
			return;
		}
		// a touch on the button wired to it: a disabled one takes none
		var pressed = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => Wired(b, b.onClick));
		if (pressed != null && args.Length == 0)
		{
			if (pressed.isEnabled) pressed.Click(); else output.WriteLine(pressed.name + " is disabled");
			return;
		}
		// a drag of the slider wired to it, to that value (0 to 1): the thumb follows the finger in ten moves
		var slider = UnityEngine.Object.FindObjectsOfType<UISlider>().FirstOrDefault(t => Wired(t, t.onChange));
		if (slider != null && args.Length == 1)
		{
			float from = slider.value, to = float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture);
			for (int i = 1; i <= 10; i++) slider.value = Mathf.Lerp(from, to, i / 10f);
			return;
		}
		var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
		if (method == null) { output.WriteLine("no method {0}.{1} with {2} arguments", typeName, methodName, args.Length); return; }
		if (target == null && method.IsStatic == false) { output.WriteLine("no active " + typeName); return; }
		if (s_touchEvents.Contains(methodName) && Untouchable(target, output)) return;
		var values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
		object result;
		try
		{
			result = method.Invoke(method.IsStatic ? null : target, values);
		}
		catch (TargetInvocationException e)	// Unity logs a handler's exception and the frame loop goes on
		{
			Debug.LogException(e.InnerException);
			return;
		}
		if (result is System.Collections.IEnumerator routine && target is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
		else if (result != null) output.WriteLine(result);
	}

	// The shown one of that type, or of Type#n the n-th of them shown, top to bottom and left to right (an item of a list).
	static Behaviour Shown(string name, out Type type, out string typeName)
	{
		string[] pick = name.Split('#');
		string typeN = typeName = pick[0];
		type = typeof(UISceneManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeN || t.FullName == typeN);
		if (type == null) return null;
		var shown = UnityEngine.Object.FindObjectsOfType(type).OfType<Behaviour>().Where(b => b.isActiveAndEnabled);
		return pick.Length == 1 ? shown.FirstOrDefault() :
			shown.OrderBy(b => -b.transform.position.y).ThenBy(b => b.transform.position.x).ElementAtOrDefault(int.Parse(pick[1]) - 1);
	}

	// A finger pressed on the shown object of that type (its script may be idle: the touch reaches its collider, unless
	// that is off), moved by x,y in ten moves and lifted: NGUI's OnPress, OnDrag, OnPress.
	static void Drag(string[] words, TextWriter output)
	{
		var type = words.Length == 2 ? typeof(UISceneManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == words[0]) : null;
		var target = type == null ? null : UnityEngine.Object.FindObjectsOfType(type).OfType<Component>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
		if (target == null) { output.WriteLine("usage: drag <Type> <x,y>, on one shown"); return; }
		if (Untouchable(target, output)) return;
		var move = (Vector2)Convert(words[1], typeof(Vector2)) / 10f;
		UICamera.currentTouch = new UICamera.MouseOrTouch();
		UICamera.Notify(target.gameObject, "OnPress", true);
		for (int i = 0; i < 10; i++) UICamera.Notify(target.gameObject, "OnDrag", move);
		UICamera.Notify(target.gameObject, "OnPress", false);
	}

	// NGUI's touch events, which reach an object only while its collider is on
	static readonly string[] s_touchEvents = { "OnPress", "OnClick", "OnDoubleClick", "OnDrag", "OnDragStart", "OnDragEnd", "OnScroll" };

	static bool Untouchable(Component target, TextWriter output)
	{
		if (target.gameObject.GetComponents<Collider>().All(c => c.enabled)) return false;
		output.WriteLine("no touch reaches " + target.name);
		return true;
	}

	static object Convert(string value, Type type)
	{
		if (type.IsEnum) return Enum.Parse(type, value, true);
		if (type == typeof(Vector2)) { var xy = value.Split(','); return new Vector2(float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture)); }	// a drag: x,y
		return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	// A tab: its toggle (a new one unless given) of the group calls the owner's handler, which shows the list (hidden
	// until then); the toggle that starts on shows its list first.
	static UIToggle Tab(MonoBehaviour owner, int group, GameObject list, string handler, UIToggle toggle = null)
	{
		list.SetActive(false);
		return toggle == null ? NewToggle(handler, owner.transform, owner, handler, group) : Wire(toggle, owner, handler, group);
	}

	static void Friends(UIFriendsPanel panel)
	{
		Asset(panel);
		Tab(panel, 7, panel.followingList.gameObject, "OnToggleFollowing").startsActive = true;
		Tab(panel, 7, panel.followerList.gameObject, "OnToggleFollowers");
		Tab(panel, 7, panel.facebookList.gameObject, "OnToggleFacebook");
		Tab(panel, 7, panel.findList.gameObject, "OnToggleFind");
		var stamps = panel.facebookList.GetComponent<UIFriendFacebookStamp>();	// the stamps beside the Facebook friends
		stamps.labelProgress.transform.parent = stamps.progressObject.transform;	// shown until the stamps are enough
		stamps.rewardRefine.labelCount.transform.parent = stamps.rewardRefine.gameObject.transform;
	}

	// The rankings: single and battle, each of all players and of the region, and the countries; the single and battle
	// toggles are the tabs of all players.
	static void Ranking(UIRankingPanel panel)
	{
		Asset(panel);
		Tab(panel, 8, panel.singleAll.gameObject, "OnToggleSingleAll", panel.toggleSingle).startsActive = true;
		Tab(panel, 8, panel.singleRegion.gameObject, "OnToggleSingleRegion");
		Tab(panel, 8, panel.battleAll.gameObject, "OnToggleBattleAll", panel.toggleBattle);
		Tab(panel, 8, panel.battleRegion.gameObject, "OnToggleBattleRegion");
		Tab(panel, 8, panel.country, "OnToggleCountry");
		panel.nationRank.transform.parent = panel.country.transform;
	}

	static void MusicRanking(UIMusicRanking panel)
	{
		Asset(panel);
		var buttons = new[] { panel.easyButton, panel.normalButton, panel.hardButton, panel.extremeButton, panel.anotherButton };
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].toggle.name = ((PriveRen.MusicMode)i).ToString();
			buttons[i].rankList.musicMode = (PriveRen.MusicMode)i;
			Tab(panel, 9, buttons[i].rankList.gameObject, "OnToggleButton", buttons[i].toggle);
		}
	}
}
