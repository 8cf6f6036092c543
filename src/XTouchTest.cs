/*
 * Touch diagnostic that lists each tracked finger's enable flag and position in a label, rebuilt
 * only when something changed. Per-finger state is indexed by fingerId in 20 slots. All slots are
 * cleared when no touches remain. checkCount counts Began events on fingers whose earlier release
 * had not finished clearing.
 */
using UnityEngine;
using System.Text;

public class XTouchTest : MonoBehaviour {

	public UILabel label;

	private struct STouch
	{
		public bool enable;
		public bool pressed;
		public bool unpressed;
		public Vector2 position;
	}

	private int				m_maxTouchID;
	private int				m_checkCount;

	private STouch[]		m_touches = new STouch[20];

	private bool			m_bChanged = true;

	// Use this for initialization
	void Start () 
	{
		for(int i=0; i<20; ++i )
		{
			m_touches[i].pressed = false;
			m_touches[i].unpressed = false;
			m_touches[i].position = Vector2.zero;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		for( int i=0; i<Input.touchCount; ++i )
		{
			var t = Input.GetTouch( i );
			switch( t.phase )
			{
			case TouchPhase.Began:
				// unpressed still set means the finger touched again before the two-frame release
				// cleanup below finished.
				if(m_touches[t.fingerId].unpressed)
				{
					++m_checkCount;
				}

				m_touches[t.fingerId].enable = true;
				m_touches[t.fingerId].pressed = true;
				m_touches[t.fingerId].unpressed = false;
				m_touches[t.fingerId].position = t.position;
				m_bChanged = true;
				if( t.fingerId > m_maxTouchID )
				{
					m_maxTouchID = t.fingerId;
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				m_touches[t.fingerId].unpressed = true;
				m_touches[t.fingerId].position = t.position;
				break;
			case TouchPhase.Moved:
				m_bChanged = true;
				m_touches[t.fingerId].position = t.position;
				break;
			case TouchPhase.Stationary:
				break;
			}
		}

		if(Input.touchCount == 0)
		{
			for( int i=0; i<=m_maxTouchID; ++i )
			{
				if(m_touches[i].enable)
				{
					m_touches[i].enable = false;
					m_touches[i].pressed = false;
					m_touches[i].unpressed = false;
					m_bChanged = true;
				}
			}
		}

		int maxTouchID = -1;
		// Release takes two frames: the first clears pressed, the next clears enable and
		// unpressed, while the highest enabled ID is recomputed for the range.
		for( int i=0; i<=m_maxTouchID; ++i )
		{
			if( m_touches[i].unpressed )
			{
				if( m_touches[i].pressed )
				{
					// bad
					m_touches[i].pressed = false;
				}
				else
				{
					m_bChanged = true;

					m_touches[i].enable = false;
					m_touches[i].unpressed = false;
				}
			}

			if( m_touches[i].enable )
			{
				if(i >= maxTouchID)
				{
					maxTouchID = i;
				}
			}
		}

		// Shrinking the scan range drops slots above the highest enabled finger from later loops
		// and from the label.
		m_maxTouchID = maxTouchID;

		if(m_bChanged)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendFormat("checked : {0}\n", m_checkCount );
			for( int i=0; i<=m_maxTouchID; ++i )
			{
				builder.AppendFormat("{0}:{1}  -  {2}\n", i, m_touches[i].enable.ToString(), m_touches[i].position.ToString() );
			}

			label.text = builder.ToString();
			m_bChanged = false;
		}
	}
}
