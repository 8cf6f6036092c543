/*
 * Shows the end-of-song result screen. Open may first report an all-combo to the server.
 * OpenResult then activates this object and starts two coroutines together. One fades in the
 * attached AudioSource. The other fills in missing cover textures from the asset bundle and then
 * creates the panel prefab that matches PlayInfo.gameMode. That panel is kept in resultObject and
 * destroyed whenever this object is disabled, so Hide also tears it down and every Open builds a
 * new one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Network;

public class UIResult : MonoBehaviour {
	public GameObject singlePrefab;
	public GameObject battlePrefab;
	public GameObject replayPrefab;
	public GameObject campaignPrefab;
	public GameObject missionPrefab;
	public GameObject contestPrefab;

	/// <summary>
	/// Panel created by InitResult. It stays null until the bundle load finishes, and stays null
	/// for an unknown game mode.
	/// </summary>
	private GameObject resultObject;

	/// <summary>
	/// Runs on Hide and on teardown. Deactivating first hides the panel in the same frame, because
	/// Destroy only takes effect at the end of the frame.
	/// </summary>
	void OnDisable() {
		if (resultObject != null) {
			resultObject.SetActive (false);
			Destroy (resultObject);
			resultObject = null;
		}
	}

	public void Open(PlayScore score) {
		// Only these modes report all-combos. REPLAY and CAMPAIGN always go straight to
		// OpenResult.
		if (PlayInfo.gameMode == GameMode.SINGLE || PlayInfo.gameMode == GameMode.BATTLE || PlayInfo.gameMode == GameMode.AI || PlayInfo.gameMode == GameMode.FESTIVAL || PlayInfo.gameMode == GameMode.MISSION) {
			if (score.isAllCombo) {
				if (FestivalManager.IsMissionEnabled(QuestType.AllCombo)) {
					// The result opens from this callback whether or not the request failed. The
					// return below keeps it from opening a second time.
					GameNet.Request<NetAddFestivalQuest> ("addFestivalQuest", new NetAddFestivalQuest.Param{ mission = (int)QuestType.AllCombo }, (int error, NetAddFestivalQuest data) => {
						if(error == 0) {
							FestivalManager.SetMission(data.quest.day, data.quest.missions);
						}
						OpenResult(score);
					}, true);
					return;
				}
			}
		}

		OpenResult (score);
	}

	void OpenResult (PlayScore score) {
		gameObject.SetActive (true);
		StartCoroutine(SoundFadeIn ());
		StartCoroutine (InitResult (score));
	}

	/// <summary>
	/// Waits one frame, then raises the volume by half the elapsed seconds on each frame, so it
	/// reaches full volume after about two seconds. At 60 fps each step adds roughly 0.0083.
	/// </summary>
	IEnumerator SoundFadeIn() {
		yield return null;

		AudioSource audioSource = GetComponent<AudioSource> ();
		if (audioSource != null) {
			audioSource.volume = 0;
			audioSource.Play ();
			while (audioSource.volume < 1.0f) {
				audioSource.volume += Time.deltaTime * 0.5f;
				yield return null;
			}
		}
	}

	/// <summary>
	/// The first yield delays the work by one frame. Both branches load the same bundle URL:
	/// musicList is used when present, and curMusic otherwise.
	/// </summary>
	IEnumerator InitResult(PlayScore score) {
		yield return null;
		if (PlayInfo.musicList != null) {
			string url = GameApp.GetUpdateURL(Me.assetVersion);
			WWW www = WWW.LoadFromCacheOrDownload(url, 1);
			yield return www;
			if (www.error == null) {
				// Every listed song gets the bundle texture, even when it already has one.
				for (int i = 0; i < PlayInfo.musicList.Count; i++){
					Texture tex = www.assetBundle.LoadAsset(PlayInfo.musicList[i].music.assetName, typeof(Texture)) as Texture;
					if(tex != null){
						PlayInfo.musicList[i].music.SetTexture (tex);
					}
				}

				if (PlayInfo.mission != null && PlayInfo.mission.rewardMusicID > 0) {
					Music rewardMusic = Music.Find (PlayInfo.mission.rewardMusicID);
					if (rewardMusic != null && rewardMusic.texture == null) {
						Texture tex = www.assetBundle.LoadAsset(rewardMusic.assetName, typeof(Texture)) as Texture;
						if(tex != null){
							rewardMusic.SetTexture (tex);
						}
					}
				}

				// Unload(false) frees the bundle but keeps the textures already loaded from it.
				www.assetBundle.Unload (false);
			}
			www.Dispose ();
		} else {
			// The bundle is fetched only when the current song lacks art, so in this branch reward
			// art is loaded only in that case.
			if (PlayInfo.curMusic.music != null && PlayInfo.curMusic.music.texture == null) {
				string url = GameApp.GetUpdateURL (Me.assetVersion);
				WWW www = WWW.LoadFromCacheOrDownload (url, 1);
				yield return www;
				if (www.error == null) {
					Texture tex = www.assetBundle.LoadAsset (PlayInfo.curMusic.music.assetName, typeof(Texture)) as Texture;
					if (tex != null) {
						PlayInfo.curMusic.music.SetTexture (tex);
					}

					if (PlayInfo.mission != null && PlayInfo.mission.rewardMusicID > 0) {
						Music rewardMusic = Music.Find (PlayInfo.mission.rewardMusicID);
						if (rewardMusic != null && rewardMusic.texture == null) {
							tex = www.assetBundle.LoadAsset (rewardMusic.assetName, typeof(Texture)) as Texture;
							if (tex != null) {
								rewardMusic.SetTexture (tex);
							}
						}
					}

					www.assetBundle.Unload (false);
				}
				www.Dispose ();
			}
		}
		yield return null;

		// AI reuses the battle prefab. An unknown mode only logs an error and creates no panel.
		switch (PlayInfo.gameMode) {
		case GameMode.SINGLE:
			resultObject = NGUITools.AddChild(gameObject, singlePrefab);
			UIResultSingle single = resultObject.GetComponent<UIResultSingle>();
			if(single != null) {
				single.Open(score);
			}
			break;
		case GameMode.BATTLE:
			resultObject = NGUITools.AddChild(gameObject, battlePrefab);
			UIResultBattle battle = resultObject.GetComponent<UIResultBattle>();
			if(battle != null) {
				battle.Open(score);
			}
			break;
		case GameMode.AI:
			resultObject = NGUITools.AddChild(gameObject, battlePrefab);
			UIResultBattle ai = resultObject.GetComponent<UIResultBattle>();
			if(ai != null) {
				ai.Open(score);
			}
			break;
		case GameMode.REPLAY:
			resultObject = NGUITools.AddChild(gameObject, replayPrefab);
			UIResultReplay replay = resultObject.GetComponent<UIResultReplay>();
			if(replay != null) {
				replay.Open(score);
			}
			break;
		case GameMode.CAMPAIGN:
			resultObject = NGUITools.AddChild(gameObject, campaignPrefab);
			UIResultCampaign campaign = resultObject.GetComponent<UIResultCampaign>();
			if(campaign != null) {
				campaign.Open(score);
			}
			break;
		case GameMode.MISSION:
			resultObject = NGUITools.AddChild(gameObject, missionPrefab);
			UIResultMission mission = resultObject.GetComponent<UIResultMission>();
			if(mission != null) {
				mission.Open(score);
			}
			break;
		case GameMode.FESTIVAL:
			resultObject = NGUITools.AddChild(gameObject, contestPrefab);
			UIResultContest contest = resultObject.GetComponent<UIResultContest>();
			if(contest != null) {
				contest.Open(score);
			}
			break;
		default:
			Debug.LogError ("Invalid result gamemode");
			break;
		}
	}

	public void Hide() {
		gameObject.SetActive (false);
	}
}
