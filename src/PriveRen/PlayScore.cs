/*
 * Keeps the running result of one play: each judgement passed to Decide updates the counts, the
 * combo, the score from a ScoreRate, the accuracy total and HP, and marks the play finished once
 * every note has been judged. Damage, bombs, heals and mana burn go through SetDamage and the HP
 * and MP setters, which clamp values and raise static events only when a value really changes. HP,
 * MP and passive buffs come from the user's level and a PlayActiveSkill built from their stones,
 * and that object scales every later heal, damage and regen. LateUpdate must run every frame: it
 * turns zero HP into failure and refills mana.
 */
using System;
using UnityEngine;
using PriveRen;
using PriveRen.Security;

namespace PriveRen
{
	public class PlayScore
	{
		/// <summary>
		/// All events are static, so listeners subscribe once for every instance and are called by
		/// whichever PlayScore is current.
		/// </summary>
		public static event Action<PlayScore> onCreate;

		public int nGreat { get; private set; }
		public int nCool { get; private set; }
		public int nGood { get; private set; }
		public int nBad { get; private set; }
		public int nMiss { get; private set; }
		public int nMaxCombo { get; private set; }
		/// <summary>
		/// Share of the combo the chart allows, e.g. 150 of 300 gives 0.5.
		/// </summary>
		public float maxComboRate { get { return ( float )nMaxCombo / ( float )nMaxComboCount; } }

		public int nMinHP { get; private set; }

		/// <summary>
		/// Counts every note not judged great to bad, so unjudged notes count as misses too: 500
		/// notes with 480 hits gives 20.
		/// </summary>
		public int nTotalMiss { get { return nNoteCount - ( nGreat + nCool + nGood + nBad ); } }
		public int nNoteCount { get; private set; }
		public int nHalfNoteCount { get; private set; }
		public int nMaxComboCount { get; private set; }

		public bool failed { get;private set; }
		public bool died { get; private set;}
		public bool success { get { return !failed; } }
		public bool finished { get; private set; }

		public int nScore { get { return m_score.ToInt(); } }

		/// <summary>
		/// Read and written only through curScore, so that every change raises onScoreEvent with
		/// the whole-number score.
		/// </summary>
		private SecurityDouble m_score = new SecurityDouble( 0.0 );
		private double curScore {
			get { return ( double )m_score; }
			set {
				m_score = ( SecurityDouble )value;
				if( onScoreEvent != null ) { onScoreEvent( m_score.ToInt() ); }
			}
		}

		private SecurityInt m_combo = new SecurityInt( 0 );
		public static event Action<int> onComboEvent;
		public int nCombo {
			get {
				return ( int )m_combo;
			}
			set {
				m_combo = ( SecurityInt )value;
				if( onComboEvent != null ) { onComboEvent( value ); }
			}
		}

		public static event Action<NoteDecision> onDecisionEvent;
		public static event Action<int> onScoreEvent;
		public static event Action onMissEvent;
		public static event Action<float> onDamageEvent;
		public static event Action<int> onAddScoreEvent;

		private float m_curHP;
		public static event Action<float, float, float> onHPEvent;
		public float curHP {
			get {
				return m_curHP;
			}
			private set {
				// Capped at maxHP but not at zero; no event is raised if the value is unchanged.
				value = Mathf.Min( maxHP, value );
				if( m_curHP != value ) {
					m_curHP = value;
					if( onHPEvent != null ) { onHPEvent( m_curHP / maxHP, m_curHP, maxHP ); }
				}
			}
		}
		public float maxHP { get; private set; }

		private float m_curMP;
		public static event Action<float> onMPEvent;
		public float curMP {
			get {
				return m_curMP;
			}
			private set {
				if( m_curMP != value ) {
					m_curMP = value;
					if( onMPEvent != null ) { onMPEvent( m_curMP / maxMP ); }
				}
			}
		}
		public float maxMP { get; private set; }

		public static event Action<int, Stone> onUseStoneEvent;
		public static event Action<Stone> onReceiveStoneEvent;
		public static event Action onNoteEndEvent;

