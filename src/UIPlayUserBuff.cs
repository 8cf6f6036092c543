/*
 * Shows the player's buff icons in a grid: pooled skill icons for stone effects and four fixed
 * passive slots. Start creates ten icons. m_buffList keeps every icon ever made, and m_emptyList
 * queues those free for reuse. CreateBuff first reuses an icon that already has the same
 * attribute, then takes a free one, and otherwise creates another. Icons return to the queue when
 * their cooldown ends, on Reset or on Dispel. A Vampire buff sets isVampire and signals onVampire
 * until that icon's cooldown ends.
 */
using System;
using System.Collections.Generic;
using PriveRen;
using UnityEngine;

public class UIPlayUserBuff : MonoBehaviour {
    /// <summary>
    /// Icons created up front in Start; more are added on demand by CreateBuff.
    /// </summary>
    const int BuffCachedCount = 10;

    public GameObject buffPrefab;
    public UIGrid skillGrid;
    public UIPassiveBuff passiveCapsule;
    public UIPassiveBuff passiveMaxHP;
    public UIPassiveBuff passiveMaxMP;
    public UIPassiveBuff passiveBarrier;

    public System.Action<bool> onVampire;

    /// <summary>
    /// Name counter, raised on each assignment and formatted as three digits; e.g. 7 becomes "007".
    /// </summary>
    int m_buffID;
    bool m_isVampire;   // Use Getter/Setter for events

    List<UISkillBuff> m_buffList = new List<UISkillBuff>(BuffCachedCount);
    Queue<UISkillBuff> m_emptyList = new Queue<UISkillBuff>(BuffCachedCount);

    public bool isVampire { get { return m_isVampire; } }

    void Awake() {
        // Passive slots take names 001 to 004 in this order, before any skill icon is named.
        passiveMaxHP.gameObject.name = (++m_buffID).ToString("000");
        passiveMaxHP.isActive = false;

        passiveMaxMP.gameObject.name = (++m_buffID).ToString("000");
        passiveMaxMP.isActive = false;

        passiveCapsule.gameObject.name = (++m_buffID).ToString("000");
        passiveCapsule.isActive = false;

        passiveBarrier.gameObject.name = (++m_buffID).ToString("000");
        passiveBarrier.isActive = false;

        // Only the capsule and barrier slots react to their tween ending.
        passiveCapsule.onBuffTweenComplete = this.OnCapsuleBuffTweenComplete;
        passiveBarrier.onBuffTweenComplete = this.OnBarrierBuffTweenComplete;
    }

    void Start() {
        for (int i = 0; i < BuffCachedCount; ++i) {
            GameObject obj = NGUITools.AddChild(skillGrid.gameObject, buffPrefab);
            UISkillBuff buff = obj.GetComponent<UISkillBuff>();
            // Every pooled icon reports back to OnBuffCooldownComplete when its cooldown ends.
            buff.onCooldownComplete = OnBuffCooldownComplete;
            m_buffList.Add(buff);
            m_emptyList.Enqueue(buff);
        }
    }

    void OnDisable() {
        Reset();
    }

    public void Reset() {
        passiveMaxHP.isActive = false;
        passiveMaxMP.isActive = false;
        passiveCapsule.isActive = false;
        passiveBarrier.isActive = false;
        passiveCapsule.Count = 0;
        m_isVampire = false;

        // Clearing first leaves each icon queued exactly once after the loop.
        m_emptyList.Clear();
        for (int i=0; i<m_buffList.Count; ++i) {
			m_buffList[i].gameObject.SetActive(false);
            m_emptyList.Enqueue(m_buffList[i]);
        }
    }

    public void UseStone(Stone stone) {
        if (stone.attribute.IsSelf()) {
            // Dispel frees every icon marked as received before its own icon is added.
            if (stone.attribute == PrimaryAttribute.Dispel) {
                for (int i = 0; i < m_buffList.Count; ++i) {
                    if (m_buffList[i].isReceive) {
                        m_buffList[i].gameObject.SetActive(false);
                        m_emptyList.Enqueue(m_buffList[i]);
                    }
                }
            }

            UISkillBuff primaryBuff = CreateBuff(stone.attribute);
            primaryBuff.SetPrimaryBuff(stone, false);
            skillGrid.repositionNow = true;
        }

        if (stone.secondary != null) {
            var emumerator = stone.secondary.GetEnumerator();
            while (emumerator.MoveNext()) {
                // Passive secondaries get no icon here; they appear through the OnAddPassive
                // slots.
                if (emumerator.Current.Key.IsPassive()) {
                }
                else if (emumerator.Current.Key.IsSelf()) {
                    UISkillBuff secondaryBuff = CreateBuff(emumerator.Current.Key);
                    secondaryBuff.SetSecondaryBuff(stone, emumerator.Current.Key, false);
                    skillGrid.repositionNow = true;
                
                    // Cleared again in OnBuffCooldownComplete when this Vampire icon's cooldown
                    // ends.
                    if (emumerator.Current.Key == SecondaryAttribute.Vampire) {
                        m_isVampire = true;
                        if (onVampire != null) {
                            onVampire(true);
                        }
                    }
                }
            }
        }
    }

