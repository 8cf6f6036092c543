/*
 * Animated score counter: setting value or calling SetValue only sets a target, and Update moves
 * the shown number toward it a step per frame. Each step redraws the digits into slots ones-first.
 * When the digit count changes, it hides unused slots, shows the single comma for four or more
 * digits and repositions everything for the chosen alignment. Start fetches the Bold font by
 * default and draws the starting value.
 */
using UnityEngine;
using System;

public class UISpriteScore : MonoBehaviour
{
	[Serializable]
	public class NumberObject
	{
		public Transform transform;
		[SerializeField]
		private SpriteRenderer renderer;

		public bool enabled { set { renderer.enabled = value; } get { return renderer.enabled; } }
		public Sprite sprite { set { renderer.sprite = value; } }
	}

	[Serializable]
	public class CommaObject
	{
		public bool isComma = false;
		public Transform transform;
		[SerializeField]
		private SpriteRenderer renderer;
		public int size;

		/// <summary>
		/// Works without a renderer: setting does nothing and reading gives false, which also keeps
		/// the comma out of alignment.
		/// </summary>
		public bool enabled { 
			set { 
				if(renderer != null)
					renderer.enabled = value; 
			} get { return renderer != null && renderer.enabled; } }
	}

	public enum Alignment
	{
		LEFT,
		CENTER,
		RIGHT
	}

	public NumberObject[] numbers;
	public CommaObject commaObj;
	public Alignment alignment = Alignment.CENTER;
	public UISpriteFont.FontStyle fontStyle = UISpriteFont.FontStyle.Bold;
	public int fontSize = 18;
	public float duration = 0.4f;

	private int m_target;
	private int m_value = 0;
	private int m_limit = 0;
	private int m_showCount = 0;

	private UISpriteFont m_font;

	public int value 
	{
		get { return m_value; }
		set 
		{ 
			m_target = value;
		}
	}

	void Awake()
	{
		for(int i = 0; i < numbers.Length; i++)
		{
			numbers[i].enabled = false;
		}
		if(commaObj.isComma)
		{
			commaObj.enabled = false;
		}

		m_showCount = 0;
	}

	void Start()
	{
		m_font = UISpriteFont.GetFont(fontStyle);
		if (m_font == null)
			throw new Exception("curFont reference is null");

		m_limit = (int)Mathf.Pow(10, numbers.Length);

		UpdateValue(m_value);
	}

	void Update()
	{
		if(m_value != m_target)
		{
			int amount = m_target - m_value;
			int abs = Mathf.Abs(amount);

			// Far from the target the step is large: going from 0 to 1000 adds 415 (1000 × 0.415,
			// truncated), then 242 from the remaining 585. Between 11 and 150 away it moves 17.5%
			// per frame. At 10 or less it moves 3 per frame, or the whole remainder once under 3.
			if(abs > 150)
			{
				m_value += (int)(amount * 0.415f); // 빠른속도로 
			}
			else if(abs > 10)
			{
				m_value += (int)(amount * 0.175f);
			}
			else
			{
				if (amount > 0)
					m_value += abs < 3 ? amount : 3;
				else
					m_value += abs < 3 ? amount : -3;
			}
			UpdateValue(m_value);
		}
	}

	public void SetValue(int value)
	{
		m_target = value;
	}

	private void UpdateValue(int value)
	{
		// Limit is 10 to the power of the slot count; out-of-range values log a warning and leave
		// the digits unchanged.
		if (value < 0 || value >= m_limit)
		{
			Debug.LogWarning("Invalid value");
			return;
		}

		int index = 0;

		m_value = value;
		if (value == 0)
		{
			m_value = 0;
			numbers[0].sprite = m_font[0];
			numbers[0].enabled = true;
			index = 1;
		}
		else
		{
			for (; value > 0; value /= 10)
			{
				numbers[index].sprite = m_font[value % 10];
				numbers[index].enabled = true;
				index++;
			}
		}

		if (index != m_showCount)
		{
			m_showCount = index;

			for (int i = index; i < numbers.Length; i++)
				numbers[i].enabled = false;

			if(commaObj.isComma)
			{
				// The comma appears only for four or more digits, so 999 has none and 1000 shows
				// one.
				commaObj.enabled = index >= 4;
			}

			UpdateAlignment();
		}
	}

	[ContextMenu("Excute Alignment")]
	private void ExcuteAlignment()
	{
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
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					// Walking from the most significant digit, the comma goes just before the
					// hundreds slot (index 2), so 1234 reads 1,234.
					if(i == 2 && commaObj.enabled)
					{
						pos.x = startPos + commaObj.size * 0.5f;
						commaObj.transform.localPosition = pos;
						startPos += commaObj.size;
					}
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
					// RIGHT walks from the ones digit, so the comma goes just before the thousands
					// slot (index 3), leaving the same 1,234 layout.
					if(i == 3 && commaObj.enabled)
					{
						pos.x = startPos - commaObj.size * 0.5f;
						commaObj.transform.localPosition = pos;
						startPos -= commaObj.size;
					}
					pos.x = startPos - posAmount;
					numbers[i].transform.localPosition = pos;
					startPos -= fontSize;
				}
			}
			break;
		case Alignment.CENTER:
			// Total width counts the comma when it is shown, e.g. four digits of 18 and a comma of
			// 8 start at -40.
			startPos = -0.5f * (m_showCount * fontSize + (commaObj.enabled ? commaObj.size : 0));
			for (int i = numbers.Length - 1; i >= 0; i--)
			{
				if (numbers[i].enabled)
				{
					if (i == 2 && commaObj.enabled)
					{
						pos.x = startPos + commaObj.size * 0.5f;
						commaObj.transform.localPosition = pos;
						startPos += commaObj.size;
					}

					pos.x = startPos + posAmount;
					numbers[i].transform.localPosition = pos;
					startPos += fontSize;
				}
			}
			break;
		}
	}
}
