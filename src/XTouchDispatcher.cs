/*
 * Turns Unity touches into key events by raycasting each held finger against the key colliders
 * every frame. Update first records per-finger state indexed by fingerId, then marks which keys
 * are hit. It compares each key with the previous frame to send down, up, drag-begin and drag-move
 * calls to its XTouchKey, and finally sends drag-end for fingers that left every key. When all
 * touches lift, every held key is released and the finger range resets.
 */
using UnityEngine;
using PriveRen;

public class XTouchDispatcher : MonoBehaviour {

	public Camera rayCastCamera;

	public Collider[] keyCollider;

	/// <summary>
	/// prev and current hold the key's hit state for the last and the present frame; touchID ends
	/// each frame as the finger that hit the key, or -1.
	/// </summary>
	private struct xKeyState
	{
		public bool			prev;
		public bool			current;
		public int			touchID;
		public Collider		collider;
		public XTouchKey	keyScript;
	}

	private static readonly int	allocTouchCount = 20;

	/// <summary>
	/// pressed marks a finger still down, unpressed a release waiting until after this frame's
	/// raycast, moved a finger still owed a drag-end, and lastMoveKey the last key it hit.
	/// </summary>
	private struct xTouchInfo
	{
		public bool			pressed;
		public bool			unpressed;
		public bool			moved;
		public int			lastMoveKey;
		public TouchPhase	phase;
		public Vector2		position;
		public Ray 			ray;
		public RaycastHit 	rayHit;
	}

	private xKeyState[]		m_keys;

	/// <summary>
	/// Highest fingerId seen since all touches lifted; the per-finger loops scan 0 through this
	/// value.
	/// </summary>
	private int				m_maxFindgerID = -1;
	private xTouchInfo[]	m_touches = new xTouchInfo[allocTouchCount];