    public void ReceiveStone(Stone stone) {
        // Only primaries not aimed at the user show as received buffs, flagged true.
        if (!stone.attribute.IsSelf()) {
            UISkillBuff primaryBuff = CreateBuff(stone.attribute);
            primaryBuff.SetPrimaryBuff(stone, true);
            skillGrid.repositionNow = true;
        }

        if (stone.secondary != null) {
            var emumerator = stone.secondary.GetEnumerator();
            while (emumerator.MoveNext()) {
                // From a received stone, only attack secondaries get an icon.
                if (emumerator.Current.Key.IsAttack()) {
                    UISkillBuff secondaryBuff = CreateBuff(emumerator.Current.Key);
                    secondaryBuff.SetSecondaryBuff(stone, emumerator.Current.Key, true);
                    skillGrid.repositionNow = true;
                }
            }
        }
    }

    public void OnBuffCooldownComplete(UISkillBuff buff) {
        if (buff.secondaryAttr == SecondaryAttribute.Vampire) {
            m_isVampire = false;
            if (onVampire != null) {
                onVampire(false);
            }
        }

        m_emptyList.Enqueue(buff);
        skillGrid.repositionNow = true;
    }

    private UISkillBuff CreateBuff(PrimaryAttribute attr) {
        // Lookup order: an icon already holding this attribute, renamed with a new ID so the same
        // buff is overwritten rather than duplicated; then a free icon from the queue; then a new
        // child of the grid.
        UISkillBuff buff = m_buffList.Find((o) => { return o.primaryAttr == attr; });

        // Overwrite if you have the same buff
        if (buff != null) {
            buff.gameObject.name = (++m_buffID).ToString("000");
            return buff;
        }

        if (m_emptyList.Count > 0) {
            buff = m_emptyList.Dequeue();
            buff.gameObject.name = (++m_buffID).ToString("000");
            return buff;
        }
        else {
            // The pool grows once the free icons run out; the new icon is wired to the cooldown
            // callback and kept in m_buffList but not queued, since it is in use.
            GameObject obj = NGUITools.AddChild(skillGrid.gameObject, buffPrefab);
            obj.name = (++m_buffID).ToString("000");
            UISkillBuff newBuff = obj.GetComponent<UISkillBuff>();
            newBuff.onCooldownComplete = OnBuffCooldownComplete;
            m_buffList.Add(newBuff);
            return newBuff;
        }
    }

    /// <summary>
    /// Same lookup order as the primary overload, matched on secondaryAttr.
    /// </summary>
    private UISkillBuff CreateBuff(SecondaryAttribute attr) {
        UISkillBuff buff = m_buffList.Find((o) => { return o.secondaryAttr == attr; });

        // Overwrite if you have the same buff
        if (buff != null) {
            buff.gameObject.name = (++m_buffID).ToString("000");
            return buff;
        }

        if (m_emptyList.Count > 0) {
            buff = m_emptyList.Dequeue();
            buff.gameObject.name = (++m_buffID).ToString("000");
            return buff;
        }
        else {
            GameObject obj = NGUITools.AddChild(skillGrid.gameObject, buffPrefab);
            obj.name = (++m_buffID).ToString("000");
            UISkillBuff newBuff = obj.GetComponent<UISkillBuff>();
            newBuff.onCooldownComplete = OnBuffCooldownComplete;
            m_buffList.Add(newBuff);
            return newBuff;
        }
    }

    /// <summary>
    /// Capsule counts add up, e.g. count 2 plus value 3 gives 5; the other passives only become
    /// visible.
    /// </summary>
    public void OnAddPassive(SecondaryAttribute attr, int value) {
		switch( attr) {
		case SecondaryAttribute.PassiveMaxHP:
			passiveMaxHP.isActive = true;
			break;
		case SecondaryAttribute.PassiveMaxMP:
			passiveMaxMP.isActive = true;
			break;
        case SecondaryAttribute.PassiveCapsule:
			passiveCapsule.isActive = true;
            passiveCapsule.Count += value;
			break;
		case SecondaryAttribute.PassiveBarrier:
			passiveBarrier.isActive = true;
			break;
		}
        skillGrid.repositionNow = true;
    }

    /// <summary>
    /// Here the capsule count is replaced by value rather than added to, and the barrier passes
    /// value to its effect.
    /// </summary>
    public void OnActivePassive(SecondaryAttribute attr, int value) {
		switch( attr) {
		case SecondaryAttribute.PassiveMaxHP:
			passiveMaxHP.PlayEffect();
			break;
		
		case SecondaryAttribute.PassiveMaxMP:
			passiveMaxMP.PlayEffect();
			break;
		
		case SecondaryAttribute.PassiveCapsule:
            passiveCapsule.Count = value;
			passiveCapsule.PlayEffect();
			break;
		
		case SecondaryAttribute.PassiveBarrier:
			passiveBarrier.PlayEffect(value);
			break;
		}
	}
	
	public void OnRemovePassive( SecondaryAttribute attr) {
		switch( attr) {
		case SecondaryAttribute.PassiveMaxHP:
			passiveMaxHP.isActive = false;
			break;
		case SecondaryAttribute.PassiveMaxMP:
			passiveMaxMP.isActive = false;
			break;
		case SecondaryAttribute.PassiveCapsule:
			passiveCapsule.isActive = false;
			break;
		case SecondaryAttribute.PassiveBarrier:
			passiveBarrier.isActive = false;
			break;
		}
        skillGrid.repositionNow = true;
    }
	
	/// <summary>
	/// The barrier slot hides as soon as its effect tween ends.
	/// </summary>
	void OnBarrierBuffTweenComplete() {
		passiveBarrier.isActive = false;
		skillGrid.repositionNow = true;
    }

	void OnCapsuleBuffTweenComplete() {
		// The capsule slot stays visible while its count is above zero.
		if( passiveCapsule.Count == 0) {
			passiveCapsule.isActive = false;
			skillGrid.repositionNow = true;
		}
    }
}
