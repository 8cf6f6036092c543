/*
 * Drives one photo choice tile, which shows either the player's symbol image or one social link,
 * with that link's photo or a bind button. A tile is filled by SetSymbol or SetItem, and Update
 * hides the wait indicator once a requested link photo has finished loading. Clicks are raised
 * through static events, so every subscriber hears the clicks of every tile.
 */
using UnityEngine;
using PriveRen;

public class UIUserSelectPhotoItem : MonoBehaviour
{
	#region Serialize

	public GameObject bindObject;
	public GameObject photoObject;
	public UIUserPhoto userPhoto;
	public UISprite spriteSNS;
	public UILabel labelSNS;
	public GameObject waitObject;
	
	#endregion
	
	#region Events
	
	/// <summary>
	/// These events are static and shared by all tiles, so handlers tell tiles apart by the
	/// arguments they receive.
	/// </summary>
	public static event System.Action<UIUserSelectPhotoItem> onBindClick;
	public static event System.Action<bool,string> onSelectePhoto;
	
	#endregion
	
	//Variables
	private LinkCode m_linkCode;
	private bool m_bLoading;
	private bool m_isSymbol;
	
	#region Properties
	
	public LinkCode linkCode
	{
		get { return m_linkCode; }
	}
	
	#endregion

	#region Unity Message
		
	void Awake()
	{
	}
	
	void Update()
	{
		// The loading flag is set only when a bound link's photo is requested, and it is polled
		// every frame until the photo completes.
		if (m_bLoading && userPhoto.isComplete)
		{
			waitObject.SetActive(false);
			m_bLoading = false;
		}
	}
	
	#endregion
	
	#region Public Methods
	
	public void SetSymbol(string image)
	{
		// A symbol tile uses LinkCode.NO and shows no SNS icon or name.
		m_linkCode = LinkCode.NO;
		m_isSymbol = true;
		
		spriteSNS.spriteName = string.Empty;
		labelSNS.text = string.Empty;
		
		m_bLoading = false;
		waitObject.SetActive(false);
		bindObject.SetActive(false);
		photoObject.SetActive(true);
		
		userPhoto.SetImage(image, Me.name);
	}
	
	public void SetItem(LinkCode code)
	{
		m_linkCode = code;
		m_isSymbol = false;
		
		spriteSNS.spriteName = m_linkCode.ToSprite();
		labelSNS.text = m_linkCode.ToLinkName();

		// A bound link loads its photo and shows the wait indicator. An unbound link shows the
		// bind button instead.
		if(Me.links.isBindLink(code))
		{
			bindObject.SetActive(false);
			photoObject.SetActive(true);
			userPhoto.SetImage(Me.links.GetLinkImage(code), Me.name);
			waitObject.SetActive(true);
			
			m_bLoading = true;
		}
		else
		{
			bindObject.SetActive(true);
			photoObject.SetActive(false);
			waitObject.SetActive(false);
			
			m_bLoading = false;
		}
	}
	
	#endregion
	
	
	#region UI Event
	
	public void OnButtonSelect()
	{
		if (null != onSelectePhoto)
		{
			// Reports whether this tile is the symbol, along with the photo's current image.
			onSelectePhoto(m_isSymbol, userPhoto.image);
		}
	}
	
	public void OnButtonConnect()
	{
		if (null != onBindClick)
		{
			onBindClick(this);
		}
	}
	
	#endregion
}
