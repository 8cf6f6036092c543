/*
 * Map marker for one survival stage that shows the stage number and pass/fail counts and sizes a
 * star effect by the stage's place relative to the target stage. InitStage must run first, since
 * it stores the stage id used by UpdateStage and ChangeCurrentStage. Clicks go out through the
 * static onClick event.
 */
using System;
using PriveRen;
using PriveRen.Festival;
using UnityEngine;


public class UISurvivalStage : MonoBehaviour
{
	[Serializable]
	public class StarEffect
	{
		public Transform			transform;
		public ParticleSystem		particleSys;

		/// <summary>
		/// Star scales: curScale for the target stage, the pass range for earlier stages, and the
		/// min/max range for later ones; a random point in the range is picked.
		/// </summary>
		public Vector3				curScale	= new Vector3(1.5f, 1.5f, 1.0f);
		public Vector3				passMinScale= new Vector3(0.6f, 0.6f, 1.0f);
		public Vector3				passMaxScale= new Vector3(1.0f, 1.0f, 1.0f);
		public Vector3				minScale	= new Vector3(0.3f, 0.3f, 1.0f);
		public Vector3				maxScale	= new Vector3(0.6f, 0.6f, 1.0f);

	}

	public StarEffect	starEffect;

	public GameObject	curObject;
	public GameObject	dieObject;
	public GameObject	passObject;

	public UILabel		labelStage;
	public UILabel		labelPlayed;
	public UILabel		labelFailed;

	public int stageID				{ get { return m_stageid; } }
	public Stage stageData			{ get; private set; }

	public static event Action<UISurvivalStage> onClick;

	int m_stageid;

	void Awake()
	{
		var main = starEffect.particleSys.main;
		// Each marker gets a random particle start delay of up to half a second, so the markers
		// don't start in step.
		main.startDelay = UnityEngine.Random.Range(0f, 0.5f);
	}

	public void		UpdateStage()
	{
		stageData = FestivalManager.stage.Find(m_stageid);
		// labelPlayed is filled with passCount here and in InitStage.
		labelPlayed.text = stageData.passCount.ToString();
		labelFailed.text = stageData.failCount.ToString();
	}

	public void		ResetStage()
	{
		dieObject.SetActive(false);
	}

	public void		InitStage(Stage stage, int targetStageID)
	{
		this.m_stageid = stage.id;
		this.stageData = stage;
		labelStage.text = string.Format("STAGE {0}", stage.id);
		labelPlayed.text = stageData.passCount.ToString();
		labelFailed.text = stageData.failCount.ToString();
		// E.g. with target 4, stages 1 to 4 are white and stage 5 onward is gray.
		labelStage.color = (this.m_stageid <= targetStageID)? Color.white : Color.gray;

		if (this.m_stageid == targetStageID)
		{
			starEffect.transform.localScale = starEffect.curScale;
			starEffect.transform.GetComponent<PriveRen.Tween.UITween>().Play();

			// effect
			var main = starEffect.particleSys.main;
			main.startSize = 1.2f;

			curObject.SetActive(true);
			dieObject.SetActive(stageData.status == Stage.Status.Failed);
		}
		else
		{
			curObject.SetActive(false);
			// Stages before the target show the passed marker.
			passObject.SetActive(this.m_stageid < targetStageID);

			if (this.m_stageid < targetStageID)
				starEffect.transform.localScale = Vector3.Lerp(starEffect.passMinScale, starEffect.passMaxScale, UnityEngine.Random.Range(0f, 1f));
			else
 				starEffect.transform.localScale = Vector3.Lerp(starEffect.minScale, starEffect.maxScale, UnityEngine.Random.Range(0f, 1f));
 		}
	}

	/// <summary>
	/// Unlike InitStage, every non-current stage here gets the lower min/max scale, and passObject
	/// is left as it was.
	/// </summary>
	public void		ChangeCurrentStage(int id)
	{
		if(this.stageID == id)
		{
			starEffect.transform.localScale = starEffect.curScale;
			starEffect.transform.GetComponent<PriveRen.Tween.UITween>().Play();

			var main = starEffect.particleSys.main;
			main.startSize = 1.2f;

			curObject.SetActive(true);
			dieObject.SetActive(stageData.status == Stage.Status.Failed);
		}
		else
		{
			curObject.SetActive(false);
			starEffect.transform.localScale = Vector3.Lerp(starEffect.minScale, starEffect.maxScale, UnityEngine.Random.Range(0f, 1f));
		}
	}

	void	OnClick()
	{
		// The event is static, so one handler receives clicks from every marker.
		if(onClick != null)
			onClick(this);
	}
}
