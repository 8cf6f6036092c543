/*
 * Runs a long hold note. Play puts it at the start position and registers it under its key, and
 * Update moves it to the key's touch zone. There it waits for a press, pays the note's score in
 * ticks at each comboTimes entry while held, and shrinks the trailing line until longTime.
 * OnTouchDown judges the head and OnTouchUp judges the release, both reporting through SendDecide
 * and NotePress. Stop records the score, pays unpaid ticks for a judged, non-missed note and
 * unregisters the key. The STOP state then waits for the press effect to end before RemoveNote and
 * Reset. In replay, recorded touch and decide times fire from a TimeAction queue instead of live
 * input.
 */
using UnityEngine;

public class UILongNote : UINote
{
	//
	// 상수 변수
	//
	private const float LineMaxLength = 100.0f;
	private const float LineLength = 40.0f;

#pragma warning disable 0169, 0618, 0626
	public Transform moveTransform;
	public UILongPress notePress;
	public Color lineStartColor = Color.white;
	public Color lineEndColor = Color.white;
	public SpriteRenderer lineRenderer;
	public Color lineMiss = Color.white;
#pragma warning restore 0169, 0618, 0626

	/// <summary>
	/// The y scale of 100 matches LineMaxLength, so the line starts at full length.
	/// </summary>
	private static Vector3 LineScale = new Vector3(1.0f, 100.0f, 1.0f);

	//
	// 프로퍼티
	//
	/// <summary>롱 시간</summary>
	public float longTime { get { return m_noteData.longTime - UINote.noteSync; } }

	/// <summary>노트 시간</summary>
	private float noteTime { get { return m_noteData.playTime - UINote.noteSync; } }

	/// <summary>지속 시간</summary>
	private float duration { get { return UINote.showTime - UINote.noteSync; } }

	// 하위 프로퍼티
	public override PriveRen.NoteType noteType { get { return PriveRen.NoteType.LONG; } }

	//
	// 하위 클래스 재정의
	// 
	// <summary>초기화</summary>
	private void Awake()
	{
		m_lineTR = lineRenderer.transform;
	}

