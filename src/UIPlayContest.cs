/*
 * Sets up the contest stage UI: it shows the normal or just-great title. In just-great stages it
 * installs a UINote decision filter that turns any judgement other than GREAT or PERFECT into
 * MISS. On stages with stones, a coroutine sends stage stones to the local PlayScore while notes
 * play, briefly showing each stone's icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PriveRen;

public class UIPlayContest : MonoBehaviour 
{
	public GameObject		normalTitle;
	public GameObject		justGreatTitle;
	public SpriteRenderer	skillRenderer;
	
	private void Awake()
	{
		skillRenderer.gameObject.SetActive(false);
	}
	
	void OnEnable()
	{
		UINoteManager.onPlay += OnPlay;
		UINoteManager.onStop += OnStop;
		
		normalTitle.SetActive(!PlayInfo.contest.stage.justGreat);
		justGreatTitle.SetActive(PlayInfo.contest.stage.justGreat);
		if(PlayInfo.contest.stage.justGreat)
		{
			UINote.SetDecisionFunc(OnJustGreatDecide);
		}
	}
	
	void OnDisable()
	{
		UINoteManager.onPlay -= OnPlay;
		UINoteManager.onStop -= OnStop;

		// The filter is cleared on every disable, even when none was installed.
		UINote.SetDecisionFunc(null);
	}

	private void OnPlay()
	{
		if(PlayInfo.contest != null && PlayInfo.contest.stage.hasStone)
		{
			StartCoroutine( UpdateStageSkill() );
		}
	}
	
	private void OnStop()
	{
		StopAllCoroutines();
	}

	private void OnTweenComplete()
	{
	
	}

	private NoteDecision OnJustGreatDecide(NoteDecision decide)
	{
		if(decide == NoteDecision.GREAT || decide == NoteDecision.PERFECT)
		{
			return decide;
		}
		return NoteDecision.MISS;
	}

	private IEnumerator UpdateStageSkill()
	{
		UINoteManager noteMgr = UIPlaySceneManager.instance.noteManager;
		List<Stone> stones = PlayInfo.contest.stage.GetStageStones();
		
		PlayScore playScore = noteMgr.playScore;
		float coolTime = 15.0f;
		int curIndex = 0;
		
		// The first stone comes after 10 seconds of play, and time only counts down while
		// noteMgr.isPlaying is true.
		float waitTime = 10.0f;
		while(true)
		{
			if(noteMgr.isPlaying)
			{
				if(waitTime > 0)
				{
					waitTime -= Time.deltaTime;
				}
				else
				{
					// The index advances before use, so with three stones the order is 1, 2, 0, 1
					// and so on.
					curIndex++;
					if(curIndex >= stones.Count)
					{
						curIndex = 0;
					}
					
					// The next gap is the stone's duration plus the 15-second cooldown plus 2
					// seconds, and the 1.3-second icon display counts toward it.
					waitTime = stones[curIndex].duration + coolTime + 2.0f;
					playScore.ReceiveStone(stones[curIndex]);
					skillRenderer.sprite = UIPlaySceneManager.instance.stoneSprites.GetPrimary(stones[curIndex].attribute);
					skillRenderer.gameObject.SetActive(true);
					yield return new WaitForSeconds(1.3f);
					skillRenderer.gameObject.SetActive(false);
					waitTime -= 1.3f;
				}
			}
			yield return null;
		}
	}
}
