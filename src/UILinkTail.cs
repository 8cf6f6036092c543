/*
 * Animates the tail of a link that runs from one key to the next, and judges whether it is held.
 * Play fixes both key positions and draws a scrolling guide line between them, coloured from a
 * palette shared by all tails. It then registers the tail under the next link's key. Update walks
 * NONE, SLEEP, MOVING, WAITING and back to NONE on UINote.currentTime, bringing the line start to
 * this key and the tail point toward the next key. Touch callbacks act only for the touch id held
 * by the linked UILinkNote, and the tail is judged only after that note is decided while this
 * touch is pressed.
 */
using UnityEngine;

public class UILinkTail : UINote
{
	public LineRenderer linkLine;
	public LineRenderer guideLine;
	public SpriteRenderer noteRenderer;
	public Transform pointTransform;

	//
	// 프로퍼티
	//
	private static NoteOption.LinkOption linkOption { get { return UINote.noteOption.linkOption; } }

	/// <summary>링크 키</summary>
	public PriveRen.NoteKeyType linkKey { get { return m_linkData.nextLink.key; } }
	/// <summary>링크 시간</summary>
	public float linkTime { get { return m_linkData.nextLink.playTime; } }

	/// <summary>노트 시간</summary>
	private float noteTime { get { return m_linkData.playTime - UINote.noteSync; } }

	/// <summary>지속 시간</summary>
	private float duration { get { return UINote.showTime - UINote.noteSync; } }

	// 하위 프로퍼티
	public override PriveRen.NoteType noteType { get { return PriveRen.NoteType.LINKTAIL; } }

	//
	// 하위 클래스 재정의
	//
	/// <summary>초기화</summary>
	private void Awake()
	{
		guideLine.sortingOrder = 2;
		m_guideMat = guideLine.material;
	}