		public static event Action<PlayScore> onFailedEvent;
		public static event Action<PlayScore> onPlayComplete;

		public static event Action<int, NoteDecision> onNotePressEvent;
		public static event Action onResetBuff;
		public static event Action<SecondaryAttribute, int> onAddPassiveBuffEvent;
		public static event Action<SecondaryAttribute, int> onActivePassiveBuffEvent;
		public static event Action<SecondaryAttribute> onRemovePassiveBuffEvent;

		private int m_decideCount;
		private int m_decideTotal;
		/// <summary>
		/// Judgement-only combo passed to ScoreRate; unlike nCombo, AddNoteScore never raises it,
		/// and SetNextTrack carries it into the next track.
		/// </summary>
		private int m_decideCombo;
		private ScoreRate m_scoreRate;
		private PlayActiveSkill m_activeSkill;
		private NoteSettings.HealthValue m_decideHealth;

		public int decideCount { get { return m_decideCount; } }
		/// <summary>
		/// Integer division cuts the average to one decimal: a total of 287 over 3 notes gives 2870
		/// / 3 = 956, so 95.6.
		/// </summary>
		public float accuracy { get { return m_decideCount > 0 ? 0.1f * ( 10 * m_decideTotal / m_decideCount ) : 0.0f; } }

		public bool isAllCombo { get { return success && nMiss == 0 && finished; } }

		public PlayScore( NoteTrack track )
		{
			// The skill object must exist before HP and MP, since its bonus ratios scale them.
			m_activeSkill = new PlayActiveSkill( PlayInfo.playUser.stones );
			m_scoreRate = new ScoreRate( track.noteCount, 0 );

			this.failed = false;
			this.died = false;
			this.finished = false;
			this.nNoteCount = track.noteCount;
			this.nHalfNoteCount = track.halfNoteCount;
			this.nMaxComboCount = track.maxCombo;

			if( PlayInfo.notePath != null )
			{
				m_decideHealth = NoteSettings.GetDecideHealth( PlayInfo.notePath );
			}
			else
			{
				m_decideHealth = NoteSettings.GetDecideHealth( PlayInfo.curMusic.note );
			}

			float hp = GameApp.levelTable.GetHP( PlayInfo.playUser.singlePoint );
			float mp = GameApp.levelTable.GetMP( PlayInfo.playUser.singlePoint );

			// A bonus ratio of 0.2 on a base HP of 100 gives a maxHP of 120.
			maxHP = hp + m_activeSkill.bonusHPRatio * hp;
			maxMP = mp + m_activeSkill.bonusMPRatio * mp;
			curHP = maxHP;
			curMP = maxMP;
			// Starts at full HP; SetDamage lowers it to the lowest HP reached.
			nMinHP = ( int )maxHP;

			if( onCreate != null ) { onCreate( this ); }

			// Raised before any passive buff is announced, so listeners see the reset first.
			if( onResetBuff != null ) { onResetBuff(); }

			if( m_activeSkill.hasBarrier && onAddPassiveBuffEvent != null )
			{
				onAddPassiveBuffEvent( SecondaryAttribute.PassiveBarrier, 0 );
			}

			if( m_activeSkill.capsuleCount > 0 && onAddPassiveBuffEvent != null )
			{
				onAddPassiveBuffEvent( SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount );
			}

			if( m_activeSkill.bonusHPRatio > 0.0f )
			{
				if( onAddPassiveBuffEvent != null ) { onAddPassiveBuffEvent( SecondaryAttribute.PassiveMaxHP, 0 ); }
				if( onActivePassiveBuffEvent != null ) { onActivePassiveBuffEvent( SecondaryAttribute.PassiveMaxHP, 0 );}
			}

			if( m_activeSkill.bonusMPRatio > 0.0f  )
			{
				if( onAddPassiveBuffEvent != null ) { onAddPassiveBuffEvent( SecondaryAttribute.PassiveMaxMP, 0 ); }
				if( onActivePassiveBuffEvent != null ) { onActivePassiveBuffEvent( SecondaryAttribute.PassiveMaxMP, 0 );}
			}
		}

