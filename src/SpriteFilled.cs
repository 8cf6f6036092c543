/*
 * Shows a sprite partly filled by scaling its transform along one axis and moving it so one edge
 * stays put. Awake records that fixed edge. fillAmount is clamped to 0..1 and only rescales and
 * repositions when the value changes; the renderer is hidden at zero.
 */
using UnityEngine;


public class SpriteFilled : MonoBehaviour
{
	public enum Direction { Horizontal, Vertical }
	public UnityEngine.SpriteRenderer spriteRenderer;
	public Direction direction = Direction.Horizontal;

	Transform	m_trans;
	float		m_filled = -1;
	float		m_base;
	Vector2		m_textureSize;
	float		m_value = 0;
	bool		m_init = false;

	public float fillAmount
	{
		get { return m_value; }
		set { Set(value); }
	}

	void Awake()
	{
		m_init = true;
		
		Rect textureRect = spriteRenderer.sprite.textureRect;
		m_trans = spriteRenderer.transform;
		m_textureSize = new Vector2(textureRect.width, textureRect.height);
		
		if(direction == Direction.Horizontal)
		{
			m_base = m_trans.localPosition.x;
			// Stepping back half the texture size from the current position gives the edge that
			// stays fixed.
			m_base -= m_textureSize.x / 2f;
		}
		else
		{
			m_base = m_trans.localPosition.y;
			m_base -= m_textureSize.y / 2f;
		}
		
		Set(m_value);
	}

	void Set(float val)
	{
		m_value = Mathf.Clamp01(val);
		if(m_init && m_value != m_filled)
		{
			m_filled = m_value;
			if( direction == Direction.Horizontal )
			{
				m_trans.localScale = new Vector3(m_value, 1f, 1f);
				// Centre = edge + half the filled length; for example, edge -50, width 100 and
				// fill 0.5 give scale 0.5 at x = -25. The other two axes are reset to 0.
				m_trans.localPosition = new Vector3(m_base + m_textureSize.x * m_value / 2f, 0, 0);
			}
			else
			{
				m_trans.localScale = new Vector3(1f, m_value, 1f);
				m_trans.localPosition = new Vector3(0, m_base + m_textureSize.y * m_value / 2f, 0);
			}
			// A set before Awake is only stored; Awake applies it because m_filled starts at -1.
			spriteRenderer.enabled = m_filled > 0;
		}
	}
}