	// <summary>해제</summary>
	public override void Reset()
	{
		m_state = NoteState.NONE;
		m_decide = PriveRen.NoteDecision.NONE;

		m_bPressed = false;
		m_linkData = null;
		m_linkNote = null;

		if (base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>멈춤</summary>
	public override void Stop()
	{
		// Stop does nothing when already stopped or when Reset has cleared m_linkData, so repeated
		// calls are harmless.
		if (m_state == NoteState.STOP || m_linkData == null) return;

		m_state = NoteState.STOP;

		// linkKey reads m_linkData, so the key must be unregistered before Reset sets it to null.
		RemoveKey(linkKey, this);
		RemoveNote(PriveRen.NoteType.LINKTAIL, this);

		Reset();
		UINote.releaseDepth = noteRenderer.sortingOrder;
	}

	/// <summary>네임드 Play</summary>
	public override void Play(UILinkNote linkNote, PriveRen.NoteLink linkData)
	{
		m_linkNote = linkNote;
		m_linkData = linkData;

		m_state = NoteState.SLEEP;
		m_decide = PriveRen.NoteDecision.NONE;
		m_bPressed = false;

		linkLine.enabled = false;
		noteRenderer.enabled = false;

		m_moveTo = PriveRen.NoteKeyTypeExtensions.ToPosition(linkData.key);
		m_tailMoveTo = PriveRen.NoteKeyTypeExtensions.ToPosition(linkData.nextLink.key);

		// The guide texture offset moves 2 units over one GetLinkTime span, for example 4 units
		// per second when that span is 0.5.
		m_guideScrollSpeed = 2.0f / linkData.GetLinkTime();
		
		//
		// 가이드 라인 세팅
		//
		var from = PriveRen.NoteKeyTypeExtensions.ToPosition(linkData.key);
		var to = PriveRen.NoteKeyTypeExtensions.ToPosition(linkData.nextLink.key);
		// Both ends get the same z shift, so the guide stays flat and only its depth changes.
		from.z += 1.0f;
		to.z += 1.0f;

		var dir = to - from;
		dir.Normalize();
		// The guide is pulled in by 83 units at each end along its direction, for example keys 300
		// apart give a 134-unit line.
		dir *= 83.0f;

		// s_colorIndex is static, so successive tails take the next guideColor entry and wrap back
		// to 0 after the last one.
		if (s_colorIndex >= linkOption.guideColor.Length) s_colorIndex = 0;

		m_guidColor = linkOption.guideColor[s_colorIndex++];
		m_guidColor.start.a = m_guidColor.end.a = 0.3f;

		guideLine.SetPosition(0, from + dir);
		guideLine.SetPosition(1, to - dir);
		guideLine.startColor = m_guidColor.start;
		guideLine.endColor = m_guidColor.end;
		guideLine.enabled = true;

		// Texture repeats follow the full key-to-key distance at 0.02 per unit, for example a
		// 300-unit span tiles 6 times.
		var scale = new Vector2((to - from).magnitude * 0.02f, 1.0f);
		m_guideMat.mainTextureScale = scale;

		//
		// 노트 및 라인 세팅
		//
		pointTransform.localPosition = UINote.startPosition;

		noteRenderer.sortingOrder = UINote.nextDepth;
		noteRenderer.enabled = false;

		if (linkNote.note.isAdjacentLink)
		{
			linkLine.sortingOrder = UINote.nextDepth;
		}
		else
		{
			// A link that is not adjacent draws its line at a fixed, very low sorting order
			// instead of taking the next depth slot.
			linkLine.sortingOrder = -9998;
		}

		linkLine.SetPosition(0, UINote.startPosition);
		linkLine.SetPosition(1, UINote.startPosition);
		linkLine.startColor = linkOption.lineColor.start;
		linkLine.endColor = linkOption.lineColor.endStart;
		linkLine.enabled = false;

		// In replay the tail starts with a GREAT decision instead of being judged from live
		// touches.
		if (isReplay)
		{
			m_decide = PriveRen.NoteDecision.GREAT;
		}

		AddKey(linkKey, this);
		base.gameObject.SetActive(true);
	}

	private void Update()
	{
		switch (m_state)
		{
		case NoteState.NONE:
			return;

		case NoteState.SLEEP:
			{
				// The tail becomes visible `duration` seconds before noteTime, and until then only
				// the guide texture scrolls.
				if (UINote.currentTime >= noteTime - duration)
				{
					linkLine.enabled = true;
					noteRenderer.enabled = true;
					m_state = NoteState.MOVING;
				}
				else
				{
					var offset = m_guideMat.mainTextureOffset;
					offset.x -= Time.deltaTime * m_guideScrollSpeed;
					m_guideMat.mainTextureOffset = offset;
				}
			}
			break;

		case NoteState.MOVING:
			{
				if (UINote.currentTime < noteTime)
				{
					// timeRatio climbs from 0 to 1 over the last `duration` seconds, for example
					// with a duration of 1.0 and 0.25 s left it is 0.75 before animationCurve
					// shapes it.
					var timeRatio = 1.0f - ((noteTime - UINote.currentTime) / duration);
					var pos = Vector3.Lerp(UINote.startPosition, m_moveTo, UINote.animationCurve.Evaluate(timeRatio));
					// The line start is lifted 4 on z here, and the tail end below is lowered 4,
					// so the two ends sit at different depths.
					pos.z += 4.0f;
					linkLine.SetPosition(0, pos);

					// Guide alpha rises from 0.3 to 1 as the head approaches, and a missed link
					// shows gray instead of its palette colour.
					if (m_decide == PriveRen.NoteDecision.MISS)
					{
						var outlineColor = Color.gray;
						outlineColor.a = Mathf.Lerp(0.3f, 1.0f, timeRatio);
						guideLine.startColor = outlineColor;
						guideLine.endColor = outlineColor;
					}
					else
					{
						m_guidColor.start.a = m_guidColor.end.a = Mathf.Lerp(0.3f, 1.0f, timeRatio);
						guideLine.startColor = m_guidColor.start;
						guideLine.endColor = m_guidColor.end;
					}

					var guideOffset = m_guideMat.mainTextureOffset;
					guideOffset.x -= Time.deltaTime * m_guideScrollSpeed;
					m_guideMat.mainTextureOffset = guideOffset;
				}
				else
				{
					// Once the head arrives, the line start follows the linked note's press effect
					// for the rest of the hold.
					linkLine.SetPosition(0, m_linkNote.notePress.localPosition);
					m_state = NoteState.WAITING;
					// Auto play passes true, so OnTouchDown only records the press, and the GREAT
					// decision is set later by the Update checks.
					if (UINote.isAuto && !isDecided)
					{
						OnTouchDown(true);
					}
				}
			}
			break;

		case NoteState.WAITING:
			{
				var nextTime = m_linkData.nextLink.playTime;

				if (UINote.currentTime < nextTime)
				{
					var offset = m_guideMat.mainTextureOffset;
					offset.x -= Time.deltaTime * m_guideScrollSpeed;
					m_guideMat.mainTextureOffset = offset;

					linkLine.SetPosition(0, m_linkNote.notePress.localPosition);
				}
				else if (isDecided == false)
				{
					// After the next link's time, the tail has coolTime seconds to be judged while
					// held once the head is decided. Otherwise both the tail and the head note are
					// set to MISS.
					if (UINote.currentTime < nextTime + UINote.coolTime)
					{
						if (m_bPressed && m_linkNote.isDecided)
						{
							m_decide = UINote.isAuto ? PriveRen.NoteDecision.GREAT : UINote.CheckDecide(pointTransform.localPosition.z, nextTime);
						}
					}
					else
					{
						m_decide = PriveRen.NoteDecision.MISS;
						m_linkNote.SetMiss();
						m_state = NoteState.NONE;
					}
				}
				else
				{
					m_state = NoteState.NONE;
				}
			}
			break;

		case NoteState.STOP:
			break;
		}

		// The tail movement below runs in every state except NONE, STOP included.
		if (m_state == NoteState.NONE) { return; }

		if (linkLine.enabled)
		{
			// The tail point uses the same curve as the head but is timed to the next link's play
			// time minus noteSync, so it reaches m_tailMoveTo at that moment.
			if (UINote.currentTime < m_linkData.nextLink.playTime - UINote.noteSync)
			{
				var linkTime = m_linkData.nextLink.playTime - UINote.noteSync;
				var timeRatio = 1.0f - ((linkTime - UINote.currentTime) / duration);
				var pos = Vector3.Lerp(UINote.startPosition, m_tailMoveTo, UINote.animationCurve.Evaluate(timeRatio));

				pointTransform.localPosition = pos;
				pos.z -= 4.0f;
				linkLine.SetPosition(1, pos);

				// While the tail travels, it is judged every frame as long as it is pressed and
				// the head is decided.
				if (!isDecided && m_bPressed && m_linkNote.isDecided)
				{
					m_decide = UINote.isAuto ? PriveRen.NoteDecision.GREAT : UINote.CheckDecide(pointTransform.localPosition.z, m_linkData.nextLink.playTime);
				}

				if (m_decide == PriveRen.NoteDecision.MISS)
				{
					var outlineColor = Color.gray;
					// For a missed link the gray guide fades from 1 to 0 as the tail travels.
					outlineColor.a = Mathf.Lerp(1.0f, 0.0f, timeRatio);
					guideLine.startColor = outlineColor;
					guideLine.endColor = outlineColor;
				}
				else
				{
					var endLineColor = Color.Lerp(linkOption.lineColor.endStart, linkOption.lineColor.endEnd, timeRatio);
					linkLine.startColor = linkOption.lineColor.start;
					linkLine.endColor = endLineColor;

					noteRenderer.color = Color.Lerp(linkOption.startLinkColor, linkOption.pointLinkColor, timeRatio);

					m_guidColor.start.a = m_guidColor.end.a = Mathf.Lerp(1.0f, 0.0f, timeRatio);
					guideLine.startColor = m_guidColor.start;
					guideLine.endColor = m_guidColor.end;
				}
			}
			else
			{
				// When the tail reaches the next link's time, the line, guide and point are hidden
				// and the guide alpha is reset to 1.
				linkLine.enabled = false;

				m_guidColor.start.a = m_guidColor.end.a = 1.0f;
				linkLine.enabled = false;
				guideLine.enabled = false;

				noteRenderer.enabled = false;
			}
		}
	}

	/// <summary>하위 클래스 재정의, 눌림 시 체크</summary>
	public override bool OnTouchDown(bool bChecked)
	{
		if (isDecided) return false;

		// Only the touch that owns the head link note may drive this tail.
		if (UICamera.currentTouchID != m_linkNote.touchID)
		{
			return false;
		}

		m_bPressed = true;

		// With bChecked false and the head already decided, the tail is judged at once against the
		// next link's time. A real decision clears the press and returns true.
		if (!bChecked && m_linkNote.isDecided)
		{
			m_decide = UINote.CheckDecide(pointTransform.localPosition.z, m_linkData.nextLink.playTime);

			// 판정이 처리되었으면
			if (m_decide != PriveRen.NoteDecision.NONE)
			{
				m_bPressed = false;
				return true;
			}
		}

		return false;
	}

	/// <summary>하위 클래스 재정의, 눌렀다 뗀 것으로 체크</summary>
	public override bool OnTouchUp()
	{
		// Release and leaving the area both just clear the press for the owning touch and return
		// false, so neither one consumes the event.
		if (UICamera.currentTouchID != m_linkNote.touchID)
		{
			return false;
		}

		m_bPressed = false;
		return false;
	}

	/// <summary>하위 클래스 재정의, 입력 영역 벗어난 걸 체크(다운한 상태에서)</summary>
	public override bool OnTouchOut()
	{
		if (UICamera.currentTouchID != m_linkNote.touchID)
		{
			return false;
		}

		m_bPressed = false;
		return false;
	}

	/// <summary>하위 클래스 재정의, miss 처리</summary>
	public override bool SetMiss()
	{
		m_bPressed = false;
		m_decide = PriveRen.NoteDecision.MISS;

		// Miss colours are the link colours multiplied component by component by the missLinkColor
		// tint.
		linkLine.startColor = linkOption.startLinkColor * linkOption.missLinkColor;
		linkLine.endColor = linkOption.pointLinkColor * linkOption.missLinkColor;
		noteRenderer.color = linkLine.endColor;
		return true;
	}

	/// <summary>강제 판정</summary>
	/// <param name="decide">판정 타입</param>
	public void SetForceDecide(PriveRen.NoteDecision decide)
	{
		// Sets the decision directly, without any touch or timing check.
		m_bPressed = false;
		m_decide = decide;
	}

	//
	// 정적 멤버 변수
	//
	private static int s_colorIndex = 0;

	//
	// 멤버 변수
	//
	private NoteOption.GuideColor m_guidColor;
	private bool m_bPressed;
	private UILinkNote m_linkNote;
	private PriveRen.NoteLink m_linkData;
	private Vector3 m_moveTo;
	private Vector3 m_tailMoveTo;
	private float m_guideScrollSpeed;

	private Material m_guideMat;
}
