/*
 * Turns each judgement into points: a base share of 150000 split over the notes, times a rate per
 * judgement, plus a combo bonus capped at ten steps. Combo counts growth since the last break,
 * starting from the combo passed to the constructor.
 */
namespace PriveRen
{
	public class ScoreRate
	{
		public const int MAX_SCORE = 300000;
		const double GREAT_RATE = 1.5;
		const double COOL_RATE = 1.2;
		const double GOOD_RATE = 1.0;
		const double BAD_RATE = 0.2;

		int m_preCombo;
		int m_curCombo;

		public ScoreRate(int noteCount, int preCombo)
		{
			// For 100 notes the base is 1500, so GREAT is 2250, and the combo step is 75000/945 ≈
			// 79.37. All GREAT gives 225000, and 10n−55 equals the sum of min(k,10) for k=0..n−1,
			// so a climbing bonus adds 75000 and reaches MAX_SCORE.
			double normalScore = (150000.0 / noteCount);
			comboScore = 75000.0 / (10.0 * noteCount - 55);
			greatScore = normalScore * GREAT_RATE;
			coolScore = normalScore * COOL_RATE;
			goodScore = normalScore * GOOD_RATE;
			badScore = normalScore * BAD_RATE;

			m_curCombo = 0;
			m_preCombo = preCombo;
		}

		public double comboScore { get; private set; }

		public double greatScore { get; private set; }

		public double coolScore { get; private set; }

		public double goodScore { get; private set; }

		public double badScore { get; private set; }

		public double DecideScore(NoteDecision decision, int combo)
		{
			if(decision == NoteDecision.NONE)
				return 0;

			if(combo > 0)
			{
				// Only the change since the previous call counts, so DecideScore and ComboScore
				// called with the same combo add it once; a combo of 0 or less resets both.
				m_curCombo += combo - m_preCombo;
				m_preCombo = combo;
			}
			else
			{
				m_preCombo = m_curCombo = 0;
			}

			switch(decision)
			{
			case NoteDecision.GREAT:
				return greatScore + comboScore * (m_curCombo > 10 ? 10 : m_curCombo);
			case NoteDecision.COOL:
				return coolScore + comboScore * (m_curCombo > 10 ? 10 : m_curCombo);
			case NoteDecision.GOOD:
				return goodScore + comboScore * (m_curCombo > 10 ? 10 : m_curCombo);
			case NoteDecision.BAD:
				return badScore + comboScore * (m_curCombo > 10 ? 10 : m_curCombo);
			}

			return 0;
		}

		public double ComboScore(int combo)
		{
			if(combo > 0)
			{
				m_curCombo += combo - m_preCombo;
				m_preCombo = combo;
			}
			else
			{
				m_preCombo = m_curCombo = 0;
			}

			return comboScore * (m_curCombo > 10 ? 10 : m_curCombo);
		}
	}
}
