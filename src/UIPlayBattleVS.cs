/*
 * Draws the tug-of-war bar: value in 0..1 sets the fill amount and moves the thumb sideways from
 * the centre. The width is unknown until the anchor reports it. Until then, setting value only
 * stores it. Update waits for a positive width, scales the bar, applies the stored value once, and
 * disables itself.
 */
using UnityEngine;

public class UIPlayBattleVS : MonoBehaviour
{
	public Transform		anchorScale;
	public Transform 		thumbTrans;
	public SpriteFilled		progress;
	public UISceneAnchorRect anchor;
	
	private float			m_progressSize;
	private float			m_value = 0.5f;
	
	private void Start()
	{
		if(m_value == 0.5f)
		{
			progress.fillAmount = 0.5f;
			thumbTrans.localPosition = Vector3.zero;
		}
	}
	
	public float value
	{
		get { return m_value; }
		set 
		{
			if(m_value != value)
			{
				m_value = value;
				UpdateProgress();
			}
		}
	}
	
	private void Update()
	{
		if(anchor.rectWitdh > 0)
		{
			m_progressSize = anchor.rectWitdh;
			anchorScale.localScale = new Vector3(m_progressSize / progress.spriteRenderer.sprite.textureRect.width, 1.0f, 1.0f);
			UpdateProgress();
			enabled = false;
		}
	}
	
	private void UpdateProgress()
	{
		if(m_progressSize > 0)
		{
			// E.g. a width of 400 and a value of 0.75 put the thumb at x = 100.
			thumbTrans.localPosition = new Vector3(m_progressSize * (m_value - 0.5f), 0, 0);
			progress.fillAmount = m_value;
		}
	}
}
