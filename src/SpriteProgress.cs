/*
 * Builds a horizontal progress bar from one sprite split into two child SpriteRenderers: a
 * stretchable centre slice and a fixed right cap. Start creates both children. value is clamped to
 * 0..1 and sets the shown width to size.x times value, stretching the centre and sliding the cap
 * to the end. A value set before Start is stored and applied when Start runs.
 */
using UnityEngine;


public class SpriteProgress : MonoBehaviour
{
	[System.Serializable]
	public class SpriteRect
	{
		public SpriteRenderer	renderer;
		public Transform		transform;
	}

	public Sprite sprite;
	public Vector2 border;
	public Vector2 size;
	public int sortingOrder;
	public float amount = 0;

	float m_value = 1f;
	bool m_started = false;
	SpriteRect m_center = new SpriteRect();
	SpriteRect m_right = new SpriteRect();

	public float value
	{
		get { return m_value; }
		set { Set( value );}
	}

	void Start ()
	{
		m_started = true;

		Rect textureRect = sprite.textureRect;

		// center
		textureRect.x += border.x;
		// The centre slice starts border.x pixels in and is narrowed by both borders.
		textureRect.width -= border.x + border.y;
		m_center.renderer = NGUITools.AddChild(gameObject, false).AddComponent<SpriteRenderer>() ;
		m_center.transform = m_center.renderer.transform;
		m_center.transform.localPosition = new Vector3(border.x, 0, 0);
		m_center.renderer.sprite = Sprite.Create( sprite.texture, textureRect, Vector2.zero, sprite.pixelsPerUnit );
		m_center.renderer.sortingOrder = sortingOrder;

		// right
		textureRect = sprite.textureRect;
		// The right cap takes the last border.x + border.y pixels of the source rect.
		textureRect.x += textureRect.width - border.y - border.x;
		textureRect.width = border.y + border.x;
		m_right.renderer = NGUITools.AddChild(gameObject, false).AddComponent<SpriteRenderer>() ;
		m_right.transform = m_right.renderer.transform;
		m_right.renderer.sprite = Sprite.Create( sprite.texture, textureRect, Vector2.zero, sprite.pixelsPerUnit );
		m_right.renderer.sortingOrder = sortingOrder;

		ForceUpdate();
	}

	void Set(float val)
	{
		val = Mathf.Clamp01(val);
		
		if( m_value != val )
		 {
			m_value = val;

			if( m_started )
			{
				ForceUpdate();
			}
		}
	}

	void ForceUpdate()
	{
		float displaySize = size.x * m_value;
		// The scale stretches the centre so that it plus the borders fills displaySize; for
		// example, size.x 200, value 0.5, borders 10+10 and texture width 60 give (100-20)/40 = 2.
		float scale = (displaySize - (border.x + border.y)) / (sprite.textureRect.width - (border.x + border.y));
		// When the width is no more than the total border width, the centre is hidden and only the
		// cap remains.
		if(scale > 0)
		{
			m_center.transform.localScale = new Vector3(scale, 1, 1);
			m_center.renderer.enabled = true;
		}
		else
		{
			m_center.renderer.enabled = false;
		}
		m_right.transform.localPosition = new Vector3(displaySize - border.y, 0, 0);
	}

	[ContextMenu("Reset Value")]
	void Excute()
	{
		Set(amount);
	}
}