	// <summary>해제</summary>
	public override void Reset()
	{
		m_state = NoteState.NONE;
		m_decide = PriveRen.NoteDecision.NONE;

		m_noteData = null;

		m_bPressed = false;
		m_bSkipMiss = false;

		m_scoreRemain = 0.0d;

		m_touchTime = 0.0f;

		notePress.Stop();

		if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>멈춤</summary>
	public override void Stop()
	{
		// Stop returns early when already stopping or idle, so OnTouchUp and the Update branches
		// may both reach it safely.
		if (m_state == NoteState.STOP || m_state == NoteState.NONE)
		{
			return;
		}

		// 현재 점수 기록
		if (PriveRen.PlayInfo.recordData != null)
			PriveRen.PlayInfo.recordData.AddScore(UINote.currentTime + 0.05f, UINote.currentScore);

		// 처리 중인 노트 리스트에서 해제
		RemoveKey(m_noteData.key, this);

		m_state = NoteState.STOP;
		m_bPressed = false;
		m_bSkipMiss = false;

		lineRenderer.enabled = false;

		// 남은 보너스 점수 적용
		if (isReplay == false && m_iExtraScore < m_noteData.comboTimes.Count
			&& m_decide != PriveRen.NoteDecision.MISS && m_decide != PriveRen.NoteDecision.NONE)
		{
			// 보너스 점수 추가
			AddExtraScore(m_scoreRemain, m_noteData.comboTimes.Count - m_iExtraScore);
		}
		// Remaining ticks are paid above in one go, for example with 10 combo times and 7 already
		// paid, the leftover m_scoreRemain is added as 3 ticks.
		m_iExtraScore = 0;

		m_scoreTick = 0.0d;
		m_scoreRemain = 0.0d;

		notePress.Stop();

		// The line's sorting order is handed back through UINote.releaseDepth.
		UINote.releaseDepth = lineRenderer.sortingOrder;
	}

	/// <summary>네임드 Play</summary>
	public override void Play(PriveRen.INote noteData)
	{
		m_noteData = noteData;

		m_state = NoteState.MOVING;
		m_decide = PriveRen.NoteDecision.NONE;
		moveTransform.localPosition = UINote.startPosition;
		m_moveTo = PriveRen.NoteKeyTypeExtensions.ToPosition(m_noteData.key);

		m_touchTime = 0.0f;
		notePress.Init(noteData.isDuel);
		notePress.noteColor = UINote.startColor;

		m_iExtraScore = 0;

		// m_longLength is the span from Play to the raw long end, for example longTime 3.0 at
		// currentTime 1.0 gives 2.0 s, and it scales the line shrink ratio in Update.
		m_longLength = noteData.longTime - UINote.currentTime;

		m_lineScale = LineScale;
		m_lineTR.localScale = m_lineScale;
		m_lineTR.localRotation = PriveRen.NoteKeyTypeExtensions.ToRotate(m_noteData.key);

		lineRenderer.sortingOrder = UINote.nextDepth;
		lineRenderer.color = lineStartColor;
		lineRenderer.enabled = true;

		if (m_noteData.isDuel)
		{
			notePress.duelColor = UINote.duelStartColor;
		}

		if (isReplay)
		{
			// Replay queues exactly two actions. A recorded touch gives a touch and a decide-stop.
			// No touch gives a miss at playTime plus badTime and a stop at longTime.
			m_timeAction.Clear();

			var touchTime = PriveRen.PlayInfo.replayData.TouchTime(m_noteData.id);
			var decideTime = PriveRen.PlayInfo.replayData.DecideTime(m_noteData.id);

			// A touch time above 0 is treated as a recorded touch.
			if (touchTime > 0)
			{
				m_timeAction.Add(touchTime, OnReplayTouch);
				m_timeAction.Add(decideTime, OnReplayDecideStop);
			}
			else
			{
				m_timeAction.Add(m_noteData.playTime + UINote.badTime, OnReplayMiss);
				m_timeAction.Add(m_noteData.longTime, OnReplayStop);
			}
		}

		AddKey(m_noteData.key, this);
		base.gameObject.SetActive(true);
	}

	/// <summary>리플레이 터치 발생</summary>
	private void OnReplayTouch()
	{
		m_bPressed = true;
		m_decide = PriveRen.PlayInfo.replayData.Decision(m_noteData.id);

		notePress.Play();

		// 터치 이펙트 발생
		TouchEffect(m_noteData.key, m_noteData.type);

		// 터치 발생 보고
		NotePress(m_noteData.id, m_decide);
	}

	// <summary>리플레이 판정 발생</summary>
	private void OnReplayDecideStop()
	{
		m_bPressed = false;

		// 리플레이 판정
		ReplayDecide(m_noteData.key, m_decide);

		// 터치 발생 보고
		NotePress(m_noteData.id, PriveRen.NoteDecision.NONE);

		Stop();
	}

	/// <summary>리플레이 미스 발생</summary>
	private void OnReplayMiss()
	{
		m_decide = PriveRen.NoteDecision.MISS;
		m_bPressed = false;

		// 리플레이 판정
		ReplayDecide(m_noteData.key, m_decide);

		notePress.SetMiss();
		lineRenderer.color = lineMiss;
	}

	/// <summary>리플레이 종료</summary>
	private void OnReplayStop()
	{
		Stop();
	}

	/// <summary>갱신</summary>
	private void Update()
	{
		switch (m_state)
		{
		case NoteState.NONE:
			return;

		case NoteState.MOVING:
			{
				if (UINote.currentTime <= noteTime)
				{
					// timeRatio climbs from 0 to 1 over the last `duration` seconds before
					// noteTime, and the same ratio blends the note and line colours.
					var timeRatio = 1.0f - ((noteTime - UINote.currentTime) / duration);
					var pos = Vector3.Lerp(UINote.startPosition, m_moveTo, UINote.animationCurve.Evaluate(timeRatio));

					moveTransform.localPosition = pos;
					notePress.noteColor = Color.Lerp(UINote.startColor, Color.white, timeRatio);
					lineRenderer.color = Color.Lerp(lineStartColor, lineEndColor, timeRatio);

					if (m_noteData.isDuel)
					{
						var from = UINote.duelStartColor;
						var to = UINote.duelColor;

						from.a = to.a = Mathf.Lerp(0.4f, 1.0f, timeRatio);
						// The duel highlight pulses with PingPong on Time.time times 10, a full
						// cycle of 0.2 s, while its alpha rises from 0.4 to 1.
						notePress.duelColor = Color.Lerp(from, to, Mathf.PingPong(Time.time * 10.0f, 1.0f));
					}
				}
				else
				{
					// 터치존 위치로 설정하고 눌림 대기
					moveTransform.localPosition = m_moveTo;
					notePress.noteColor = Color.white;
					m_state = NoteState.WAITING;

					if (m_noteData.isDuel)
					{
						notePress.duelEnabled = false;
					}

					// Auto play judges the head as soon as it reaches the touch zone.
					if (UINote.isAuto)
					{
						OnTouchDown();
					}
				}
			}
			break;

		case NoteState.WAITING:
			{
				// Replay skips live waiting, and the queued actions at the end of Update drive the
				// note instead.
				if (isReplay) break;

				if (m_bPressed)
				{
					if (UINote.currentTime <= longTime)
					{
						int scoreCount = 0;
						// One tick is paid for each combo time passed, and several are caught if a
						// frame jumps, for example a score of 300 over 3 times gives ticks of 100,
						// and two passing in one frame add 200 and leave 100.
						while (m_iExtraScore < m_noteData.comboTimes.Count && UINote.currentTime >= m_noteData.comboTimes[m_iExtraScore])
						{
							m_scoreRemain -= m_scoreTick;
							++scoreCount;
							++m_iExtraScore;
						}

						if (scoreCount > 0)
						{
							AddExtraScore(m_scoreTick * scoreCount, scoreCount);
						}
					}
					else
					{
						OnTouchUp();
						Stop();
					}
				}
				else if (m_bSkipMiss)
				{
					if (UINote.currentTime > longTime)
					{
						OnTouchUp();
						Stop();
					}
				}
				else
				{
					// 롱 미싱 상태에서 롱 끝나면 종료
					if (m_decide == PriveRen.NoteDecision.MISS && UINote.currentTime >= longTime)
					{
						Stop();
					}

					// An unpressed note past noteTime plus badTime is sent as a miss. If the
					// decision that follows is not MISS, m_bSkipMiss keeps it alive until
					// longTime, and Stop then pays the ticks.
					if (UINote.currentTime >= noteTime + UINote.badTime && isDecided == false)
					{
						SendDecide(PriveRen.NoteDecision.MISS, PriveRen.NoteKeyType.NONE);

						m_scoreRemain = UINote.GetDecideScore(m_decide);
						
						if (m_decide == PriveRen.NoteDecision.MISS)
						{
							notePress.SetMiss();
							lineRenderer.color = lineMiss;
						}
						else
						{
							m_bSkipMiss = true;
							// 나머지 점수 설정
							m_scoreRemain = UINote.GetDecideScore(m_decide);
							if (m_scoreRemain > 0.0 && m_noteData.comboTimes.Count > 0)
							{
								m_scoreTick = m_scoreRemain / m_noteData.comboTimes.Count;
							}
							else
							{
								m_scoreTick = 0.0d;
							}
						}
					}
				}
			}
			break;

		case NoteState.STOP:
			// In STOP the object stays active until the press effect stops playing, then it
			// unregisters from its note type and resets.
			if (!notePress.isPlaying)
			{
				RemoveNote(m_noteData.type, this);
				Reset();
				return;
			}
			break;
		}

		if (lineRenderer.enabled && m_state != NoteState.NONE)
		{
			if (UINote.currentTime <= longTime)
			{
				// The line shrinks from LineMaxLength toward 0.001, eased by longCurve, for
				// example with m_longLength 2 and 0.5 s left the ratio is 0.75 before the curve.
				var timeRatio = 1.0f - ((longTime - UINote.currentTime) / m_longLength);
				timeRatio = UINote.longCurve.Evaluate(timeRatio);
				m_lineScale.y = Mathf.Lerp(LineMaxLength, 0.001f, timeRatio);
				m_lineTR.localScale = m_lineScale;
			}
			else
			{
				lineRenderer.enabled = false;
			}
		}

		// 리플레이 처리
		if (isReplay && m_state != NoteState.NONE)
		{
			// Every queued action whose time has passed fires in order, so one long frame can run
			// both.
			while (m_timeAction.Count > 0 && UINote.currentTime >= m_timeAction.Time)
			{
				m_timeAction.Fire();
				m_timeAction.Next();
			}
		}
	}

	/// <summary>하위 클래스 재정의, 눌림</summary>
	public override bool OnTouchDown()
	{
		// 누름 상태면 무시
		if (m_bPressed)
		{
			return false;
		}

		// The head is judged once, and any touch after a decision is ignored.
		if (isDecided) return false;

		// 판정
		m_decide = UINote.CheckDecide(moveTransform.localPosition.z, m_noteData.playTime);

		// 판정 없음이면
		if (m_decide == PriveRen.NoteDecision.NONE)
		{
			return false;
		}

		// A NONE result returns above without changing state, so a later touch can still judge the
		// note.
		m_bPressed = true;

		// 미스가 아니라면 누름 상태
		if (m_decide != PriveRen.NoteDecision.MISS)
		{
			// A non-miss press starts the effect and splits the decision score evenly across
			// comboTimes. A zero score or no combo times gives a tick of 0.
			notePress.Play();

			// 누름 시간
			m_touchTime = UINote.currentTime;

			// 나머지 점수 설정
			m_scoreRemain = UINote.GetDecideScore(m_decide);
			if (m_scoreRemain > 0.0 && m_noteData.comboTimes.Count > 0)
			{
				m_scoreTick = m_scoreRemain / m_noteData.comboTimes.Count;
			}
			else
			{
				m_scoreTick = 0.0d;
			}

			// 터치 발생 보고
			NotePress(m_noteData.id, m_decide);
		}
		else
		{
			// 미스 처리
			OnTouchUp();
		}

		return true;
	}

	/// <summary>하위 클래스 재정의, 눌렀다 뗀 것으로 체크</summary>
	public override bool OnTouchUp()
	{
		if (!m_bPressed)
		{
			return false;
		}

		m_bPressed = false;

		var longMoment = false;

		if (UINote.currentTime < m_noteData.longTime)
		{
			// Early release keeps the head decision if enough was held. A hold of 0.15 s or less
			// always counts. Under 0.3 s needs 40%, under 0.6 s needs 50%, and longer needs 75%.
			// For example, playTime 10 and longTime 11 need a release after 10.75.
			var longTime = m_noteData.longTime - m_noteData.playTime;

			if (longTime <= 0.15f)
			{
				longMoment = true;
			}
			else
			{
				var timeRatio = 0.0f;
				if (longTime < 0.3f) timeRatio = 0.4f;
				else if (longTime < 0.6f) timeRatio = 0.5f;
				else timeRatio = 0.75f;

				if (UINote.currentTime > Mathf.Lerp(m_noteData.playTime, m_noteData.longTime, timeRatio))
				{
					longMoment = true;
				}
			}
		}
		else
		{
			// A release after the end counts only within badTime of longTime.
			var offset = Mathf.Abs(UINote.currentTime - m_noteData.longTime);
			if (offset < UINote.badTime)
			{
				longMoment = true;
			}
		}

		if (longMoment)
		{
			SendDecide(m_decide, PriveRen.NoteKeyType.NONE);
		}
		else if (isDecided)
		{
			SendDecide(PriveRen.NoteDecision.MISS, PriveRen.NoteKeyType.NONE);
		}
		else
		{
			SendDecide(PriveRen.NoteDecision.MISS, PriveRen.NoteKeyType.NONE);
			// 나머지 점수 설정
			m_scoreRemain = UINote.GetDecideScore(m_decide);
		}

		NotePress(m_noteData.id, PriveRen.NoteDecision.NONE);

		Stop();

		return true;
	}

	/// <summary>하위 클래스 재정의, 입력 영역 벗어난 걸 체크(다운한 상태에서)</summary>
	public override bool OnTouchOut()
	{
		// Leaving the area while held is handled as a release.
		if (!m_bPressed)
		{
			return false;
		}

		OnTouchUp();

		return true;
	}

	//
	// 멤버 변수
	//
	private bool m_bPressed;
	private bool m_bSkipMiss;
	private Vector3 m_moveTo;
	private int m_iExtraScore;
	private double m_scoreRemain;
	private double m_scoreTick;
	private float m_longLength;
	private Transform m_lineTR;
	/// <summary>
	/// The queue holds two actions, the pair Play adds for each note.
	/// </summary>
	private PriveRen.TimeAction m_timeAction = new PriveRen.TimeAction(2);
	private Vector3 m_lineScale = Vector3.one;
}
