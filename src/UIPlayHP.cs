/*
 * Floats a number for each change in HP, moving it from `from` to `to` while fading it out. It
 * uses a fixed pool of TextEmit slots that are reused in round-robin order. OnChangeHP fills the
 * next slot with the rounded change and its sign sprite and colour, and pushes older visible slots
 * one sorting order back so the newest draws on top. Update animates every visible slot and
 * disables the component once none remain. Changes are shown only between UINoteManager onPlay and
 * onStop; outside that window the HP is just recorded as the baseline.
 */
using UnityEngine;

public class UIPlayHP : MonoBehaviour
{
	/// <summary>
	/// Wraps one pooled number display; Init must run before position is set, because it caches the
	/// transform.
	/// </summary>
	[System.Serializable]
	public class TextEmit
	{
		public UISpriteNumberText spriteText;
        
		private Transform cachedTransform;
        
		public void Init()
		{
			cachedTransform = spriteText.transform;
		}

        /// <summary>
        /// Records which sign sprite and colour the slot currently has, so they are reassigned only
        /// when the sign flips.
        /// </summary>
        public bool isPlus { get; set; }

		/// <summary>
		/// The sign is drawn by the last digit sprite of the number text.
		/// </summary>
		public Sprite signSprite { 
			set{
				spriteText.numbers[spriteText.numbers.Length - 1].sprite = value;
			} 
		}

		public bool enabled{
			get{
				return spriteText.gameObject.activeSelf;
			}
			set{
				spriteText.gameObject.SetActive(value);
			}
		}
        
		public float curTime { get; set; }

		public Vector3 position{
			set{
				cachedTransform.localPosition = value;
			}
		}

		public Color color{
			get {
				return spriteText.color;
			}
			set {
				spriteText.color = value;
			}
		}
        
		public float alpha{ 
			set{ 
				spriteText.alpha = value; 
			} 
		}
        
		public int value{
			get{
				return spriteText.value;
			}
			set{
				spriteText.value = value;
			}
		}
        
		public int sortingOrder{
			get {
				return spriteText.sortingOrder;
			}
			set {
				spriteText.sortingOrder = value;
			}
		}
	}

	public Sprite spritePlus;
	public Sprite spriteMinus;

	public Vector3 from = Vector3.zero;
    public Vector3 to = new Vector3(0f, 32f, 0f);
	public float duration = 0.5f;

	public Color plusColor = Color.white;
	public Color minusColor = Color.white;

	public TextEmit[] textEmits;

	private int m_iCurEmit;
	private float m_curHP;

	private bool m_isPlaying;

	//============================================================================
	
	void Awake()
	{
		for(int i = 0; i < textEmits.Length; i++)
        {
			textEmits[i].Init();

            textEmits[i].signSprite = spritePlus;
            textEmits[i].color = plusColor;
            textEmits[i].isPlus = true;
        }
	}

	void Start()
	{
		UINoteManager.onInit += OnInit;
		UINoteManager.onPlay += OnPlay;
		UINoteManager.onStop += OnStop;
		PriveRen.PlayScore.onHPEvent += OnChangeHP;
	}

	void OnDestroy()
	{
		UINoteManager.onInit -= OnInit;
		UINoteManager.onPlay -= OnPlay;
		UINoteManager.onStop -= OnStop;
		PriveRen.PlayScore.onHPEvent -= OnChangeHP;
    }

	void Update()
	{
		int iCount = 0;
		for(int i = 0; i < textEmits.Length; i++)
		{
			TextEmit textEmit = textEmits[i];

			if(textEmit.enabled)
			{
				// A visible slot counts toward iCount even on the frame it is hidden, so the
				// component disables itself one frame after the last slot ends.
				if(textEmit.curTime <= duration)
				{
					float ratio = textEmits[i].curTime / duration;
					textEmit.position = Vector3.Lerp(from, to, ratio);
					textEmit.alpha = Mathf.Lerp(1f, 0f, ratio);
					textEmit.curTime += Time.deltaTime;
				}
				else
				{
					textEmit.enabled = false;
				}
				iCount++;
			}
		}

		if(iCount == 0)
		{
			// With no slot visible, the next change starts again from slot 0.
			m_iCurEmit = 0;
			enabled = false;
		}
	}

	//============================================================================

	void OnInit()
	{
		for(int i = 0; i < textEmits.Length; i++)
		{
			textEmits[i].enabled = false;
		}

		m_iCurEmit = 0;
		enabled = false;

		m_isPlaying = false;
	}

	void OnPlay()
	{
		m_isPlaying = true;
	}

	void OnStop()
	{
		m_isPlaying = false;
	}

	void OnChangeHP(float value, float hp, float max)
	{
		// Outside play the HP is only stored, so the first change during play is measured from it.
		if (!m_isPlaying)
		{
			m_curHP = hp;
			return;
		}

		// Changes under 0.01 show nothing and leave m_curHP unchanged, so small changes add up
		// until they pass the threshold.
		if(Mathf.Abs(m_curHP - hp) < 0.01f)
		{
			return;
		}

		for(int i = 0; i < textEmits.Length; i++)
		{
			if(textEmits[i].enabled)
			{
				// Each new number pushes the older visible ones one sorting order back, and the
				// new slot takes -1.
				textEmits[i].sortingOrder--;
			}
		}

		float delta = hp - m_curHP;
		m_curHP = hp;

		TextEmit textEmit = textEmits[m_iCurEmit];

        textEmit.curTime = 0f;
		textEmit.enabled = true;
		textEmit.sortingOrder = -1;
		textEmit.position = from;
        
		// The shown magnitude is rounded to the nearest whole number: a delta of -2.6 shows 3 with
		// the minus sprite. A zero delta never reaches here because of the threshold check.
		if(delta > 0f)
		{
			textEmit.value = (int)(delta + 0.5f);
			if(!textEmit.isPlus)
			{
                textEmit.color = plusColor;
                textEmit.signSprite = spritePlus;
                textEmit.isPlus = true;
            }
		}
		else
		{
			textEmit.value = (int)(-delta + 0.5f);
			if (textEmit.isPlus)
			{
                textEmit.color = minusColor;
			    textEmit.signSprite = spriteMinus;
                textEmit.isPlus = false;
			}
		}

		// When more changes arrive than there are slots, the oldest slot is reused even if it is
		// still visible.
		m_iCurEmit ++;
		if(m_iCurEmit >= textEmits.Length)
		{
			m_iCurEmit = 0;
		}

		if(!enabled)
		{
			enabled = true;
		}
	}
}
