/*
 * Turns stone attributes into multipliers for damage taken, HP and MP regeneration, and
 * vampireRatio. The constructor adds up the passive attributes of the given stones into fixed
 * bonuses. AddActiveSkill and RemoveActiveSkill then switch timed effects on and off, and the
 * ratio properties read that state. Each effect has one slot: a second Add of the same kind
 * overwrites the first, and a single Remove clears it, with no stacking or counting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PriveRen
{
    public class PlayActiveSkill
    {

        /// <summary>
        /// Set only when AddActiveSkill uses up the passive barrier; while it is true, damageRatio
        /// is 0.
        /// </summary>
        private bool m_activeBarrier = false;
        private bool m_poison = false;

        // 질병
        private float m_diseaseHP = 0f;
        private float m_diseaseMP = 0f;

        /// <summary>
        /// A value below zero means no shield is active; otherwise it is the share of damage still
        /// taken, from 0 to 1.
        /// </summary>
        private float m_shieldRatio = -1f;

        // 재생
        private float m_regenHP = 1f;
        /// <summary>
        /// Both regeneration multipliers start at 1, meaning no change, and RemoveActiveSkill
        /// returns them to 1.
        /// </summary>
        private float m_regrnMP = 1f;

        //.........................................................

        //.........................................................
        public PlayActiveSkill(List<Stone> stones)
        {
            this.capsuleCount =0;
            this.hasBarrier = false;
            this.barrierTime =0;
            this.bonusHPRatio = 0f;
            this.bonusMPRatio = 0f;
            this.vampireRatio = 0f;
         
            if ( stones == null)
                return;

            for (int i = 0; i < stones.Count; i++)
            {
                // Stones without secondary attributes are skipped, and non-passive attributes are
                // ignored in this loop.
                if (stones[i].secondary == null)
                    continue;

                var iter = stones[i].secondary.GetEnumerator();
                while (iter.MoveNext())
                {
                    if (iter.Current.Key.IsPassive())
                    {
                        switch (iter.Current.Key)
                        {
                            case SecondaryAttribute.PassiveMaxHP:
                                // Percent values become fractions and add up across stones, so two
                                // stones with 10 each give a ratio of 0.2.
                                this.bonusHPRatio += iter.Current.Value.value * 0.01f;
                                break;

                            case SecondaryAttribute.PassiveMaxMP:
                                this.bonusMPRatio += iter.Current.Value.value * 0.01f;
                                break;

                            case SecondaryAttribute.PassiveCapsule:
                                this.capsuleCount += iter.Current.Value.value;
                                break;

                            case SecondaryAttribute.PassiveBarrier:
                                this.hasBarrier = true;
                                // Barrier time is not summed: the last stone with a barrier sets
                                // it.
                                this.barrierTime = iter.Current.Value.value;
                                break;
                        }
                    }
                }

            }

 
  
        }

        public bool hasBarrier
        {
            get;
            private set;
        }
        public int barrierTime
        {
            get;
            private set;
        }
        public int capsuleCount
        {
            get;
            private set;
        }
        public float bonusHPRatio
        {
            get;
            private set;
        }
        public float bonusMPRatio
        {
            get;
            private set;
        }

        public bool hasVampire
        {
            get
            {
                return this.vampireRatio>0;
            }
        }
        public float vampireRatio
        {
            get;
            private set;
        }







        public float damageRatio
        {
            get
            {
                // An active barrier blocks all damage, an active shield comes next, and otherwise
                // damage is taken in full.
                if (m_activeBarrier) return 0f;
                if (m_shieldRatio >= 0f) return m_shieldRatio;

                return 1f;
            }
        }

        public float regenHPRatio
        {
            get
            {
                // Poison stops HP regeneration outright and overrides disease. A positive disease
                // ratio replaces the regeneration bonus rather than multiplying it.
                if (m_poison) return 0f;
                if (m_diseaseHP > 0f) return m_diseaseHP;

                return m_regenHP;
            }
        }


        public float regenMPRatio
        {
            get
            {
                // MP has no poison case, and disease still takes priority over regeneration.
                if (m_diseaseMP > 0f) return m_diseaseMP;

                return m_regrnMP;
            }
        }

        //.........................................................
        public void AddActiveSkill(PrimaryAttribute attr, int value)
        {
            switch (attr)
            {
                case PrimaryAttribute.Poison:
                    m_poison = true;
                    break;

                case PrimaryAttribute.Shiled:
                    // value is the percent of damage blocked: 30 gives 1 - 0.3 = 0.7 taken. Values
                    // above 100 clamp to 0, and negative values clamp to 1.
                    m_shieldRatio = Mathf.Clamp01(1f - 0.01f * value);
                    break;
            }
        }

        //.........................................................
        public void RemoveActiveSkill(PrimaryAttribute attr)
        {
            switch (attr)
            {
                case PrimaryAttribute.Poison:
                    m_poison = false;
                    break;

                case PrimaryAttribute.Shiled:
                    m_shieldRatio = -1f;
                    break;
            }
        }







        //.........................................................
        public void AddActiveSkill(SecondaryAttribute attr, int value)
        {
            switch (attr)
            {
                case SecondaryAttribute.Disease:
                    // Both ratios get the same fraction, so 40 gives 0.4. A value of 0 or less
                    // leaves them at or below zero, and the regeneration properties then ignore
                    // disease.
                    m_diseaseHP = 0.01f * value;
                    m_diseaseMP = 0.01f * value;
                    break;
                case SecondaryAttribute.PassiveCapsule:
                        // Each call spends one capsule from the count gathered in the constructor.
                        this.capsuleCount -= 1;
                    break;

                case SecondaryAttribute.PassiveBarrier:
                    // The barrier can fire only once: the passive flag is used up here and is set
                    // nowhere else, so it stays false even after RemoveActiveSkill ends the active
                    // barrier.
                    if (this.hasBarrier)
                    {
                        this.hasBarrier = false;
                        this.m_activeBarrier = true;
                    }
                        
                    break;
                    
                case SecondaryAttribute.RegenerationHP:
                    // For example, value 20 gives a multiplier of 1.2.
                    m_regenHP = 1f + 0.01f * value;
                    break;

                case SecondaryAttribute.RegenerationMP:
                    m_regrnMP = 1f +  0.01f * value;
                    break;

                case SecondaryAttribute.Vampire:
                    this.vampireRatio =  0.01f * value;
                    break;
            }
        }

        //.........................................................
        public void RemoveActiveSkill(SecondaryAttribute attr)
        {
            switch (attr)
            {
                case SecondaryAttribute.Disease:
                    m_diseaseHP = 0f;
                    m_diseaseMP = 0f;
                    break;
                    
                case SecondaryAttribute.PassiveCapsule:
                    // Spent capsules are not given back on removal.
                    break;

                case SecondaryAttribute.PassiveBarrier:
                    m_activeBarrier = false;
                    break;
                    
                case SecondaryAttribute.RegenerationHP:
                    m_regenHP = 1f;
                    break;

                case SecondaryAttribute.RegenerationMP:
                    m_regrnMP = 1f;
                    break;

                case SecondaryAttribute.Vampire:
                    this.vampireRatio = 0f;
                    break;
            }
        }
    }
}
