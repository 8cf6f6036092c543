/*
 * A help overlay that fades in its panel, then steps through pages, cross-fading to the next
 * widget on each click or back button. While it is shown, the user status is set to Busy and
 * restored on disable. When the last page fades out, the overlay is deactivated and destroyed
 * shortly after.
 */
using UnityEngine;
using PriveRen;

public class UIGameHelp : MonoBehaviour
{
	public UIPanel	panel;
	public UIWidget[]	gameWidget;
	public float	changeTime = 0.5f;

	bool	m_isOpen = true;
	UIWidget	m_open = null;
	UIWidget	m_close = null;
	
	UserStatus	m_userStatus = UserStatus.Busy;
	int	m_index = 0;

	void OnEnable()
	{
		UISceneManager.onBackButton += OnButtonClick;
		m_userStatus = PriveRen.Me.status;
		PriveRen.Me.status = UserStatus.Busy;
	}
	
	void OnDisable()
	{
		PriveRen.Me.status = m_userStatus;
		UISceneManager.onBackButton -= OnButtonClick;
	}

	// Update is called once per frame
	void Update()
	{
		if(m_isOpen)
		{
			panel.alpha += Time.deltaTime / changeTime;
			if(panel.alpha >= 1.0f)
			{
				m_isOpen = false;
			}
		}
		
		if(m_close != null)
		{
			m_close.alpha -= Time.deltaTime / changeTime;
			if(m_close.alpha <= 0 )
			{
				// Only the final page's fade-out ends the help; earlier pages are just hidden.
				if(m_close == gameWidget[gameWidget.Length - 1])
				{
					gameObject.SetActive(false);	
					Destroy(gameObject, 0.2f);
					return;
				}
				else
				{
					m_close.gameObject.SetActive(false);	
					m_close = null;
				}
			}
		}
		
		if(m_open != null)
		{
			m_open.alpha += Time.deltaTime / changeTime;
			if(m_open.alpha >= 1.0f)
			{
				m_open = null;
			}
		}
	}
	
	public void OpenHelp()
	{
		if(gameWidget.Length > 0)
		{
			gameObject.SetActive(true);
			m_isOpen = true;
			m_index = 0;
			gameWidget[0].gameObject.SetActive(true);
			gameWidget[0].alpha = 1.0f;
			panel.alpha = 0;
		}
	}
	
	public void OnButtonClick()
	{
		// Once past the last page, further clicks are ignored.
		if(m_index >= gameWidget.Length)
			return;
		
		// A page still fading out is hidden at once so only one fade-out runs.
		if(m_close != null)
		{
			m_close.gameObject.SetActive(false);
			m_close = null;
		}
		
		if(m_open != null)
		{
			// A page still fading in becomes the one fading out, so rapid clicks move ahead
			// without waiting.
			m_close = m_open;
			m_open = null;
		}
		else
		{
			m_close = gameWidget[m_index];
		}
		
		m_index ++;
		if(m_index < gameWidget.Length)
		{
			m_open = gameWidget[m_index]; 
			m_open.gameObject.SetActive(true);
			m_open.alpha = 0.0f;
		}
	}
}
