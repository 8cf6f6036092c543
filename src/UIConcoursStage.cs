/*
 * Shows one contest stage tile. SetStage looks up the stage and its music by id and fills the
 * textures, score and result markers, and UpdateStage refreshes them from newer data. A click
 * raises the static onSelected event only once music was found. Selection scales the tile to 1.2,
 * with a short animation when the tile is active and at once otherwise.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIConcoursStage : MonoBehaviour
{
	public UITexture[] texture = new UITexture[2];

	public Transform selectTR;

	public UILabel labelScore;

	public GameObject passObject;

	public GameObject failObject;

	public GameObject selectObject;

	public GameObject justGreat;

	private PriveRen.Music m_music;

	private bool m_selected;

	private int m_stageid;

	private static Vector3 MaxScale = new Vector3(1.2f, 1.2f, 1f);

	public PriveRen.Music musicData => m_music;

	public PriveRen.Note noteData => m_music.GetNote(stageData.noteid);

	public DateTime dateTime { get; set; }

	public PriveRen.Festival.Stage stageData { get; private set; }

	/// <summary>
	/// Setting the same value does nothing. While the tile is active, any running animation is
	/// stopped before the new one starts.
	/// </summary>
	public bool selected
	{
		get
		{
			return m_selected;
		}
		set
		{
			if (m_selected != value)
			{
				m_selected = value;
				if (base.gameObject.activeInHierarchy)
				{
					StopAllCoroutines();
					StartCoroutine(UpdateSelect(value));
				}
				else
				{
					texture[0].depth = (value ? 1 : 0);
					selectTR.localScale = (value ? MaxScale : Vector3.one);
					selectObject.SetActive(value);
				}
			}
		}
	}

	public bool isEnabled
	{
		set
		{
			// Disabled tiles tint both textures dark grey (0.3).
			Color color = value ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1f);
			texture[1].color = color;
			texture[0].color = color;
		}
	}

	public static event Action<UIConcoursStage> onSelected;

	private void OnEnable()
	{
		if (m_selected)
		{
			texture[0].depth = 1;
			selectTR.localScale = MaxScale;
			selectObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Only the visuals are reset; m_selected is kept, so OnEnable can restore them.
	/// </summary>
	private void OnDisable()
	{
		if (selectObject.activeSelf)
		{
			texture[0].depth = 0;
			selectTR.localScale = Vector3.one;
			selectObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Re-reads the data for the stored id; the textures and music stay as SetStage left them.
	/// </summary>
	public void UpdateStage()
	{
		stageData = PriveRen.FestivalManager.stage.Find(m_stageid);
		if (stageData.status == PriveRen.Festival.Stage.Status.Success)
		{
			labelScore.text = stageData.score.ToString("N0");
			labelScore.enabled = true;
		}
		else
		{
			labelScore.enabled = false;
		}
		justGreat.SetActive(stageData.justGreat);
		failObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Failed);
		passObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Success);
	}

	public void SetStage(int stageid)
	{
		m_stageid = stageid;
		stageData = PriveRen.FestivalManager.stage.Find(stageid);
		m_music = PriveRen.Music.Find(stageData.musicid);
		// If the music or its note is missing, only a log is written and the displays keep their
		// previous state. m_music stays null in that case, so clicks are ignored.
		if (m_music == null || m_music.GetNote(stageData.noteid) == null)
		{
			Debug.Log((object)"Invalid music id");
		}
		else
		{
			if (m_music != null)
			{
				Texture musicTexture = texture[1].mainTexture = m_music.texture;
				texture[0].mainTexture = musicTexture;
			}
			if (stageData.status == PriveRen.Festival.Stage.Status.Success)
			{
				labelScore.text = stageData.score.ToString("N0");
				labelScore.enabled = true;
			}
			else
			{
				labelScore.enabled = false;
			}
			justGreat.SetActive(stageData.justGreat);
			failObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Failed);
			passObject.SetActive(stageData.status == PriveRen.Festival.Stage.Status.Success);
		}
	}

	private void OnClick()
	{
		if (UIConcoursStage.onSelected != null && m_music != null)
		{
			UIConcoursStage.onSelected(this);
		}
	}

	/// <summary>
	/// Selecting raises the depth first and shows the marker after growing; deselecting hides the
	/// marker first and lowers the depth afterwards. Lerp clamps its factor, so a last frame where
	/// t passes 0.1 still lands exactly on the target scale.
	/// </summary>
	private IEnumerator UpdateSelect(bool select)
	{
		float t = 0f;
		float duration = 0.1f;
		Vector3 from = selectTR.localScale;
		Vector3 to = select ? MaxScale : Vector3.one;
		if (select)
		{
			texture[0].depth = 1;
		}
		else
		{
			selectObject.SetActive(select);
		}
		while (t < duration)
		{
			t += Time.deltaTime;
			selectTR.localScale = Vector3.Lerp(from, to, t / duration);
			yield return null;
		}
		if (select)
		{
			selectObject.SetActive(select);
		}
		else
		{
			texture[0].depth = 0;
		}
	}
}
