using UnityEngine;

namespace PriveRen
{
    /// <summary>
    /// The computer opponent's hands: draws a judgement for each note it plays. Its skill falls
    /// with the chart's level, it tires as it plays (BeTired) and steadies after a mistake
    /// (Recover), and a disturbing stone sent at it spoils its play for the stone's duration
    /// unless dispelled. Ticked by its owner once a frame (Update).
    /// </summary>
    public class AIPlayer
    {
        private const float TirePerNote = 0.004f;
        private const float MaxFatigue = 0.35f;
        private const float DisturbPenalty = 0.15f;

        private readonly float m_skill;
        private float m_fatigue;
        private float m_disturbTime;

        /// <param name="level">Level of the chart being played.</param>
        public AIPlayer(int level)
        {
            m_skill = Mathf.Clamp(0.92f - 0.015f * level, 0.55f, 0.92f);
        }

        /// <summary>
        /// Chance of a GREAT is the skill less fatigue and disturbance; the rest falls to COOL,
        /// GOOD, BAD and MISS in shares of 50, 25, 15 and 10 percent.
        /// </summary>
        public NoteDecision GetDecision()
        {
            float great = m_skill - m_fatigue - (m_disturbTime > 0f ? DisturbPenalty : 0f);
            great = Mathf.Clamp(great, 0.05f, 0.98f);

            float r = Random.value;
            if (r < great) return NoteDecision.GREAT;

            float t = (r - great) / (1f - great);
            if (t < 0.5f) return NoteDecision.COOL;
            if (t < 0.75f) return NoteDecision.GOOD;
            if (t < 0.9f) return NoteDecision.BAD;
            return NoteDecision.MISS;
        }

        /// <summary>A little more tired after each note played.</summary>
        public void BeTired()
        {
            BeTired(TirePerNote);
        }

        public void BeTired(float amount)
        {
            m_fatigue = Mathf.Min(MaxFatigue, m_fatigue + amount);
        }

        /// <summary>Takes off that share (0..1) of the fatigue.</summary>
        public void Recover(float ratio)
        {
            m_fatigue -= m_fatigue * Mathf.Clamp(ratio, 0f, 1f);
        }

        /// <summary>Ends the disturbance of stones received.</summary>
        public void Dispel()
        {
            m_disturbTime = 0f;
        }

        public void Update()
        {
            if (m_disturbTime > 0f)
            {
                m_disturbTime -= Time.deltaTime;
            }
        }

        /// <summary>A disturbing stone (quake, cloud, flash, ...) spoils its play while it lasts.</summary>
        public void OnReceiveStone(Stone stone)
        {
            if (stone != null && stone.attribute.IsDisturb())
            {
                m_disturbTime = Mathf.Max(m_disturbTime, stone.duration);
            }
        }
    }
}