		public void SetNextTrack( NoteTrack track )
		{
			if( PlayInfo.notePath != null )
			{
				m_decideHealth = NoteSettings.GetDecideHealth( PlayInfo.notePath );
			}
			else
			{
				m_decideHealth = NoteSettings.GetDecideHealth( PlayInfo.curMusic.note );
			}

			// Totals add up over tracks, so the finish check in Decide counts all notes played so
			// far.
			this.nNoteCount += track.noteCount;
			this.nHalfNoteCount += track.halfNoteCount;
			this.nMaxComboCount += track.maxCombo;

			// The new ScoreRate spans only this track's notes but starts from the current combo,
			// so the combo carries over.
			m_scoreRate = new ScoreRate( track.noteCount, m_decideCombo );
		}

		public void Reset()
		{
			// Restores only HP and MP; counts, score and the failed flag stay.
			curHP = maxHP;
			curMP = maxMP;
		}

		public void LateUpdate( float currentTime )
		{
			// Zero HP from SetDamage becomes failure here, once; onFailedEvent fires only on the
			// first failing frame.
			if ( curHP <= 0.0f )
			{
				died = true;
				if ( !failed)
				{
					failed = true;
					if( onFailedEvent != null ) { onFailedEvent( this ); }
				}
			}
			else if( curMP < maxMP )
			{				
				// Mana regen scales with frame time and the skill's regen ratio, capped at maxMP.
				curMP = Mathf.Min( maxMP, curMP + NoteSettings.Mana.regainPerSec * Time.deltaTime * m_activeSkill.regenMPRatio );
			}
		}

		public delegate NoteDecision ChangeDecisionFunc(NoteDecision decide);

		public NoteDecision Decide( NoteDecision decide , bool bUpdateScore )
		{
			// After failure, listeners still get the judgement, but nothing is counted and NONE is
			// returned.
			if ( failed )
			{
				if( onDecisionEvent != null ) { onDecisionEvent( decide ); }
				return NoteDecision.NONE;
			}

			// A capsule turns a miss into a great; listeners get the count less one.
			if ( decide == NoteDecision.MISS && m_activeSkill.capsuleCount > 0 )
			{
				decide = NoteDecision.GREAT;
				if( onActivePassiveBuffEvent != null ) { onActivePassiveBuffEvent( SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1 ); }
			}

			if( bUpdateScore )
			{
				// With bUpdateScore false only the combo part of the score is added.
				curScore += m_scoreRate.DecideScore( decide, m_decideCombo );
			}
			else
			{
				curScore += m_scoreRate.ComboScore( m_decideCombo );
			}

			if( onDecisionEvent != null ) { onDecisionEvent( decide ); }
	
			switch ( decide )
			{
			case NoteDecision.GREAT:
				nGreat++;
				nCombo++;
				m_decideCombo++;
				m_decideTotal += NoteSettings.AccuracyScore.great;
				m_decideCount++;

				curHP += m_decideHealth.great * m_activeSkill.regenHPRatio;

				if ( nCombo > nMaxCombo )
				{
					nMaxCombo = nCombo;
				}
				break;
			case NoteDecision.COOL:
				nCool++;
				nCombo++;
				m_decideCombo++;
				m_decideTotal += NoteSettings.AccuracyScore.cool;
				m_decideCount++;

				curHP += m_decideHealth.cool * m_activeSkill.regenHPRatio;

				if ( nCombo > nMaxCombo )
				{
					nMaxCombo = nCombo;
				}
				break;
			case NoteDecision.GOOD:
				nGood++;
				nCombo++;
				m_decideCombo++;
				m_decideTotal += NoteSettings.AccuracyScore.good;
				m_decideCount++;

				curHP += m_decideHealth.good * m_activeSkill.regenHPRatio;

				if ( nCombo > nMaxCombo )
				{
					nMaxCombo = nCombo;
				}
				break;
			// A bad keeps and extends the combo but still costs HP.
			case NoteDecision.BAD:
				nBad++;
				nCombo++;
				m_decideCombo++;
				m_decideTotal += NoteSettings.AccuracyScore.bad;
				m_decideCount++;

				SetDamage( Mathf.Abs( m_decideHealth.bad ) );
				if ( nCombo > nMaxCombo )
				{
					nMaxCombo = nCombo;
				}
				break;
			// A miss counts towards decideCount but adds nothing to the accuracy total, which
			// lowers accuracy.
			case NoteDecision.MISS:
				nMiss++;
				nCombo = 0;
				m_decideCombo = 0;
				m_decideCount++;

				if( onMissEvent != null ) { onMissEvent( ); }

				SetDamage( Mathf.Abs( m_decideHealth.miss ) );
				break;
			}

			// Equality makes onNoteEndEvent fire once, when the last judged note reaches the total
			// for the current mode.
			if ( PlayInfo.isHalfMode )
			{
				if ( m_decideCount == nHalfNoteCount )
				{
					finished = true;
					if( onNoteEndEvent != null ) { onNoteEndEvent(); }
				}
			}
			else if ( m_decideCount == nNoteCount )
			{
				finished = true;
				if( onNoteEndEvent != null ) { onNoteEndEvent(); }
			}

			return decide;
		}

