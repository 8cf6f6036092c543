/*
 * Builds the survival stage map once. It places one marker per stage on the pointTR anchors and
 * draws a dotted spline path through them, dimming the dots past the target stage. targetStageID
 * is the first failed or unplayed stage, or else the last stage, and m_targetIndex is its anchor.
 * InitStage creates the map on the first call and only refreshes counts after that. OnEnable
 * scrolls so that the target marker is in view.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;
using PriveRen.Tween;
using PriveRen.Festival;

public class UISurvivalStageList : MonoBehaviour
{
	public GameObject		stagePrefab;
	public GameObject		pointPrefab;

	public Transform		lineTR;
	public Transform[]		pointTR;

	public UIPanel			panel;
	public UIScrollBar		scrollBar;

	public bool				gizmoEnable;

	public int targetStageID	{ get; private set; }


	bool	m_bStageCreated = false;
	List<UISurvivalStage> m_stageList = new List<UISurvivalStage>();
	int		m_targetIndex;

	public int pointCount = 5;
	public float sphereSize = 0.1f;
	float	m_topPos;
	float	m_bottomPos;


	void	OnEnable()
	{
		MoveCurrentStage();
	}

	public void		InitStage()
	{
		if (m_bStageCreated)
		{
			for (var i = 0; i < m_stageList.Count; i++)
				m_stageList[i].UpdateStage();
		}
		else
		{
			CreateStage();
		}
	}

	public void		ResetStage(int stageid)
	{
		for(var i = 0; i < m_stageList.Count; i++)
		{
			if(m_stageList[i].stageID == stageid)
			{
				m_stageList[i].ResetStage();
				break;
			}
		}
	}

	void	CreateStage()
	{
		this.m_bStageCreated = true;

		this.targetStageID = 0;
		foreach (Stage data in FestivalManager.stage.GetIterator())
		{
			if (data.status == Stage.Status.Failed || data.status == Stage.Status.None)
			{
				this.targetStageID = data.id;
				break;
			}
		}

		if (this.targetStageID == 0)
			this.targetStageID = FestivalManager.stage.GetLastStageID();
		
		this.m_topPos = this.pointTR[0].localPosition.y;
		// Top and bottom start at anchor 0 and widen to cover each anchor used.
		this.m_bottomPos = this.pointTR[0].localPosition.y;
		var index = 0;
		foreach (Stage data in FestivalManager.stage.GetIterator())
		{
			// Stage n in iteration order goes on pointTR[n]; pointTR[0] only serves as a spline
			// control point. Stages beyond pointTR.Length - 1 are skipped with a warning.
			if (index < pointTR.Length - 1)
			{
				var obj = GameObject.Instantiate(this.stagePrefab);
				var tr = obj.transform;
				tr.parent = this.pointTR[index + 1];
				tr.localPosition = Vector3.zero;
				tr.localRotation = Quaternion.identity;
				tr.localScale = Vector3.one;

				var stage = obj.GetComponent<UISurvivalStage>();
				stage.InitStage(data, targetStageID);

				if (data.id == this.targetStageID)
					m_targetIndex = index + 1;
				
				this.m_stageList.Add(stage);

				if (this.pointTR[index + 1].localPosition.y > this.m_topPos)
					this.m_topPos = this.pointTR[index + 1].localPosition.y;
				
				if (this.pointTR[index + 1].localPosition.y < this.m_bottomPos)
					this.m_bottomPos = this.pointTR[index + 1].localPosition.y;

				index++;
			}
			else
			{
				Debug.LogWarning("Invalide stage count");
			}
		}

		var stageCount = FestivalManager.stage.Count;
		// E.g. 10 stages with pointCount 5 give a step of 0.02, so about 51 dots.
		var increase = 1f / (stageCount * this.pointCount);

		var bDark = false;
		var front = this.pointTR[m_targetIndex].localPosition;
		var back = this.pointTR[1].localPosition;
		for (float t = 0f; t <= 1f; t += increase)
		{
			var obj = Instantiate(this.pointPrefab);
			var tr = obj.transform;
			tr.parent = lineTR;
			tr.localPosition = Interp(t, stageCount);
			tr.localRotation = Quaternion.identity;
			tr.localScale = Vector3.one;

			if (!bDark)
			{
				// A dot turns dark once it is within 70 units of the target (4900 is 70 squared)
				// yet farther from it than the previous dot. That means the path has passed the
				// target, and every later dot stays dark.
				var distance = (tr.localPosition - front).sqrMagnitude;
				if (distance <= 4900f)
				{
					var w = (back - front).sqrMagnitude;
					if (distance > w)
					{
						bDark = true;
					}
				}
				back = tr.localPosition;
			}

			var sprite = obj.GetComponent<UISprite>();
			sprite.alpha = (bDark) ? 0.2f : 1f;
		}
	}

	void	MoveCurrentStage()
	{
		var target = pointTR[m_targetIndex].localPosition;
		// The Max(1, …) keeps the division nonzero. E.g. a span of 1000 with clip height 400 gives
		// 600; a target 500 below the top gives 500 - 200 + 40 = 340, so the value is about 0.57.
		var allHeight = Mathf.Max(1, Mathf.Abs(this.m_bottomPos - this.m_topPos) - this.panel.baseClipRegion.w);
		var targetHeight = Mathf.Max(0, Mathf.Abs(target.y - this.m_topPos) - this.panel.baseClipRegion.w * 0.5f + 40f);
		this.scrollBar.value = Mathf.Clamp01(targetHeight / allHeight);
	}

	/// <summary>
	/// Catmull-Rom spline over count - 1 segments. Segment p uses anchors p to p+3 and runs from
	/// pointTR[p+1] to pointTR[p+2], so t 0 lands on pointTR[1] and t 1 on pointTR[count]. E.g.
	/// count 10 and t 0.5 give p 4 and tt 0.5.
	/// </summary>
	Vector3	Interp(float t, int count)
	{
		var last = count - 1;
		int p = Mathf.Min(Mathf.FloorToInt(t * last), last - 1);
		float tt = t * last - p;

		Vector3 p0 = pointTR[p+0].localPosition;
		Vector3 p1 = pointTR[p+1].localPosition;
		Vector3 p2 = pointTR[p+2].localPosition;
		Vector3 p3 = pointTR[p+3].localPosition;

		Vector3 ret = (-p0 + p1 * 3f - p2 * 3f + p3) * (tt * tt * tt) + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * (tt * tt)
		    + (-p0 + p2) * tt + p1 * 2f;

		return ret * 0.5f;
	}

	/// <summary>
	/// Stops and clears every marker's particles; nothing in this class restarts them.
	/// </summary>
	public void		HideStage()
	{
		for (var i = 0; i < m_stageList.Count; i++)
		{
			m_stageList[i].starEffect.particleSys.Stop();
			m_stageList[i].starEffect.particleSys.Clear();
		}
	}

	/// <summary>
	/// Editor context-menu action that refills pointTR from this object's direct children in
	/// hierarchy order.
	/// </summary>
	[ContextMenu("Execute Refind Stage")]
	void	OnRefindStage()
	{
		var count = transform.childCount;
		this.pointTR = new Transform[count];
		for (int i = 0; i < count; i++)
			this.pointTR[i] = transform.GetChild(i);
	}

}
