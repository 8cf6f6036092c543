/*
 * Draws a non-negative integer across a row of slots, mixing digit slots, comma slots and other
 * fixed slots. Start fetches the font and sets the limit from the number of digit slots. SetValue
 * fills digit slots from slot 0, ones digit first, showing commas passed between digits,
 * optionally padding with zeros. When the shown digit count changes, it hides the unused slots and
 * repositions the visible ones by each slot's own size. Setting value before Start only stores it
 * for Start to draw.
 */
using UnityEngine;
using System;

public class UISpriteNumberText : MonoBehaviour
{
	[Serializable]
	public class NumberObject
	{
		public bool isComma = false; // 단순  ,일경우 

		public Transform transform;
		public SpriteRenderer renderer;
		public bool number = true; // number
		public int size = 18;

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
	public UISpriteFont.FontStyle fontStyle = UISpriteFont.FontStyle.Normal;
	public int fixedCount;

	private int m_value = 0;
	private int m_limit = 0;
	private int m_showCount = 0;
	private Color m_color = Color.white;
	private int m_sortingOrder;

	private UISpriteFont m_font;
	
	public int value 
	{
		get { return m_value; }
		set 
		{ 
			if (m_limit != 0 && m_value != value)
				SetValue(value);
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

	public int sortingOrder
	{
		set
		{
			if (m_sortingOrder != value)
			{
				m_sortingOrder = value;
				UpdateSortingOrder();
			}
		}
		get { return m_sortingOrder; }
	}
	
	void Awake()
	{
		// Only digit slots are hidden; comma and other slots keep their editor visibility until
		// SetValue decides.
		for(int i = 0; i < numbers.Length; i++)
		{
			if(numbers[i].number)
				numbers[i].enabled = false;
		}
		// The starting sort order is read from the first slot and applied to all slots only when
		// sortingOrder changes.
		m_sortingOrder = numbers[0].renderer.sortingOrder;
		m_showCount = 0;
	}
	
	void Start()
	{
		m_font = UISpriteFont.GetFont(fontStyle);
		if (m_font == null)
			throw new Exception("curFont reference is null");

		// Only digit slots count, so 4 digit slots and a comma give a limit of 10000.
		m_limit = 1;
		for(int i = 0; i < numbers.Length; i++)
		{
			if(numbers[i].number)
				m_limit *= 10;
		}

		SetValue(m_value);
	}


	void Test()
	{
		SetValue(UnityEngine.Random.Range(0, 2000));
	}

	private void UpdateColor()
	{
		for (int i = 0; i < numbers.Length; i++)
		{
			numbers[i].renderer.color = m_color;
		}
	}

	private void UpdateSortingOrder()
	{
		for (int i = 0; i < numbers.Length; i++)
			numbers[i].renderer.sortingOrder = m_sortingOrder;
	}

	private void SetValue(int value)
	{
		// Out-of-range values are ignored and the display keeps its last value.
		if (value < 0 || value >= m_limit)
			return;

		m_value = value;

		int id = 0;

		int count = 0;
		
		if (value == 0)
		{
			for(id = 0; id < numbers.Length; id++)
			{
				if(numbers[id].number)
				{
					numbers[id].sprite = m_font[0];
					numbers[id].enabled = true;
					id++;
					break;
				}
			}
			count = 1;
		}
		
		// Each digit slot takes the next digit; a comma slot between digits is shown; other slots
		// are stepped over. With slots [d,d,d,comma,d] and 1234, the slots show 4, 3, 2, a comma,
		// then 1.
		while (value > 0)
		{
			if(numbers[id].number)
			{
				numbers[id].sprite = m_font[value % 10];
				numbers[id].enabled = true;
				
				count++;
				value /= 10;
			}
			else if(numbers[id].isComma)
			{
				numbers[id].enabled = true;
			}
			id++;
		}
		
		if(fixedCount > 0) // 고정 카운드 
		{
			// fixedCount is a slot index, not a digit count: digit slots below it that the value
			// did not reach get zeros, so with three digit slots and fixedCount 3, the value 7
			// shows as 007.
			for(; id < fixedCount; id++)
			{
				if(numbers[id].number)
				{
					numbers[id].sprite = m_font[0];
					numbers[id].enabled = true;
					count++;
				}
			}
		}

		// Remaining slots are hidden and the row realigned only when the shown digit count differs
		// from the last draw.
		if (count != m_showCount)
		{
			m_showCount = count;
			for(; id < numbers.Length; id++)
			{
				if(numbers[id].number)
				{
					numbers[id].enabled = false;
				}
				else if(numbers[id].isComma)
				{
					numbers[id].enabled = false;
				}
			}
			UpdateAlignment();
		}
	}

	[ContextMenu("Excute Alignment")]
	private void UpdateAlignment()
	{
		// Steps by each visible slot's own size, so a comma can be narrower than a digit; LEFT and
		// CENTER start at the highest slot, the most significant digit.
		float startPos = 0.0f;

		Vector3 pos = Vector3.zero;
		
		switch (alignment)
		{
		case Alignment.LEFT:
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos + numbers[i].size * 0.5f;
					numbers[i].transform.localPosition = pos;
					startPos += numbers[i].size;
				}
			}
			break;
		case Alignment.RIGHT:
			for (int i = 0; i < numbers.Length; i++)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos - numbers[i].size * 0.5f;
					numbers[i].transform.localPosition = pos;
					startPos -= numbers[i].size;
				}
			}
			break;
		case Alignment.CENTER:
			// CENTER sums the sizes of all visible slots and starts half that width to the left,
			// so digits of 18 and a comma of 8 span 26 centered on 0.
			int amount = 0;
			for(int i = 0; i < numbers.Length; i++)
			{
				if (numbers[i].enabled)
					amount += numbers[i].size;
			}

			startPos = -0.5f * (amount);
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					pos.x = startPos + numbers[i].size * 0.5f;
					numbers[i].transform.localPosition = pos;
					startPos += numbers[i].size;
				}
			}
			break;
		}
	}
}