		/// <summary>
		/// The first call sets failed and raises onFailedEvent; later calls do nothing.
		/// </summary>
		public void SetFail()
		{
			if ( !failed )
			{
				failed = true;
				if( onFailedEvent != null ) { onFailedEvent( this ); }
			}
		}

		/// <summary>
		/// A capsule takes the whole bomb; otherwise its damage goes through SetDamage.
		/// </summary>
		public void SetBomb( float damage )
		{
			if ( m_activeSkill.capsuleCount > 0 )
			{
				if( onActivePassiveBuffEvent != null ) { onActivePassiveBuffEvent( SecondaryAttribute.PassiveCapsule, m_activeSkill.capsuleCount - 1 ); }
			}
			else
			{
				SetDamage( damage );
			}
		}

		public void SetDamage( float damage )
		{
			if ( failed )
			{
				return;
			}

			// The skill's damage ratio scales the hit first; a result of zero or less is ignored.
			damage *= m_activeSkill.damageRatio;

			if ( damage <= 0.0f )
			{
				return;
			}

			float prevHP = curHP;
			float nextHP = curHP - damage;

			// A barrier keeps HP at 10% of max: maxHP 200, curHP 30 and damage 15 give 15, so HP
			// is set to 20 and the damage event reports 10.
			if ( m_activeSkill.hasBarrier && nextHP <= maxHP * 0.1f )
			{
				curHP = maxHP * 0.1f;
				if( onActivePassiveBuffEvent != null ) { onActivePassiveBuffEvent( SecondaryAttribute.PassiveBarrier, m_activeSkill.barrierTime ); }
			}
			else if ( nextHP <= 0.0f && !failed )
			{
				// Tutorial and tool modes leave 1 HP so the player never dies there; other modes
				// go to zero and LateUpdate then fails the play.
				switch( PlayInfo.gameMode )
				{
					case GameMode.TUTORIAL:
						curHP = 1.0f;
						break;
					case GameMode.TOOL:
						curHP = 1.0f;
						break;
					default:
						curHP = 0.0f;
						break;
				}
			}
			else
			{
				curHP = nextHP;
			}

			nMinHP = ( int ) Mathf.Min( nMinHP, curHP );
			// Reports the HP really lost, which the barrier or the floor can make less than the
			// damage asked for.
			if( curHP < prevHP && onDamageEvent != null )
			{
				onDamageEvent( prevHP - curHP );
			}
		}

		public void PlayComplete( bool bPlayFinish )
		{
			this.finished = bPlayFinish;
			if( onPlayComplete != null ) { onPlayComplete( this ); }
		}

