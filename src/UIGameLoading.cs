using UnityEngine;
using System;
using PriveRen;
using PriveRen.Network;

public class UIGameLoading : MonoBehaviour
{
	public GameObject singlePrefab;
	public GameObject battlePrefab;
	public GameObject missionPrefab;
	public GameObject aiPrefab;

	public void Load(Action<bool> onComplete)
	{
		gameObject.SetActive(true);

		GameObject prefab = null;
		switch (PlayInfo.gameMode)
		{
			case GameMode.NONE: break;
			case GameMode.BATTLE: prefab = NGUITools.AddChild(gameObject, battlePrefab); break;
			case GameMode.MISSION: prefab = NGUITools.AddChild(gameObject, missionPrefab); break;
			case GameMode.AI: prefab = NGUITools.AddChild(gameObject, aiPrefab); break;
			default: prefab = NGUITools.AddChild(gameObject, singlePrefab); break;
		}

		if (prefab != null)
		{
			prefab.SetActive(true);
			var loading = prefab.GetComponent<UILoading>();
			if (loading != null)
			{
				loading.StartLoad(
					success =>
					{
						onComplete(success);
						this.gameObject.SetActive(false);

						GameObject.Destroy(prefab);
					});
			}
			else
			{
				Debug.LogError("Invalid UILoading");
				onComplete(false);
				gameObject.SetActive(false);

				GameObject.Destroy(prefab);
			}
		}
		else
		{
			Debug.LogError("Invalid GameMode");
			onComplete(false);
			gameObject.SetActive(false);
		}
	}

	public void ReloadRanker(Action onComplete)
	{
		if (PlayInfo.gameMode == GameMode.SINGLE)
		{
			if (Me.gameOption.singleRanker)
			{
				gameObject.SetActive(true);
				
				var prefab = NGUITools.AddChild(gameObject, singlePrefab);
				if (prefab != null)
				{
					var loading = prefab.GetComponent<UISingleLoading>();
					if (loading != null)
					{
						loading.ReloadRanker(success =>
						{
							onComplete();
							this.gameObject.SetActive(false);
							
							GameObject.Destroy(prefab);
						});
					}
					else
					{
						Debug.LogError("Invalid UILoading");
						onComplete();
						gameObject.SetActive(false);
						
						GameObject.Destroy(prefab);
					}
				}
				else
				{
					Debug.LogError("Invalid GameMode");
					onComplete();
					gameObject.SetActive(false);
				}

				return;
			}
		}

		onComplete();
	}
}