	// Use this for initialization
	void Start () 
	{
		m_keys = new xKeyState[keyCollider.Length];
		for(int i=0; i<keyCollider.Length; ++i )
		{
			m_keys[i].prev = false;
			m_keys[i].current = false;
			m_keys[i].collider = keyCollider[i];
			m_keys[i].touchID = -1;
			m_keys[i].keyScript = keyCollider[i].gameObject.GetComponent<XTouchKey>();
		}

		m_maxFindgerID = -1;
		for(int i=0; i<allocTouchCount; ++i )
		{
			m_touches[i].pressed = false;
			m_touches[i].unpressed = false;
			m_touches[i].moved = false;
			m_touches[i].phase = TouchPhase.Ended;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// State is indexed by fingerId, so every ID must stay below allocTouchCount; the loop
		// bound limits only how many touches are read.
		for( int i=0; i<Input.touchCount && i<allocTouchCount; ++i )
		{
			var t = Input.GetTouch( i );
			m_touches[t.fingerId].phase = t.phase;

			switch( t.phase )
			{
			case TouchPhase.Began:
				m_touches[t.fingerId].pressed = true;
				m_touches[t.fingerId].unpressed = false;
				// A new touch starts as moved so that it receives a drag-end once it leaves every
				// key.
				m_touches[t.fingerId].moved = true;
				m_touches[t.fingerId].lastMoveKey = -1;
				m_touches[t.fingerId].position = t.position;
				m_touches[t.fingerId].ray = rayCastCamera.ScreenPointToRay(m_touches[t.fingerId].position);
				if (t.fingerId > m_maxFindgerID) 
				{
					m_maxFindgerID = t.fingerId;
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				m_touches[t.fingerId].unpressed = true;
				// A fingerId above the tracked maximum here means its Began was never recorded,
				// which is reported with a toast.
				if (t.fingerId > m_maxFindgerID) 
					GameTools.ShowToast("ERROR", true);
				break;
			case TouchPhase.Moved:
				m_touches[t.fingerId].pressed = true;
				m_touches[t.fingerId].moved = true;
				m_touches[t.fingerId].position = t.position;
				m_touches[t.fingerId].ray = rayCastCamera.ScreenPointToRay(m_touches[t.fingerId].position);
				if ( t.fingerId > m_maxFindgerID ) 
					GameTools.ShowToast("ERROR", true);
				break;
			case TouchPhase.Stationary:
				m_touches[t.fingerId].pressed = true;
				break;
			}
		}

		if( Input.touchCount > 0 )
		{
			// A finger released this frame still raycasts from its last position before pressed is
			// cleared, so its key is hit once more and released on the following pass.
			for( int i=0; i<=m_maxFindgerID; ++i )
			{
				if(m_touches[i].pressed)
				{
					for( int j=0; j<m_keys.Length; ++j )
					{
						// Each key takes the first finger that hits it; once current is set, later
						// fingers are not tested against that key, and the ray reaches 15 units.
						if(!m_keys[j].current)
						{
							RaycastHit hit;
							m_keys[j].current = m_keys[j].collider.Raycast(m_touches[i].ray, out hit, 15.0f);
							// touchID is written even on a miss; only a hit keeps it, because keys
							// left unhit are reset to -1 below.
							m_keys[j].touchID = i;
							if(m_keys[j].current){
								m_touches[i].rayHit = hit;
								m_touches[i].lastMoveKey = j;
							}
						}
					}

					if(m_touches[i].unpressed)
					{
						m_touches[i].pressed = false;
						m_touches[i].unpressed = false;
					}
				}
			}

			for( int i=0; i<m_keys.Length; ++i )
			{
				if(m_keys[i].current)
				{
					int id = m_keys[i].touchID;
					// The key was already held: a finger just beginning on it restarts the press
					// with up then down, and a moving finger reports drag movement.
					if(m_keys[i].prev)
					{
						// 키에 터치하면서 마지막 터치가 Phase.Begin 일경우 >> Up
						// 다른 손가락으로 키를 터치하고 있으면서 이번에 터치한 손가락이 Phase.Moved 일경우 >> Move
						switch(m_touches[id].phase)
						{
						case TouchPhase.Began :
							m_keys[i].keyScript.OnTouchUp();
							m_keys[i].keyScript.OnTouchDown();
							
							// Drag points pack screen x and y with the finger's last hit distance
							// as z.
							Vector3 vPointBegin = new Vector3(m_touches[id].position.x, 
							                             m_touches[id].position.y, 
							                             m_touches[id].rayHit.distance);
							m_keys[i].keyScript.OnTouchDragBegin(id, vPointBegin);
							break;

						case TouchPhase.Moved :
							Vector3 vPointMove = new Vector3(m_touches[id].position.x, 
							                               m_touches[id].position.y, 
							                               m_touches[id].rayHit.distance);
							m_keys[i].keyScript.OnTouchDragMove(id, vPointMove);
							break;
						}
					}
					else
					{
						// Newly hit key: press it and begin a drag for the finger that hit it.
						m_keys[i].keyScript.OnTouchDown ();

						Vector3 vPointBegin = new Vector3(m_touches[id].position.x, 
						                                  m_touches[id].position.y, 
						                                  m_touches[id].rayHit.distance);
						m_keys[i].keyScript.OnTouchDragBegin(id, vPointBegin);
					}
				}
				else
				{
					if(m_keys[i].prev)
					{
						m_keys[i].keyScript.OnTouchUp ();
						m_keys[i].touchID = -1;
					}
					else
					{
						m_keys[i].touchID = -1;
					}
				}

				// Shifts this frame's hit into prev and clears current for the next raycast pass.
				m_keys[i].prev = m_keys[i].current;
				m_keys[i].current = false;
			}

			for( int i=0; i<=m_maxFindgerID; ++i )
			{
				// A moved finger that owns no key after this frame has left every key, so its last
				// key gets one drag-end and moved is cleared.
				if(m_touches[i].moved)
				{
					bool bFound = false;
					for( int j=0; j<m_keys.Length; ++j )
					{
						if(m_keys[j].touchID == i)
						{
							bFound = true;
							break;
						}
					}

					if(!bFound)
					{
						m_touches[i].moved = false;
						int lastKey = m_touches[i].lastMoveKey;
						if(lastKey >= 0)
							m_keys[lastKey].keyScript.OnTouchDragEnd(i);
					}
				}
			}
		}
		else if(m_maxFindgerID >= 0) 
		{
			// No touches remain: release every held key, ending its drag if its finger is still
			// marked moved, then forget all finger IDs.
			for(int i=0; i<=m_maxFindgerID; ++i)
			{
				m_touches [i].pressed = false;
			}
			
			for( int i=0; i<m_keys.Length; ++i )
			{
				if(m_keys[i].prev)
				{
					int id = m_keys[i].touchID;
					if(m_touches[id].moved)
					{
						m_touches[id].moved = false;
						m_keys[i].keyScript.OnTouchDragEnd(id);
					}
					
					m_keys[i].keyScript.OnTouchUp();
					m_keys[i].prev  = false;
					m_keys[i].touchID = -1;
				}
			}	
			
			m_maxFindgerID = -1;
		}
	}
}