		public double GetDecideScore( NoteDecision decide )
		{
			if ( failed )
			{
				return 0;
			}

			switch ( decide )
			{
			case NoteDecision.GREAT:
				return m_scoreRate.greatScore;
			case NoteDecision.COOL:
				return m_scoreRate.coolScore;
			case NoteDecision.GOOD:
				return m_scoreRate.goodScore;
			case NoteDecision.BAD:
				return m_scoreRate.badScore;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Adds straight to the score and nCombo, leaving m_decideCombo and nMaxCombo alone;
		/// returns the added score truncated, and raises the event only when that is positive.
		/// </summary>
		public int AddNoteScore( double addScore, int addCombo )
		{
			if ( failed )
			{
				return 0;
			}

			curScore += addScore;
			nCombo += addCombo;

			int fScore = ( int )addScore;
			if( fScore > 0 && onAddScoreEvent != null )
			{
				onAddScoreEvent( fScore );
			}

			return fScore;
		}

		public void SetHeal( float ratio )
		{
			// Heals a share of maxHP: maxHP 200, ratio 0.1 and curHP 150 give 170.
			float heal = Mathf.Min( maxHP, curHP + maxHP * ratio );
			if ( curHP != heal )
			{
				curHP = heal;
			}
		}

		public void SetVampireHeal( float damage )
		{
			// Heals by the damage dealt times the skill's vampire ratio, capped at maxHP.
			damage = m_activeSkill.vampireRatio * damage;

			float heal = Mathf.Min( maxHP, curHP + damage );
			if ( curHP != heal )
			{
				curHP = heal;
			}
		}

		public void SetManaBurn( float ratio )
		{
			// Burns a share of maxMP scaled by the damage ratio, kept between zero and maxMP:
			// maxMP 100, ratio 0.2 and damage ratio 1 take off 20.
			curMP = Mathf.Clamp( curMP - maxMP * ratio * m_activeSkill.damageRatio, 0.0f, maxMP );
		}

		public void NotePress( int id, NoteDecision decision )
		{
			if( onNotePressEvent != null ) { onNotePressEvent( id, decision ); }
		}

		public void SetReplayScore( int score )
		{
			// Has effect only in replay mode, where it sets the total score rather than adding to
			// it.
			if ( PlayInfo.gameMode == GameMode.REPLAY )
			{
				curScore = score;
			}
		}

		/// <summary>
		/// Marks the replay failed and empties HP without raising onFailedEvent; the HP event still
		/// fires if HP changes.
		/// </summary>
		public void SetReplayFailed()
		{
			failed = true;
			curHP = 0.0f;			
		}

		public void ActivePrimarySkill( PrimaryAttribute attr, int value )
		{
			m_activeSkill.AddActiveSkill( attr, value );
		}

		public void DeacivePrimarySkill( PrimaryAttribute attr )
		{
			m_activeSkill.RemoveActiveSkill( attr );
		}

		public void ActiveSecondarySkill( SecondaryAttribute attr, int value )
		{
			m_activeSkill.AddActiveSkill( attr, value );
		}

		public void DeactiveSecondarySkill( SecondaryAttribute attr )
		{
			m_activeSkill.RemoveActiveSkill( attr );
		}

		public bool UseStone( int slot_id, Stone stone )
		{
			// Refuses a stone after failure or death, or when mana is short; otherwise takes its
			// cost and then announces it with its slot.
			if ( failed || died || curMP < stone.manaCost )
			{
				return false;
			}

			curMP -= stone.manaCost;
			if( onUseStoneEvent != null ) { onUseStoneEvent( slot_id, stone ); }

			return true;
		}
		/// <summary>
		/// Announces a stone on slot 0 with no mana check or cost.
		/// </summary>
		public void TestStone( Stone stone ) {
			if( onUseStoneEvent != null ) { onUseStoneEvent( 0, stone ); } 
		}

		public void ReceiveStone( Stone stone )
		{
			if ( failed || died )
			{
				return;
			}

			if( onReceiveStoneEvent != null ) { onReceiveStoneEvent( stone ); } 
		}

		public MusicRank Rank
		{
			get
			{
				// A failed play always ranks F, whatever its accuracy.
				if ( !failed )
				{
					return NoteSettings.GetRank( accuracy );
				}
				else
				{
					return MusicRank.RANK_F;
				}
			}
		}
	}
}
