/*
 * Plays a rhythm-game chart: it turns a NoteTrack into one linked list of notes per key lane, a
 * linked chain of timed sounds, and a ring of measure-line renderers. Update advances the clock,
 * plays due sounds, scrolls the measure lines and the visible notes toward the judge line at y =
 * 0, and counts notes that pass too far as misses. KeyDown, KeyUp and the KeyDrag methods judge
 * the lane's current note by its distance from the judge line through DecideNote. Each lane keeps
 * four cursors into its list: start (head), hide (oldest drawn), cur (next to judge) and show
 * (next to appear). LoadData or LoadTrack must fill these before Play, because Update indexes the
 * cursor arrays.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using PriveRen;
using System;
using System.Collections;
using System.Collections.Generic;

public class XPlayNoteTrack : MonoBehaviour
{
	#region class

	/// <summary>
	/// One node of the sound chain, ordered as the track's note list; Update walks it through next
	/// as the clock reaches each playTime.
	/// </summary>
	class cSound
	{
		public float playTime;
		public AudioClip clip;
		public cSound next;
	}

	/// <summary>
	/// A measure line: the time it marks and the renderer that draws it.
	/// </summary>
	class cTune
	{
		public float playTime;
		public Renderer renderer;
	}

	/// <summary>
	/// Ring buffer over the measure-line renderers. tail is the next line to show and head is the
	/// next line to hide; both wrap to 0 at the end of the list, so lines are reused instead of
	/// created.
	/// </summary>
	class cTuneQueue
	{
		public List<cTune> tunes = new List<cTune>();
		public float nextTime;
		public float timePerTune;

		private int head, tail;

		/// <summary>
		/// Turns every line off and rewinds both indices and nextTime to zero.
		/// </summary>
		public void Reset()
		{
			head = tail = 0;
			nextTime = 0f;

			foreach (var tune in tunes)
			{
				tune.renderer.enabled = false;
			}
		}

		/// <summary>
		/// Reads tunes[tail], so the list must hold at least one line before Update runs.
		/// </summary>
		public cTune show { get { return tunes[tail]; } }

		public cTune hide { get { return tunes[head]; } }

		/// <summary>
		/// Moves tail to the next slot, wrapping: with 3 lines, tail 2 becomes 0. nextTime also
		/// grows by one measure, so it always holds the time of the next line to reveal.
		/// </summary>
		public void ShowNext()
		{
			tail = tail + 1 < tunes.Count ? tail + 1 : 0;
			nextTime += timePerTune;

		}

		public void HideNext()
		{
			head = head + 1 < tunes.Count ? head + 1 : 0;
		}
	}

	class cScore
	{
		public int score;
		public int combo;

		public void Reset()
		{
			score = combo = 0;
		}
	}

	/// <summary>
	/// One point of a slide. key is a lane index relative to the track's lowest key, and decided
	/// turns true once Update has seen the touch on an allowed lane at this point's time.
	/// </summary>
	class cLink
	{
		public float playTime;
		public Vector3 position;
		public float curY;
		public bool decided;
		public int key;
	}

	enum eNoteType
	{
		SHORT,
		LONG,
		SLIDE
	}

	/// <summary>
	/// A playable note and a node in its lane's list. curY is the height of its head above the
	/// judge line and endY the height of its tail; both become negative once that part has passed
	/// the line.
	/// </summary>
	class cNote
	{
		public float playTime;
		public float longTime;

		public eNoteType type;

		public int index;
		public int key;

		public bool pressed;
		/// <summary>
		/// -1 means no touch is tracking this slide; touchKey is the lane currently under that
		/// touch.
		/// </summary>
		public int touchID = -1;
		public int touchKey = -1;

		public GameObject gameObject;
		public Transform transform;
		public XLineRenderer line;

		public AudioClip sound;

		public Vector3 position;
		public float curY;
		public float endY;

		public cNote next;

		public List<cLink> links;

		public TSlideNote slideScript;

		public NoteDecision decide;

		/// <summary>
		/// Shows or hides the note's GameObject, calling SetActive only when the state really
		/// changes.
		/// </summary>
		public bool enabled
		{
			get
			{
				return gameObject.activeSelf;
			}
			set
			{
				if (gameObject.activeSelf != value)
				{
					gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Time at which the note is finished: the hit time for a short note, the end time for long
		/// and slide notes, and 0 for any other type.
		/// </summary>
		public float hideTime
		{
			get
			{
				switch (type)
				{
					case eNoteType.SHORT:
						return playTime;
					case eNoteType.LONG:
						return longTime;
					case eNoteType.SLIDE:
						return longTime;
				}
				return 0;
			}
		}
	}

	#endregion

	/// <summary>
	/// Judge windows in track units. DecideNote tests them in the order great, cool, good, bad and
	/// takes the first match, so each should be at least as large as the one before.
	/// </summary>
	[Serializable]
	public class DecideRate
	{
		public float great;
		public float cool;
		public float good;
		public float bad;
	}

	/// <summary>
	/// Pairs a judgement with a collider; Start copies each collider's world bounds into m_decide.
	/// </summary>
	[Serializable]
	public class DecideRect
	{
		public NoteDecision decide;
		public Collider colliders;
	}


	public string noteID;

	public bool auto;

	public float size;
	public float speed;
	public float iosSyncTime;

	public XPlayInterface interfaceKey4;
	public XPlayInterface interfaceKey5;
	public XPlayInterface interfaceKey6;

	public Transform notePrefab;
	public Transform longPrefab;
	public Transform tunePrefab;
	public Transform slidePrefab;

	public XVisualizer visualizer;

	public AudioSource audioSource;

	public float missLength;

	/// <summary>
	/// How far the animation curve pulls a line or note down just after it appears; hideScale slows
	/// the motion once it has passed the judge line.
	/// </summary>
	private readonly float showScale = 10;
	private readonly float hideScale = 0.85f;
	public float measureScale = 1.8f;

	public float androidSyncTime = 0.26f;

	/// <summary>
	/// Default curve eases from 0 at time 0 to 1 at time 1, so the pull is zero exactly at the
	/// judge line.
	/// </summary>
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));

	public Camera mainCamera;

	public DecideRate decideRate;
	public DecideRect[] decideRect;

	private cScore m_score = new cScore();

	private bool m_bPlaying;
	/// <summary>
	/// m_fCurTime is the play clock in seconds, m_fPlayTime the track length, m_fMove the scroll
	/// speed in units per second, m_fShowTime how long before its time a note appears, and
	/// m_fHideTime how long after its time a measure line stays visible.
	/// </summary>
	private float m_fCurTime;
	private float m_fPlayTime;
	private float m_fMove;
	private float m_fShowTime;
	private float m_fHideTime;

	private cTuneQueue m_tune = new cTuneQueue();
	private NoteTrack noteTrack;
	private XPlayInterface curInterface;

	private cSound m_bgmSound;
	private cSound m_curSound;
	private cSound m_startSound;

	/// <summary>
	/// Per-lane cursors into the note lists, all indexed by lane relative to the track's lowest
	/// key.
	/// </summary>
	private cNote[] m_curNote;
	private cNote[] m_hideNote;
	private cNote[] m_showNote;
	private cNote[] m_startNote;

	// 4, 5, 6 키 노트 판정 체크 범위
	private Rect[] m_decide;

	private Vector3[] m_keyPos;

	public TUserInterface userInterface;

	public float currentTime { get { return m_fCurTime; } }
	public float endTime { get { return m_fPlayTime; } }
	/// <summary>
	/// Fraction of the track played, from 0 to 1; 0 while no track length is known.
	/// </summary>
	public float playPosition { get { return m_fPlayTime > 0 ? m_fCurTime / m_fPlayTime : 0; } }
	public bool isPlaying { get { return m_bPlaying; } }

	#region [ MonoBehaviour ]

	/// <summary>
	/// Speed is clamped to at least 0.1 because m_fMove is multiplied by it and then divided into
	/// the show and hide times.
	/// </summary>
	void Awake()
	{
		if (speed < 0.1f)
		{
			speed = 0.1f;
		}

		interfaceKey4.gameObject.SetActive(false);
		interfaceKey5.gameObject.SetActive(false);
		interfaceKey6.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds the judge rectangles from the colliders, then loads a chart only in tool mode. With
	/// no chart path it switches to the StumPlayer scene.
	/// </summary>
	void Start()
	{
		m_decide = new Rect[decideRect.Length];
		for (int i = 0; i < decideRect.Length; i++)
		{
			m_decide[i].center = decideRect[i].colliders.bounds.center;
			m_decide[i].size = decideRect[i].colliders.bounds.size;
		}
		
		if (PlayInfo.notePath == null)
		{
			SceneManager.LoadScene("StumPlayer");
			return;
		}

		if (PlayInfo.gameMode == GameMode.TOOL)
		{
            Debug.Log("Now tool mode playing...");
			if (PlayInfo.notePath != null)
			{
				noteTrack = NoteTrack.Create(PlayInfo.notePath, MirrorMode.None);
				if (noteTrack != null)
				{
					LoadData(noteTrack);
				}
			}
			return;
		}
    }

	/// <summary>
	/// Per frame: Escape quits, then while playing the clock moves by deltaTime rather than by the
	/// audio position.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
		if (m_bPlaying)
		{
			Vector3 pos = Vector3.zero;
			m_fCurTime += Time.deltaTime;
			// Passing the track end calls Stop, which also rewinds every cursor for a replay.
			if (m_fCurTime > m_fPlayTime)
			{
				Stop();
				return;
			}

			// Auto mode presses each lane whose current note is due. For a long note it passes the
			// hold length and fires only until the note is marked pressed. Short notes keep firing
			// every frame until the note leaves m_curNote.
			if (auto)
			{
				for (int i = 0; i < m_curNote.Length; i++)
				{
					if (m_curNote[i] == null)
						continue;
					if (m_curNote[i].longTime > 0)
					{
						if (!m_curNote[i].pressed && m_fCurTime >= m_curNote[i].playTime)
						{
							curInterface.AutoKeyEvent(i, m_curNote[i].longTime - m_curNote[i].playTime);
						}
					}
					else
					{
						if (m_fCurTime >= m_curNote[i].playTime)
						{
							curInterface.AutoKeyEvent(i, 0);
						}
					}
				}
			}
			// A while loop plays every sound that fell due this frame, so a long frame catches up.
			// The chain is time-ordered, so the loop stops at the first future sound. The
			// background sound uses Play on the clip LoadData assigned, and all other sounds use
			// PlayOneShot.
			while (m_curSound != null && (m_fCurTime >= m_curSound.playTime))
			{
				if (m_curSound == m_bgmSound)
				{
					audioSource.Play();
				}
				else
				{
					audioSource.PlayOneShot(m_curSound.clip);
				}
				m_curSound = m_curSound.next;
			}

			// 눈금 hide
			if (m_fCurTime - m_fHideTime >= m_tune.hide.playTime)
			{
				m_tune.hide.renderer.enabled = false;
				m_tune.HideNext();
			}

			// 눈금 show
			if (m_fCurTime + m_fShowTime >= m_tune.nextTime)
			{
				pos = Vector3.zero;
				pos.y = showScale * animationCurve.Evaluate(1);
				m_tune.show.playTime = m_tune.nextTime;
				m_tune.show.renderer.transform.localPosition = pos;
				m_tune.show.renderer.enabled = true;

				m_tune.ShowNext();
			}

			// 눈금 pos
			float t;
			foreach (var tune in m_tune.tunes)
			{
				if (!tune.renderer.enabled)
				{
					continue;
				}
				t = tune.playTime - m_fCurTime;
				pos = Vector3.zero;
				if (t >= 0)
				{
					// Before its time, a point sits at t·m_fMove minus the curve's pull, reaching
					// 0 at t = 0. After its time it keeps falling at only (1 − 0.85) = 15% of that
					// speed.
					pos.y = t * m_fMove - showScale * animationCurve.Evaluate(t / m_fShowTime);
				}
				else
				{
					pos.y = (1 - hideScale) * t * m_fMove;
				}
				tune.renderer.transform.localPosition = pos;
			}
			for (int i = 0; i < m_curNote.Length; i++)
			{
				cNote cur;
				// At most one note per lane is revealed per frame, once it is within m_fShowTime
				// of its hit time.
				if (m_showNote[i] != null && (m_fCurTime + m_fShowTime >= m_showNote[i].playTime))
				{
					m_showNote[i].enabled = true;
					m_showNote[i] = m_showNote[i].next;
				}
                // The hide cursor moves past a note once its tail is beyond the bad window; the
                // note is disabled by the miss or hit code, not here.
                if (m_hideNote[i] != null && m_hideNote[i].endY < -decideRate.bad)
                {
                    m_hideNote[i] = m_hideNote[i].next;
                }

				// Redraws every revealed, unhidden note of the lane, from the hide cursor up to
				// but not including the show cursor.
				for (cur = m_hideNote[i]; cur != m_showNote[i]; cur = cur.next)
				{
					switch (cur.type)
					{
						case eNoteType.SHORT:
							t = cur.playTime - m_fCurTime;
							pos = cur.position;
							cur.curY = t >= 0 ? t * m_fMove - showScale * animationCurve.Evaluate(t / m_fShowTime) : (1 - hideScale) * t * m_fMove;
							pos.y = cur.curY;
							cur.transform.localPosition = pos;
							break;

						// Long notes place both ends of their line: point 0 at the head time and
						// point 1 at the end time.
						case eNoteType.LONG:
							t = cur.playTime - m_fCurTime;
							pos = cur.position;
							cur.curY = t >= 0 ? t * m_fMove - showScale * animationCurve.Evaluate(t / m_fShowTime) : (1 - hideScale) * t * m_fMove;
							pos.y = cur.curY;

							cur.line.SetPosition(0, pos);

							t = cur.longTime - m_fCurTime;
							pos = cur.position;
							cur.endY = t >= 0 ? t * m_fMove - showScale * animationCurve.Evaluate(t / m_fShowTime) : (1 - hideScale) * t * m_fMove;
							pos.y = cur.endY;

							cur.line.SetPosition(1, pos);
							break;

						// Each slide point gets its own height. The note's curY follows the first
						// point and endY the last, which the judge code uses.
						case eNoteType.SLIDE:
							for (int j = 0; j < cur.links.Count; j++)
							{
								t = cur.links[j].playTime - m_fCurTime;
								pos = cur.links[j].position;
								cur.links[j].curY = t >= 0 ? t * m_fMove - showScale * animationCurve.Evaluate(t / m_fShowTime) : (1 - hideScale) * t * m_fMove;
								if (j == 0)
								{
									cur.curY = cur.links[j].curY;
								}
								pos.y = cur.links[j].curY;
								cur.line.SetPosition(j, pos);
							}
							cur.endY = pos.y;
							break;
					}
					// This miss check sits inside the drawing loop, so it runs once for each drawn
					// note of the lane every frame and can move m_curNote[i] forward more than
					// once.
					if (m_curNote[i] == null)
						continue;

					switch (m_curNote[i].type)
					{
						case eNoteType.SHORT:
							// A short note that falls below the bad window without a hit resets
							// the combo and is a miss.
							if (m_curNote[i].curY < -decideRate.bad)
							{
								m_score.combo = 0;
								userInterface.SetCombo(m_score.combo);
								userInterface.SetDecide(NoteDecision.MISS);
								m_curNote[i].enabled = false;
								m_curNote[i] = m_curNote[i].next;
							}
							break;
						case eNoteType.LONG:
							// While held, a long note becomes a miss only when its tail has passed
							// below the bad window with no KeyUp yet.
							if (m_curNote[i].pressed)
							{
								if (m_curNote[i].endY < -decideRate.bad)
								{
									// 중간에 놓으면 미스
									m_score.combo = 0;
									m_curNote[i].decide = NoteDecision.MISS;
									userInterface.SetCombo(m_score.combo);
									userInterface.SetDecide(m_curNote[i].decide);
									curInterface.StopDecide(m_curNote[i].index, i);
									m_curNote[i].pressed = false;
									m_curNote[i].enabled = false;
									m_curNote[i] = m_curNote[i].next;
								}
							}
							else if (m_curNote[i].curY < -decideRate.bad)
							{
								// 중간에 안누르면 무조건 미스
								m_score.combo = 0;
								m_curNote[i].decide = NoteDecision.MISS;

								userInterface.SetCombo(m_score.combo);
								userInterface.SetDecide(m_curNote[i].decide);
								curInterface.StopDecide(m_curNote[i].index, i);
								m_curNote[i].enabled = false;
								m_curNote[i] = m_curNote[i].next;
							}
							break;

						case eNoteType.SLIDE:
							if (m_curNote[i].pressed)
							{
								// 중간에 놓으면 미스
								if (m_curNote[i].endY < -decideRate.bad)
								{
									m_score.combo = 0;
									m_curNote[i].decide = NoteDecision.MISS;
									userInterface.SetCombo(m_score.combo);
									userInterface.SetDecide(m_curNote[i].decide);
									curInterface.StopDecide(m_curNote[i].index, -1);
									m_curNote[i].pressed = false;
									m_curNote[i].touchID = -1;
									m_curNote[i].touchKey = -1;
									m_curNote[i].enabled = false;
									m_curNote[i] = m_curNote[i].next;
								}
								// 쳤을 때 중간에 다른곳으로 가면 미스
								else
								{
									// Checks only the first slide point that has fallen due and is
									// not yet decided; break limits this to one point per frame.
									// The touch must be on that point's lane or on the previous
									// point's lane, with prevKey starting at the note's own lane.
									// For lanes 0, 1, 2, at the second point a touch on lane 0 or
									// 1 passes.
									int prevKey = m_curNote[i].key;
									for (int j = 0; j < m_curNote[i].links.Count; j++)										
									{
										if (m_fCurTime >= m_curNote[i].links[j].playTime && !m_curNote[i].links[j].decided)
										{
											if (m_curNote[i].touchKey != m_curNote[i].links[j].key && m_curNote[i].touchKey != prevKey)
											{
												m_score.combo = 0;
												m_curNote[i].decide = NoteDecision.MISS;
												userInterface.SetCombo(m_score.combo);
												userInterface.SetDecide(m_curNote[i].decide);
												curInterface.StopDecide(m_curNote[i].index, -1);
												m_curNote[i].pressed = false;
												m_curNote[i].touchID = -1;
												m_curNote[i].touchKey = -1;
												m_curNote[i].enabled = false;
												m_curNote[i] = m_curNote[i].next;
											}
											else
											{
												m_curNote[i].links[j].decided = true;
											}
											break;
										}
										prevKey = m_curNote[i].links[j].key;
									}
								}
							}
							// 안누르면 무조건 미스
							else if (m_curNote[i].curY < -decideRate.bad)
							{
								m_score.combo = 0;
								m_curNote[i].decide = NoteDecision.MISS;
								userInterface.SetCombo(m_score.combo);
								userInterface.SetDecide(m_curNote[i].decide);
								m_curNote[i].enabled = false;
								m_curNote[i] = m_curNote[i].next;
							}
							break;
					}
				}
			}
		}
	}

	#endregion

	/// <summary>
	/// Starts the clock from zero. The cursors are left as LoadData or Reset set them.
	/// </summary>
	public void Play()
	{
		m_bPlaying = true;
		m_fCurTime = 0;
	}

	// 임시 테스트 용 Pause 후 Resume 기능
	public void Play(float curTime)
	{
		if (m_bPlaying)
		{
			// 이미 플레이 중이면...
			return;
		}
		m_fCurTime = curTime;
		m_bPlaying = true;
		for (int i = 0; i < m_startNote.Length; i++)
		{
			while (m_showNote[i] != null && (m_fCurTime > m_showNote[i].playTime))
			{
				m_showNote[i] = m_hideNote[i] = m_curNote[i] = m_showNote[i].next;
			}
		}

		// Sounds already due are skipped, except the background sound, which is started part way
		// through.
		while (m_curSound != null &&
			   (m_fCurTime >= m_curSound.playTime))
		{
			if (m_curSound == m_bgmSound)
			{
				// Offsets playback by the time elapsed since the clip's start: a clip at 2 s
				// resumed at 10 s starts 8 s in.
				audioSource.time = curTime - m_curSound.playTime;
				audioSource.Play();
			}
			m_curSound = m_curSound.next;
		}
	}

	/// <summary>
	/// Rewinds every lane to its first note and clears pressed, touch and judgement state. All
	/// heights go back to the top of the track, m_fShowTime·m_fMove. Also rewinds the sound chain,
	/// measure lines and score.
	/// </summary>
	public void Reset()
	{
		for (int i = 0; i < m_startNote.Length; i++)
		{
			m_showNote[i] = m_hideNote[i] = m_curNote[i] = m_startNote[i];
			for (cNote n = m_startNote[i]; n != null; n = n.next)
			{
				n.pressed = false;
				n.enabled = false;
				n.touchID = -1;
				n.touchKey = -1;

				n.decide = NoteDecision.NONE;

				n.curY = n.endY = m_fShowTime * m_fMove;
				if (n.links != null)
				{
					foreach (var link in n.links)
					{
						link.curY = m_fShowTime * m_fMove;
						link.decided = false;
					}
				}
			}
		}

		m_curSound = m_startSound;
		m_tune.Reset();
		m_score.Reset();
	}

	/// <summary>
	/// Stops playback, resets state and recentres the track object.
	/// </summary>
	public void Stop()
	{
		StopAllCoroutines();
		m_bPlaying = false;
		m_fCurTime = 0;
		audioSource.Stop();
		Reset();
		gameObject.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// 키가 누르면 판정
	/// </summary>
	/// <param name="key"></param>
	/// <returns>플레이에 사용했다면 true</returns>
	public bool KeyDown(int key)
	{
		if (m_curNote[key] == null)
		{
			return false;
		}

		if (m_curNote[key].type == eNoteType.SHORT)
		{
			cNote minNote = m_curNote[key];
			for (cNote move = m_curNote[key].next; move != null && Mathf.Abs(move.curY) < Mathf.Abs(minNote.curY); minNote = move, move = move.next)
			{ }
			while (m_curNote[key] != minNote)
			{
				m_score.combo = 0;
				m_curNote[key].decide = NoteDecision.MISS;
				m_curNote[key].enabled = false;
				userInterface.SetCombo(m_score.combo);
				userInterface.SetDecide(m_curNote[key].decide);
				m_curNote[key] = m_curNote[key].next;
			}
		}

		switch (m_curNote[key].type)
		{
			case eNoteType.SHORT:
				{
					// A press outside the bad window gives NONE. The note stays current and the
					// method returns false so the press can be used elsewhere.
					m_curNote[key].decide = DecideNote(m_curNote[key].curY);
					if (m_curNote[key].decide != NoteDecision.NONE)
					{
						m_score.combo++;
						userInterface.SetCombo(m_score.combo);
						userInterface.SetDecide(m_curNote[key].decide);
						curInterface.PlayDecide(m_curNote[key].index, key, 0);
						m_curNote[key].enabled = false;
						m_curNote[key] = m_curNote[key].next;
						return true;
					}
				}
				break;
			case eNoteType.LONG:
				{
					// A long note is only marked pressed here; its combo and final judgement come
					// from KeyUp. Slide notes fall through and return false, since dragging
					// handles them.
					if (!m_curNote[key].pressed)
					{
						m_curNote[key].decide = DecideNote(m_curNote[key].curY);
						if (m_curNote[key].decide != NoteDecision.NONE)
						{
							curInterface.PlayDecide(m_curNote[key].index, key, m_curNote[key].longTime - m_curNote[key].playTime);
							m_curNote[key].pressed = true;
							return true;
						}
					}
				}
				break;
		}
		return false;
	}

	/// <summary>
	/// 키 눌림 끝나면 판정
	/// </summary>
	/// <param name="key"></param>
	public void KeyUp(int key)
	{
		if(m_curNote[key] == null)
		{
			return;
		}

		if (m_curNote[key].type == eNoteType.LONG && m_curNote[key].pressed)
		{
			// 허용 범위 내이면 콤보 허용
			m_curNote[key].decide = DecideNote(m_curNote[key].endY);
			if (m_curNote[key].decide != NoteDecision.NONE)
			{
				m_score.combo++;
			}
			else // 벗어났으면 미스
			{
				m_curNote[key].decide = NoteDecision.MISS;
				m_score.combo = 0;
			}
			userInterface.SetCombo(m_score.combo);
			userInterface.SetDecide(m_curNote[key].decide);
			curInterface.StopDecide(m_curNote[key].index, key);
			m_curNote[key].enabled = false;
			m_curNote[key].pressed = false;
			m_curNote[key] = m_curNote[key].next;
		}
	}

	/// <summary>
	/// Starts a slide only if it is neither held nor already judged. A press too far from the line
	/// leaves decide at NONE, so a later press can still start it. The touch ID ties later move and
	/// end events to this slide.
	/// </summary>
	public void KeyDragBegin(int _key, int touchID, Vector3 pos)
	{
		if (m_curNote[_key] == null)
		{
			return;
		}

		if(m_curNote[_key].type != eNoteType.SLIDE)
		{
			return;
		}

		if (!m_curNote[_key].pressed && m_curNote[_key].decide == NoteDecision.NONE)
		{
			m_curNote[_key].decide = DecideNote(m_curNote[_key].curY);
			if (m_curNote[_key].decide != NoteDecision.NONE)
			{
				curInterface.PlayDecide(m_curNote[_key].index, -1, m_curNote[_key].longTime - m_curNote[_key].playTime);
				m_curNote[_key].pressed = true;
				m_curNote[_key].touchID = touchID;
				m_curNote[_key].touchKey = _key;
				m_curNote[_key].slideScript.ShowEffect(mainCamera.ScreenToWorldPoint(pos));
			}
		}
	}

	/// <summary>
	/// Searches every lane, because the touch may have moved away from the slide's starting lane,
	/// and handles only the first slide held by this touch. Lifting on any lane other than the last
	/// point's lane is a miss; otherwise the tail height is judged.
	/// </summary>
	public void KeyDragEnd(int _key, int touchID)
	{
		for (int i = 0; i < m_curNote.Length; i++)
		{
			if (m_curNote[i] == null)
			{
				continue;
			}

			if (m_curNote[i].type != eNoteType.SLIDE)
			{
				continue;
			}

			if (m_curNote[i].pressed && m_curNote[i].touchID == touchID)
			{
				// 마지막 키를 누르지 않으면 미스
				if (m_curNote[i].links[m_curNote[i].links.Count - 1].key != _key)
				{
					m_score.combo = 0;
					m_curNote[i].decide = NoteDecision.MISS;
					userInterface.SetCombo(m_score.combo);
					userInterface.SetDecide(m_curNote[i].decide);
					curInterface.StopDecide(m_curNote[i].index, -1);
					m_curNote[i].slideScript.HideEffect();
					m_curNote[i].pressed = false;
					m_curNote[i].touchID = -1;
					m_curNote[i].enabled = false;
					m_curNote[i] = m_curNote[i].next;
				}

				// 허용 범위 내이면 콤보 허용
				else
				{
					m_curNote[i].decide = DecideNote(m_curNote[i].endY);
					if (m_curNote[i].decide != NoteDecision.NONE)
					{
						m_score.combo++;
					}
					else // 벗어났으면 미스
					{
						m_curNote[i].decide = NoteDecision.MISS;
						m_score.combo = 0;
					}
					userInterface.SetCombo(m_score.combo);
					userInterface.SetDecide(m_curNote[i].decide);
					curInterface.StopDecide(m_curNote[i].index, -1);
					m_curNote[i].slideScript.HideEffect();
					m_curNote[i].enabled = false;
					m_curNote[i].pressed = false;
					m_curNote[i].touchID = -1;
					m_curNote[i] = m_curNote[i].next;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Records the lane under the touch; Update compares it with each slide point as that point
	/// falls due.
	/// </summary>
	public void KeyDragMove(int _key, int touchID, Vector3 pos)
	{
		for (int i = 0; i < m_curNote.Length; i++)
		{
			if (m_curNote[i] == null)
			{
				continue;
			}

			if (m_curNote[i].type != eNoteType.SLIDE)
			{
				continue;
			}

			if (m_curNote[i].pressed && m_curNote[i].touchID == touchID)
			{
				m_curNote[i].touchKey = _key;
				Vector3 focus = mainCamera.ScreenToWorldPoint(pos);
				m_curNote[i].slideScript.MoveEffect(focus);
				break;
			}
		}
	}

	/// <summary>
	/// Maps distance from the judge line to a judgement, ignoring sign. With great 0.5, cool 1,
	/// good 1.5 and bad 2, y = −1.2 gives GOOD and y = 2.5 gives NONE.
	/// </summary>
	NoteDecision DecideNote(float y)
	{
		float absY = Mathf.Abs(y);
		NoteDecision decide = NoteDecision.NONE;
		if (absY <= decideRate.great)
		{
			decide = NoteDecision.GREAT;
		}
		else if (absY <= decideRate.cool)
		{
			decide = NoteDecision.COOL;
		}
		else if (absY <= decideRate.good)
		{
			decide = NoteDecision.GOOD;
		}
		else if (absY <= decideRate.bad)
		{
			decide = NoteDecision.BAD;
		}
		return decide;
	}

	/// <summary>
	/// Derives the scroll values from tempo, then builds the lists and the measure lines. With
	/// baseTempo 120, size 18, measureScale 1.8 and speed 1: 2 beats/s × 10 × 1 gives m_fMove 20.
	/// m_fShowTime = 18/20 + 10/20 = 1.4 s. m_fHideTime = 3/(20·0.85) ≈ 0.18 s.
	/// </summary>
	public void LoadData(NoteTrack noteTrack)
	{
		m_fPlayTime = noteTrack.playTime;

		// 초당 베이스 비트 수
		double tempo = noteTrack.baseTempo / 60d;

		// 초당 노트트랙에 표시되는 마디 수
		double scale = size / measureScale;

		// 초당 이동 거리
		m_fMove = (float)(tempo * scale * speed);

		// 노트가 노트트랙시작까지 남은 시간
		m_fShowTime = size / m_fMove + showScale / m_fMove;

		// 노트가 노트트랙에서 사라지기까지 남은 시간
		m_fHideTime = 3f / (m_fMove * hideScale);

		// Fewer than four keys are padded to four. Only 4, 5 or 6 keys have an interface; any
		// other count logs an error and stops loading.
		int keyCount = noteTrack.keyCount < 4 ? 4 : noteTrack.keyCount;

		m_curNote = new cNote[keyCount];
		m_hideNote = new cNote[keyCount];
		m_showNote = new cNote[keyCount];
		m_startNote = new cNote[keyCount];
		m_keyPos = new Vector3[keyCount];

		Debug.Log(noteTrack.minKey);
		Debug.Log(noteTrack.maxKey);
		switch (keyCount)
		{
			case 4:
				curInterface = interfaceKey4;
				break;
			case 5:
				curInterface = interfaceKey5;
				break;
			case 6:
				curInterface = interfaceKey6;
				break;
			default:
				Debug.LogError("Invalid Key Count : " + keyCount);
				return;
		}
		curInterface.gameObject.SetActive(true);

		visualizer.audioSource = audioSource;

		cNote[] preNote = new cNote[keyCount];
		cSound preSound = null;

		List<cNote>[] keyNotes = new List<cNote>[keyCount];
		for (int i = 0; i < keyCount; i++)
		{
			keyNotes[i] = new List<cNote>();
			// Lane i holds the chart key minKey + i; the capacity only presizes the list.
			keyNotes[i].Capacity = noteTrack.GetKeyCount(noteTrack.minKey + i);
			m_keyPos[i] = curInterface.GetKeyPosition(i);
			preNote[i] = null;
		}

		float maxSoundLength = 0;
		// Walks the note list once and appends to the sound chain and the lane lists in list
		// order. Update and KeyDown walk these lists forward, so they depend on that order rising
		// in time.
		foreach (var note in noteTrack.noteList)
		{
			if (note.isSound)
			{
				AudioClip clip = noteTrack.GetSound(note.soundID);
				if (clip != null)
				{
					cSound cs = new cSound();
					cs.playTime = note.playTime;
					cs.clip = clip;
					cs.next = null;

					// The longest clip becomes the background sound and the AudioSource's clip; on
					// equal lengths the earlier one stays, because the test is strict.
					if (clip.length > maxSoundLength)
					{
						m_bgmSound = cs;
						maxSoundLength = clip.length;
						audioSource.clip = m_bgmSound.clip;
					}

					if (m_curSound == null)
					{
						m_startSound = m_curSound = cs;
					}

					if (preSound != null)
					{
						preSound.next = cs;
					}
					preSound = cs;
				}
			}
			else if (note.isNote)
			{
				Transform trans = null;
				cNote cn = new cNote();
				cn.index = note.id;
				cn.key = note.key - noteTrack.minKey;
				cn.position = m_keyPos[cn.key];
				cn.playTime = note.playTime;
				cn.sound = noteTrack.GetSound(note.soundID);

				// A slide gets one line vertex per point, each drawn at (m_fShowTime +
				// link.GetLinkTime())·m_fMove. Its end time is the last point's time.
				if (note.isLink)
				{
					trans = Instantiate(slidePrefab, Vector3.zero, Quaternion.identity) as Transform;
					trans.parent = transform;
					trans.localPosition = Vector3.zero;
					trans.localScale = Vector3.one;
					trans.localRotation = Quaternion.identity;

					cn.type = eNoteType.SLIDE;
					cn.curY = m_fShowTime * m_fMove;
					cn.longTime = note.link.GetTail().playTime;
					cn.gameObject = trans.gameObject;
					cn.transform = trans;
					cn.line = trans.GetComponent<XLineRenderer>();
					cn.slideScript = trans.GetComponent<TSlideNote>();

					int linkCount = note.link.GetLinkCount();
					cn.line.SetVertexCount(linkCount);
					cn.links = new List<cLink>(linkCount);
					int count = 0;
					for (NoteLink link = note.link; link != null; link = link.nextLink)
					{
						cLink l = new cLink();
						l.playTime = link.playTime;
						l.key = link.key - noteTrack.minKey;
						l.position = m_keyPos[l.key];
						l.curY = (m_fShowTime + link.GetLinkTime()) * m_fMove;
						cn.links.Add(l);
						if (count == 0)
						{
							cn.curY = l.curY;
						}
						cn.endY = l.curY;
						cn.line.SetPosition(count++, new Vector3(0, l.curY, 0));
					}

					Vector3 keyScale = curInterface.GetKeyScale(cn.key);
					cn.line.SetWidth(keyScale.x, keyScale.x);

					cn.enabled = false;
				}
				else if (note.isLong)
				{
					trans = Instantiate(longPrefab, Vector3.zero, Quaternion.identity) as Transform;
					trans.parent = transform;
					trans.localPosition = Vector3.zero;
					trans.localScale = Vector3.one;
					trans.localRotation = Quaternion.identity;

					cn.type = eNoteType.LONG;
					cn.longTime = note.longTime;
					cn.gameObject = trans.gameObject;
					cn.transform = trans;
					cn.curY = m_fShowTime * m_fMove;
					// The tail starts higher by the hold length: with m_fShowTime 1.4, a 0.5 s
					// hold and m_fMove 20, the head is at 28 and the tail at 38.
					cn.endY = (m_fShowTime + cn.longTime - note.playTime) * m_fMove;
					cn.line = trans.GetComponent<XLineRenderer>();
					cn.line.SetPosition(0, new Vector3(0, cn.curY, 0));
					cn.line.SetPosition(1, new Vector3(0, cn.endY, 0));

					Vector3 keyScale = curInterface.GetKeyScale(cn.key);
					cn.line.SetWidth(keyScale.x, keyScale.x);

					cn.enabled = false;
				}
				else
				{
					// Short notes sit at their lane's position, scaled to the key's size.
					trans = Instantiate(notePrefab, Vector3.zero, Quaternion.identity) as Transform;
					trans.parent = transform;
					trans.localPosition = cn.position;
					trans.localScale = curInterface.GetKeyScale(cn.key);
					trans.localRotation = Quaternion.identity;
					
					cn.type = eNoteType.SHORT;
					cn.curY = m_fShowTime * m_fMove;
					cn.endY = cn.curY;
					cn.gameObject = trans.gameObject;
					cn.transform = trans;
					cn.enabled = false;
				}

				keyNotes[cn.key].Add(cn);

				if (preNote[cn.key] != null)
				{
					preNote[cn.key].next = cn;
				}
				preNote[cn.key] = cn;
			}
		}

		for (int i = 0; i < keyCount; i++)
		{
			// Points all four cursors at each lane's first note. If that note is due within
			// m_fShowTime of the start, it is revealed now, because Update draws nothing during
			// the one-second wait before Play.
			m_startNote[i] = m_showNote[i] = m_hideNote[i] = m_curNote[i] = keyNotes[i].Count > 0 ? keyNotes[i][0] : null;
			if (m_showNote[i] != null && (m_fShowTime >= m_showNote[i].playTime))
			{
				m_showNote[i].enabled = true;
				m_showNote[i] = m_showNote[i].next;
			}
		}

		m_tune.timePerTune = noteTrack.timePerTune;

		// Enough lines to cover the visible span plus two spare: m_fShowTime 1.4 s with 0.5 s
		// measures gives max(2, 1) + 2 = 4. Each ShowNext leaves tail on the last line and
		// nextTime at count × measure, matching that line's time, so Update reuses it first.
		int tuneCount = Mathf.Max((int)(m_fShowTime / noteTrack.timePerTune), 1) + 2;
		for (int i = 0; i < tuneCount; i++)
		{
			Transform trans = Instantiate(tunePrefab, Vector3.zero, Quaternion.identity) as Transform;
			trans.parent = transform;
			trans.localRotation = Quaternion.identity;
			trans.localPosition = Vector3.zero;

			cTune ct = new cTune();
			ct.playTime = (i + 1) * noteTrack.timePerTune;
			ct.renderer = trans.GetComponent<LineRenderer>();
			ct.renderer.transform.localPosition = new Vector3(0, ct.playTime * m_fMove, 0);
			m_tune.tunes.Add(ct);
			m_tune.ShowNext();
		}
		// Starts play one second after loading.
		Invoke("Play", 1f);
	}

	/// <summary>
	/// Coroutine that loads the chart from an asset bundle in StreamingAssets and builds the same
	/// scroll values, lists and measure lines as LoadData. It fills only the cur, hide and show
	/// cursors and skips slide notes. It yields every 20 notes to spread object creation over
	/// frames.
	/// </summary>
	IEnumerator LoadTrack(string musicID)
	{
		string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, musicID + ".unity3d");
		Debug.Log(filePath);
		WWW www = new WWW(filePath);

		yield return www;

		// A load error is logged and shown in an alert, and loading ends.
		if (www.error != null)
		{
			Debug.LogError(www.error);
			GameTools.ShowAlert("ERROR", www.error, "OK", null);
			yield break;
		}

		AssetBundle assetBudle = www.assetBundle;
		NoteTrack noteTrack = NoteTrack.Create(assetBudle, MirrorMode.None);
		if (noteTrack == null)
		{
			Debug.LogError("noteTrack create failed");
			yield break;
		}

		m_fPlayTime = noteTrack.playTime;

		// 초당 베이스 비트 수
		double tempo = noteTrack.baseTempo / 60d;

		// 초당 노트트랙에 표시되는 마디 수
		double scale = size / measureScale;

		// 초당 이동 거리
		m_fMove = (float)(tempo * scale * speed);

		// 노트가 노트트랙시작까지 남은 시간
		m_fShowTime = size / m_fMove + showScale / m_fMove;

		// 노트가 노트트랙에서 사라지기까지 남은 시간
		m_fHideTime = 3f / (m_fMove * hideScale);

		int keyCount = noteTrack.keyCount < 4 ? 4 : noteTrack.keyCount;

		m_curNote = new cNote[keyCount];
		m_hideNote = new cNote[keyCount];
		m_showNote = new cNote[keyCount];

		switch (keyCount)
		{
			case 4:
				curInterface = interfaceKey4;
				break;
			case 5:
				curInterface = interfaceKey5;
				break;
			case 6:
				curInterface = interfaceKey6;
				break;
			default:
				Debug.LogError("Invalid Key Count");
				yield break;
		}
		curInterface.gameObject.SetActive(true);

		visualizer.audioSource = audioSource;

		cNote[] preNote = new cNote[keyCount];
		cSound preSound = null;

		List<cNote>[] keyNotes = new List<cNote>[keyCount];
		for (int i = 0; i < keyCount; i++)
		{
			keyNotes[i] = new List<cNote>();
			keyNotes[i].Capacity = noteTrack.GetKeyCount(noteTrack.minKey + i);
			preNote[i] = null;
		}
		int index = 0;

		float maxSoundLength = 0;
		foreach (var note in noteTrack.noteList)
		{
			if (note.isSound)
			{
				AudioClip clip = noteTrack.GetSound(note.soundID);
				if (clip != null)
				{
					cSound cs = new cSound();
					cs.playTime = note.playTime;
					cs.clip = clip;
					cs.next = null;

					if (clip.length > maxSoundLength)
					{
						m_bgmSound = cs;
						maxSoundLength = clip.length;
						audioSource.clip = m_bgmSound.clip;
					}

					if (m_curSound == null)
					{
						m_curSound = cs;
					}

					if (preSound != null)
					{
						preSound.next = cs;
					}
					preSound = cs;
				}
			}
			else if (note.isNote)
			{
				Transform trans = null;
				cNote cn = new cNote();
				cn.index = note.id;
				cn.key = note.key - noteTrack.minKey;
				cn.playTime = note.playTime;
				cn.sound = noteTrack.GetSound(note.soundID);

				// Slide notes are dropped before being linked or counted.
				if (note.isLink)
				{
					// 슬라이드
					continue;
				}
				else if (note.isLong)
				{
					// long
					trans = Instantiate(longPrefab, Vector3.zero, Quaternion.identity) as Transform;
					trans.parent = transform;
					trans.localPosition = Vector3.zero;
					trans.localScale = Vector3.one;
					trans.localRotation = Quaternion.identity;

					cn.type = eNoteType.LONG;
					cn.position = curInterface.GetKeyPosition(cn.key);
					cn.longTime = note.longTime;
					cn.gameObject = trans.gameObject;
					cn.transform = trans;
					cn.line = trans.GetComponent<XLineRenderer>();
					cn.line.SetPosition(0, new Vector3(0, m_fShowTime * m_fMove, 0));
					cn.line.SetPosition(1, new Vector3(0, (m_fShowTime + cn.longTime - note.playTime) * m_fMove, 0));

					Vector3 keyScale = curInterface.GetKeyScale(cn.key);
					cn.line.SetWidth(keyScale.x, keyScale.x);

					cn.enabled = false;
				}
				else
				{
					// short
					trans = Instantiate(notePrefab, Vector3.zero, Quaternion.identity) as Transform;
					trans.parent = transform;
					trans.localPosition = curInterface.GetKeyPosition(cn.key);
					trans.localScale = curInterface.GetKeyScale(cn.key);
					trans.localRotation = Quaternion.identity;
					
					cn.type = eNoteType.SHORT;
					cn.position = trans.localPosition;
					cn.gameObject = trans.gameObject;
					cn.transform = trans;
					cn.enabled = false;
				}

				keyNotes[cn.key].Add(cn);

				if (preNote[cn.key] != null)
				{
					preNote[cn.key].next = cn;
				}
				preNote[cn.key] = cn;

				// Pauses one frame after every 20 notes.
				if (++index % 20 == 0)
				{
					yield return null;
				}
			}
		}

		for (int i = 0; i < keyCount; i++)
		{
			m_showNote[i] = m_hideNote[i] = m_curNote[i] = keyNotes[i].Count > 0 ? keyNotes[i][0] : null;
			if (m_showNote[i] != null && (m_fShowTime >= m_showNote[i].playTime))
			{
				m_showNote[i].enabled = true;
				m_showNote[i] = m_showNote[i].next;
			}
		}

		m_tune.timePerTune = noteTrack.timePerTune;

		int tuneNum = Mathf.Max((int)(m_fShowTime / noteTrack.timePerTune), 1) + 2;
		for (int i = 0; i < tuneNum; i++)
		{
			Transform trans = Instantiate(tunePrefab, Vector3.zero, Quaternion.identity) as Transform;
			trans.parent = transform;
			trans.localRotation = Quaternion.identity;
			trans.localPosition = Vector3.zero;

			cTune ct = new cTune();
			ct.playTime = (i + 1) * noteTrack.timePerTune;
			ct.renderer = trans.GetComponent<LineRenderer>();
			ct.renderer.transform.localPosition = new Vector3(0, ct.playTime * m_fMove, 0);
			m_tune.tunes.Add(ct);
			m_tune.ShowNext();
		}
		// Waits a second after setup, matching LoadData's delay, before starting play.
		yield return new WaitForSeconds(1f);

		Play();
	}
}
