/*
 * Shows the loading screen for the current game mode: Load creates the matching prefab as a child,
 * starts it through UILoading.StartLoad, and when it reports, passes the result on, hides this
 * object and destroys the child. ReloadRanker does the same with the single-mode prefab to refresh
 * rankers, and otherwise completes at once.
 */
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

		GameObject loadingObject = null;
		switch (PlayInfo.gameMode)
		{
			// NONE creates nothing and ends in the error branch below; modes without a case, such
			// as SINGLE, use the single prefab.
			case GameMode.NONE: break;
			case GameMode.BATTLE: loadingObject = NGUITools.AddChild(gameObject, battlePrefab); break;
			case GameMode.MISSION: loadingObject = NGUITools.AddChild(gameObject, missionPrefab); break;
			case GameMode.AI: loadingObject = NGUITools.AddChild(gameObject, aiPrefab); break;
			default: loadingObject = NGUITools.AddChild(gameObject, singlePrefab); break;
		}

		if (loadingObject != null)
		{
			loadingObject.SetActive(true);
			var loading = loadingObject.GetComponent<UILoading>();
			if (loading != null)
			{
				loading.StartLoad(
					success =>
					{
						// The caller is notified before the screen is hidden and the child
						// destroyed.
						onComplete(success);
						this.gameObject.SetActive(false);

						GameObject.Destroy(loadingObject);
					});
			}
			else
			{
				Debug.LogError("Invalid UILoading");
				onComplete(false);
				gameObject.SetActive(false);

				GameObject.Destroy(loadingObject);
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
		// Only single mode with the singleRanker option reloads; every other case calls back
		// immediately.
		if (PlayInfo.gameMode == GameMode.SINGLE)
		{
			if (Me.gameOption.singleRanker)
			{
				gameObject.SetActive(true);
				
				var loadingObject = NGUITools.AddChild(gameObject, singlePrefab);
				if (loadingObject != null)
				{
					var loading = loadingObject.GetComponent<UISingleLoading>();
					if (loading != null)
					{
						// The success value is dropped; the caller only learns that reloading
						// ended.
						loading.ReloadRanker(success =>
						{
							onComplete();
							this.gameObject.SetActive(false);
							
							GameObject.Destroy(loadingObject);
						});
					}
					else
					{
						Debug.LogError("Invalid UILoading");
						onComplete();
						gameObject.SetActive(false);
						
						GameObject.Destroy(loadingObject);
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
