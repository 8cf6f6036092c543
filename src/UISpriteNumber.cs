/*
 * Draws a non-negative integer with one sprite slot per digit, numbers[0] holding the ones digit.
 * Start fetches the font for fontStyle, fixes the largest showable value from the slot count and
 * draws the stored value. Later value changes are queued and drawn by the next Update, which then
 * disables the component. Whenever the digit count changes, the visible slots are repositioned for
 * left, center or right alignment.
 */
using UnityEngine;
using System;

public class UISpriteNumber : MonoBehaviour
{
	[Serializable]
	public class NumberObject
	{
		public Transform transform;
		public SpriteRenderer renderer;
		public NumberObject(){}

		public bool enabled { set { renderer.enabled = value; } get { return renderer.enabled; } }
		public Sprite sprite { set { renderer.sprite = value; } }
	}

	public enum Alignment
	{
		LEFT,
		CENTER,
		RIGHT
	}

	public NumberObject[] numbers;
	public Alignment alignment = Alignment.CENTER;
	public int fontSize = 18;
	public UISpriteFont.FontStyle fontStyle = UISpriteFont.FontStyle.Normal;

	private int m_value = 0;
	private int m_limit = 0;
	private int m_target = -1;
	private int m_showCount = 0;
	private Color m_color = Color.white;

	private UISpriteFont m_font;

	public int value 
	{
		get { return m_value; }
		set 
		{ 
			// Before Start m_limit is 0, so the value is only stored and Start draws it;
			// afterwards a new value is queued and the component enabled so Update draws it.
			if (m_limit != 0 && m_value != value)
			{
                this.m_target = value;
				enabled = true;
			}
			else
				m_value = value; 
		}
	}
	public float alpha
	{
		set
		{
			if (m_color.a != value)
			{
				m_color.a = value;
				UpdateColor();
			}
		}
		get { return m_color.a; }
	}
	public Color color
	{
		set
		{
			if( m_color != value )
			{
				m_color = value;
				UpdateColor();
			}
		}
		get { return m_color; }
	}

	void Awake()
	{
		for(int i = 0; i < numbers.Length; i++)
		{
			numbers[i].enabled = false;
		}
		m_showCount = 0;
	}

	void Start()
	{
		m_font = UISpriteFont.GetFont(fontStyle);
		if (m_font == null)
			throw new Exception("curFont reference is null");

		// Limit is 10 to the power of the slot count: 3 slots give 1000.
		m_limit = (int)Mathf.Pow(10, numbers.Length);

		UpdateValue(m_value);
	}

	void Update()
	{
		if(m_target > -1)
		{
			UpdateValue(m_target);
		}

		enabled = false;
	}

	private void UpdateColor()
	{
		for (int i = 0; i < numbers.Length; i++)
		{
			numbers[i].renderer.color = m_color;
		}
	}

	private void UpdateValue(int value)
	{
		this.m_value = value;
		// Values at or above the limit show as all nines, e.g. 1234 with 3 slots shows 999, while
		// m_value keeps 1234.
		if (m_limit != 0 && value >= m_limit) value = m_limit - 1;

		int index = 0;
		if (value == 0)
		{
			numbers[0].sprite = m_font[0];
			numbers[0].enabled = true;
			index = 1;
		}

		// Digits are written least significant first, so 305 puts 5, 0, 3 into slots 0, 1, 2.
		for (; value > 0; value /= 10)
		{
			numbers[index].sprite = m_font[value % 10];
			numbers[index].enabled = true;
			index++;
		}

		if (index != m_showCount)
		{
			// On the first draw m_showCount is 0, so every slot past the digits is hidden; later
			// only slots the previous value used are cleared.
			int max = m_showCount == 0 ? numbers.Length : m_showCount;
			m_showCount = index;

			for (; index < max; index++)
				numbers[index].enabled = false;

			UpdateAlignment();
		}
	}

	[ContextMenu("Excute Alignment")]
	private void ExcuteAlignment()
	{
		// Recounts visible slots from the renderers so alignment can be rerun from the editor.
		m_showCount = 0;
		for(int i = 0; i < numbers.Length; i++)
		{
			if(numbers[i].enabled)
				m_showCount++;
		}
		UpdateAlignment();
	}

	private void UpdateAlignment()
	{
		float startPos = 0.0f;
		float posAmount = fontSize * 0.5f;

		Vector3 pos = Vector3.zero;

		switch (alignment)
		{
		case Alignment.LEFT:
			// LEFT lays slots out rightward from 0, most significant first: with fontSize 18, two
			// digits get centers 9 and 27. RIGHT goes leftward from the ones digit, giving -9 and
			// -27.
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos + posAmount;
					numbers[i].transform.localPosition = pos;
					startPos += fontSize;
				}
			}
			break;
		case Alignment.RIGHT:
			for (int i = 0; i < numbers.Length; i++)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos - posAmount;
					numbers[i].transform.localPosition = pos;
					startPos -= fontSize;
				}
			}
			break;
		case Alignment.CENTER:
			// CENTER starts half the total width to the left: two digits at 18 give -18, so
			// centers -9 and 9.
			startPos = -0.5f * (m_showCount * fontSize);
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos + posAmount;
					numbers[i].transform.localPosition = pos;
					startPos += fontSize;
				}
			}
			break;
		}
	}
}
