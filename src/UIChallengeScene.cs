/*
 * Scene controller for accepting a battle challenge. Callers store the match data and stone slots
 * with SetChallenge before the scene loads. Start reads them and returns to MainScene if either is
 * missing. Only user-request matches go on to connect to the battle network and load PlayScene on
 * success; any other case shows an error box and returns to MainScene. An opponent leaving or a
 * failed game connection also ends the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;


public class UIChallengeScene : UISceneManager
{
	private static PriveRen.Network.NetEventMatch s_matchData = null;
	private static List<Stone> s_stoneSlot = null;

	public GameObject	msgboxChallengeError;
	public GameObject	msgboxMatchUserLeave;

	public static void SetChallenge(PriveRen.Network.NetEventMatch matchData, List<Stone> stoneSlot)
	{
		s_matchData = matchData;
		s_stoneSlot = stoneSlot;
	}
	
	void Start ()
	{
		// The static data is cleared in OnDisable, so each SetChallenge serves a single scene
		// visit.
		if (s_matchData == null || s_stoneSlot == null)
		{
			LoadScene("MainScene", false);
			return;
		}

		OnNetEventMatch(s_matchData, s_stoneSlot);
	}
	
	void OnEnable ()
	{
		PriveRen.Network.BattleNet.onOtherLeave += OnBattleNetUserLeave;
		PriveRen.Network.GameNet.onConnectFailed += OnNetConnectFailed;
	}
	
	void OnDisable ()
	{
		PriveRen.Network.BattleNet.onOtherLeave -= OnBattleNetUserLeave;
		PriveRen.Network.GameNet.onConnectFailed -= OnNetConnectFailed;
		s_matchData = null;
		s_stoneSlot = null;
	}

	void OnNetEventMatch(PriveRen.Network.NetEventMatch matchData, List<Stone> stoneSlot)
	{
		switch(matchData.matchtype)
		{
		case (int)PriveRen.Network.MusicMatchType.UserRequest:
			break;

		default:
            OpenMessageBox(msgboxChallengeError, (bool bOK) => {
                LoadScene("MainScene", false);
            });
            return;
		}

		// The callback decides the scene: PlayScene after battle setup, or the error path.
		PriveRen.Network.BattleNet.Connect(matchData, (bool success)=>{
			if(success)
			{
				PlayInfo.InitBattle(true, matchData, stoneSlot);
				LoadScene("PlayScene", false);
			}
			else
			{
				// On a failed connect, the game server is told of the leave before the error is
				// shown.
				PriveRen.Network.GameNet.Request("leave", null, null, true);
				OpenMessageBox(msgboxChallengeError, (bool bOK)=>{
					LoadScene("MainScene", false);
				});
			}
		});
	}

	void OnBattleNetUserLeave()
	{
		PriveRen.Network.GameNet.Request("leave", null, null, true);
		PriveRen.Network.BattleNet.Leave();

		OpenMessageBox(msgboxMatchUserLeave, (bo)=>{
			LoadScene("MainScene", false);
		});
	}
	
	void OnNetConnectFailed(long openTime)
	{
		PriveRen.Network.GameNet.Reconnection = false;
		LoadScene("LogoScene", true);
	}
	
	void OpenMessageBox(GameObject prefab, System.Action<bool> callback)
	{
        // If the prefab has no UIMessageBox, the instance is destroyed and the callback fires at
        // once with false.
        GameObject obj = NGUITools.AddChild(gameObject, prefab);
        UIMessageBox uim = obj.GetComponent<UIMessageBox>();
        if (uim != null)
        {
            uim.OpenBox((bOK) =>
            {
                Destroy(obj);

                if (callback != null)
                {
                    callback(bOK);
                }
            });
        }
        else
        {
            Destroy(obj);

            if (callback != null)
            {
                callback(false);
            }
        }
	}
}
