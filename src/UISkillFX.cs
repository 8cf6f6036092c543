/*
 * Builds one effect object per skill attribute that can appear in the match, then routes game
 * events to those objects. Start collects attributes into two maps with null placeholders. It
 * takes self attributes from the player's stones and non-self attributes from the opponent,
 * mission NPC and contest stage stones, then spawns the matching prefab for each key and drops
 * keys with no prefab. Note-manager events initialise, stop, pause and resume the effects, and
 * stone events play the effect keyed by the stone's attribute. The current PlayScore reaches every
 * effect through a static slot on UISkillFXBase.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveRen;

public class UISkillFX : MonoBehaviour
{
	[System.Serializable]
	public class PrimaryRes
	{
		public PrimaryAttribute attr;
		public GameObject prefab;
	}
	
	[System.Serializable]
	public class SecondaryRes
	{
		public SecondaryAttribute attr;
		public GameObject prefab;
	}

	public PrimaryRes[] primaryFX;
	public SecondaryRes[] secondaryFX;

	/// <summary>
	/// Values are null placeholders until the end of InitFX, which spawns a prefab for each key or
	/// removes the key when its prefab is missing.
	/// </summary>
	private Dictionary<PrimaryAttribute, UISkillFXBase> m_primary = new Dictionary<PrimaryAttribute, UISkillFXBase>();
	private Dictionary<SecondaryAttribute, UISkillFXBase> m_secondary = new Dictionary<SecondaryAttribute, UISkillFXBase>();

	void Awake()
	{
		// This is paired with OnDestroy rather than OnDisable, so newly created PlayScore objects
		// reach the shared slot even while this component is disabled.
		PlayScore.onCreate += OnPlayScore;
	}

	void Start()
	{
		InitFX();
	}

	void OnDestroy()
	{
		PlayScore.onCreate -= OnPlayScore;
		// Clears the shared static score so no effect reaches a PlayScore after this object is
		// gone.
		UISkillFXBase.OnPlayScore(null);
	}

	void OnPlayScore(PlayScore playScore)
	{
		UISkillFXBase.OnPlayScore(playScore);
	}

	void OnEnable()
	{
		UINoteManager.onInit += OnInitFX;
		UINoteManager.onStop += OnStopFX;
		UINoteManager.onPause += OnPause;
		UINoteManager.onResume += OnResume;
		PlayScore.onUseStoneEvent += OnUseStone;
		PlayScore.onReceiveStoneEvent += OnReceiveStone;
		PlayScore.onActivePassiveBuffEvent += OnActivePassiveSkill;
	}

	void OnDisable()
	{
		UINoteManager.onInit -= OnInitFX;
		UINoteManager.onStop -= OnStopFX;
		UINoteManager.onPause -= OnPause;
		UINoteManager.onResume -= OnResume;
		PlayScore.onUseStoneEvent -= OnUseStone;
		PlayScore.onReceiveStoneEvent -= OnReceiveStone;
		PlayScore.onActivePassiveBuffEvent -= OnActivePassiveSkill;
	}
	
	private void OnInitFX()
	{
		// Scales the screen size by the UIRoot pixel adjustment so effects size themselves in NGUI
		// units; without a UIRoot the raw size is used.
		UIRoot root = NGUITools.FindInParents<UIRoot>(UIPlaySceneManager.instance.gameObject);
		Vector2 screenSize = NGUITools.screenSize;
		if (root != null) screenSize *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(screenSize.y));
		UISkillFXBase.SetScreenSize(screenSize);

		// Refreshes the shared score from the note manager before the effects are initialised.
		OnPlayScore(UIPlaySceneManager.instance.noteManager.playScore);
		foreach (var item in m_primary.Values)
		{
			item.Init();
		}
		foreach (var item in m_secondary.Values)
		{
			item.Init();
		}
	}

	private void OnStopFX()
	{
		foreach (var item in m_primary.Values)
		{
			if (item.isActive) item.Stop();
		}
		foreach (var item in m_secondary.Values)
		{
			if (item.isActive) item.Stop();
		}
	}

	private void OnPause()
	{
		foreach (var item in m_primary.Values)
		{
			if (item.isActive) item.Pause();
		}
		foreach (var item in m_secondary.Values)
		{
			if (item.isActive) item.Pause();
		}
	}

	private void OnResume()
	{
		foreach (var item in m_primary.Values)
		{
			if (item.isActive) item.Resume();
		}
		foreach (var item in m_secondary.Values)
		{
			if (item.isActive) item.Resume();
		}
	}

	/// <summary>
	/// Only self attributes play here, because non-self ones are played by OnReceiveStone on the
	/// receiving side. Dispel first stops every running effect that is not a self skill, then plays
	/// its own effect if one is registered. Passive secondaries are skipped here because
	/// OnActivePassiveSkill plays them.
	/// </summary>
	private void OnUseStone(int slot_id, Stone stone)
	{
		if (stone.attribute.IsSelf())
		{
			if (stone.attribute == PrimaryAttribute.Dispel)
			{
				foreach (var primary in m_primary.Values)
				{
					if (primary.isActive && !primary.isSelfSkill) primary.Stop();
				}
				foreach (var secondary in m_secondary.Values)
				{
					if (secondary.isActive && !secondary.isSelfSkill) secondary.Stop();
				}
			}
			// The ContainsKey check skips attributes that were never registered or were removed in
			// InitFX for lack of a prefab.
			if (m_primary.ContainsKey(stone.attribute))
				m_primary[stone.attribute].Play(stone, stone.primaryValue);
		}
		if (stone.secondary != null)
		{
			foreach (var item in stone.secondary)
			{
				if (item.Key.IsPassive()) continue;
				else if (item.Key.IsSelf())
				{
					if (m_secondary.ContainsKey(item.Key))
						m_secondary[item.Key].Play(stone, item.Value.value);
				}
			}
		}
	}

	/// <summary>
	/// Mirrors OnUseStone for stones aimed at this player: only non-self primaries and non-self,
	/// non-passive secondaries play, and TryGetValue ignores attributes with no registered effect.
	/// </summary>
	private void OnReceiveStone(Stone stone)
	{
		if (!stone.attribute.IsSelf())
		{
			UISkillFXBase res = null;
			if (m_primary.TryGetValue(stone.attribute, out res))
				res.Play(stone, stone.primaryValue);
		}
		if (stone.secondary != null)
		{
			UISkillFXBase res = null;
			foreach (var item in stone.secondary)
			{
				if (item.Key.IsPassive()) continue;
				else if (!item.Key.IsSelf())
				{
					if (m_secondary.TryGetValue(item.Key, out res))
						res.Play(stone, item.Value.value);
				}
			}
		}
	}

	/// <summary>
	/// Uses the value-only Play overload, which does nothing unless the effect's own secondary
	/// attribute is passive.
	/// </summary>
	private void OnActivePassiveSkill(SecondaryAttribute attr, int value)
	{
		UISkillFXBase res = null;
		if (m_secondary.TryGetValue(attr, out res))
			res.Play(value);
	}

	private void InitFX()
	{
		// In skill-test mode every configured attribute with a prefab is registered, whatever
		// stones are in play. Dictionary.Add throws if the same attribute is listed twice in one
		// array.
		if (DevSettings.isSkillTest)
		{
			for (int i = 0; i < primaryFX.Length; i++)
			{
				if (primaryFX[i].prefab != null)
					m_primary.Add(primaryFX[i].attr, null);
			}
			for (int i = 0; i < secondaryFX.Length; i++)
			{
				if (secondaryFX[i].prefab != null)
					m_secondary.Add(secondaryFX[i].attr, null);
			}
		}
		else
		{
			// The player's stones contribute only self attributes (onlySelf true), and every other
			// source only non-self ones. This matches which handler plays each kind.
			if (PlayInfo.playUser != null)
			{
				List<Stone> stones = PlayInfo.playUser.stones;
				for (int i = 0; i < stones.Count; i++)
				{
					AddStoneFX(stones[i], true);
				}
			}

			if (PlayInfo.matchUser != null)
			{
				List<Stone> stones = PlayInfo.matchUser.stones;
				for (int i = 0; i < stones.Count; i++)
				{
					AddStoneFX(stones[i], false);
				}
			}

			if (PlayInfo.mission != null && PlayInfo.mission.HasCondition(Mission.Condition.Npc))
			{
				List<Stone> stones = PlayInfo.mission.GetNpcStones();
				for (int i = 0; i < stones.Count; i++)
				{
					AddStoneFX(stones[i], false);
				}
			}

			if (PlayInfo.contest != null && PlayInfo.contest.stage.hasStone)
			{
				List<Stone> stones = PlayInfo.contest.stage.GetStageStones();
				for (int i = 0; i < stones.Count; i++)
				{
					AddStoneFX(stones[i], false);
				}
			}
		}

		// Turns each registered key into a spawned child component, or removes the key when its
		// array entry has no prefab, so later lookups find only spawned effects.
		for (int i = 0; i < primaryFX.Length; i++)
		{
			if (m_primary.ContainsKey(primaryFX[i].attr))
			{
				if (primaryFX[i].prefab != null)
				{
					GameObject go = NGUITools.AddChild(gameObject, primaryFX[i].prefab);
					m_primary[primaryFX[i].attr] = go.GetComponent<UISkillFXBase>();
				}
				else
					m_primary.Remove(primaryFX[i].attr);
			}
		}

		for (int i = 0; i < secondaryFX.Length; i++)
		{
			if (m_secondary.ContainsKey(secondaryFX[i].attr))
			{
				if (secondaryFX[i].prefab != null)
				{
					GameObject go = NGUITools.AddChild(gameObject, secondaryFX[i].prefab);
					m_secondary[secondaryFX[i].attr] = go.GetComponent<UISkillFXBase>();
				}
				else
					m_secondary.Remove(secondaryFX[i].attr);
			}
		}
	}

	/// <summary>
	/// Registers a stone's attributes with null placeholders when their self flag equals onlySelf.
	/// The ContainsKey checks make repeats harmless: two player stones with the same self primary
	/// add one key.
	/// </summary>
	private void AddStoneFX(Stone stone, bool onlySelf)
	{
		if (stone.attribute.IsSelf() == onlySelf && !m_primary.ContainsKey(stone.attribute)) m_primary.Add(stone.attribute, null);
		if (stone.secondary != null)
		{
			foreach (var item in stone.secondary)
			{
				if (item.Key.IsSelf() != onlySelf) continue;
				if (m_secondary.ContainsKey(item.Key)) continue;
				m_secondary.Add(item.Key, null);
			}
		}
	}
}
