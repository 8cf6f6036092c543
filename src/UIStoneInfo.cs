/*
 * Detail popup for a stone, opened in one of three modes: plain view, unequip with a callback, or
 * buy with a price and a callback. Each Open fills the shared fields through SetStone, toggles the
 * button groups and activates the panel. SetStone flags a change, so the next Update repositions
 * the info table. The table's reposition callback then resizes the frame sprites to fit it. Button
 * handlers run the stored callback, if any, and start the close tween; callbacks are dropped on
 * disable.
 */
using UnityEngine;

public class UIStoneInfo : UIPopupPanel
{
    /// <summary>
    /// None hides all three currency icons.
    /// </summary>
    public enum PriceType
    {
        None,
        Crystal,
        Gold,
        Diamond,
    }

    [System.Serializable]
    public class PanelFrame
    {
        public UISprite background;
        public UISprite backline;
        public UISprite backshadow;
    }

	[System.Serializable]
	public class StoneDesc
	{
		public UIStone stone;
		public UILabel stoneName;
		public UILabel stoneRank;
	}

    [System.Serializable]
    public class ItemInfo
    {
        public GameObject stoneObject;
        public GameObject itemObject;
        public UILabel itemCount;
    }

    public PanelFrame panelFrame;
	public StoneDesc stoneDesc;
    public ItemInfo itemInfo;
    public UITable infoTable;
    public GameObject buyButtons;
    public GameObject unequipButtons;
    public GameObject spriteCrystal;
    public GameObject spriteGold;
    public GameObject spriteDiamond;
    public UILabel labelCost;
    public UIStoneInfoAttribute attrInfo;
    public UIScrollView scollView;

	/// <summary>
	/// Set by SetStone and consumed in Update, so several changes in one frame trigger a single
	/// reposition.
	/// </summary>
	private bool m_bChanged;
    private System.Action m_onBuyStone;
    private System.Action m_onUnequip;

    void Awake()
    {
        if (infoTable != null)
        {
            // Hooked once, so every table reposition resizes the frame.
            infoTable.onReposition = OnReposition;
        }
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        if (scollView != null)
        {
            // Resets the scroll view position each time the panel opens.
            scollView.ResetPosition();
        }
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        m_onBuyStone = null;
        m_onUnequip = null;
    }

    void Update()
    {
        if (m_bChanged)
        {
            if (infoTable != null) infoTable.Reposition();
            m_bChanged = false;
        }
    }

	public void OpenStone(PriveRen.Stone stone)
	{
	    SetStone(stone);
        unequipButtons.SetActive(false);
        buyButtons.SetActive(false);
	    gameObject.SetActive(true);
	}

    public void OpenUnequip(PriveRen.Stone stone, System.Action callback)
    {
        m_onUnequip = callback;
        SetStone(stone);
        unequipButtons.SetActive(true);
        buyButtons.SetActive(false);
        gameObject.SetActive(true);
    }

    public void OpenBuyStone(PriveRen.Stone stone, PriceType type, int price, System.Action onBuyStone)
    {
        m_onBuyStone = onBuyStone;
        labelCost.text = price.ToString();

        SetStone(stone);

        spriteCrystal.SetActive(type == PriceType.Crystal);
        spriteGold.SetActive(type == PriceType.Gold);
        spriteDiamond.SetActive(type == PriceType.Diamond);

        unequipButtons.SetActive(false);
        buyButtons.SetActive(true);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The stone must not be null, because its fields are read directly.
    /// </summary>
    private void SetStone(PriveRen.Stone stone)
    {
        stoneDesc.stone.stone = stone;
        stoneDesc.stoneName.text = stone.name;
        stoneDesc.stoneName.color = stone.typeColor;
        stoneDesc.stoneRank.text = stone.rankText;
        if (stone.type == PriveRen.StoneType.Item)
        {
            itemInfo.itemCount.text = stone.amount.ToString();
            itemInfo.itemObject.SetActive(true);
            itemInfo.stoneObject.SetActive(false);
        }
        else {
            itemInfo.itemObject.SetActive(false);
            itemInfo.stoneObject.SetActive(true);
        }
        attrInfo.SetStone(stone);

        m_bChanged = true;
    }

    public void OnButtonBuy()
    {
        if (m_onBuyStone != null)
        {
            m_onBuyStone();
        }
		CloseTween();
    }

    public void OnButtonBack()
    {
        // In buy or unequip mode this button does nothing; the choice must be made with that
        // mode's own buttons or the close button.
        if (m_onBuyStone != null || m_onUnequip != null)
        {
            return;
        }

        CloseTween();
    }

    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OnButtonUnequip()
    {
        if (m_onUnequip != null)
        {
            m_onUnequip();
        }
        CloseTween();
    }
    
    private void OnReposition()
	{
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(infoTable.transform);
		// The frame is 600 wide, centred on x 0, and padded 25 above and below the table.
		int x = -300;
		// Example: bounds min.y -400.3 and size.y 371.6 give y = -400 - 25 = -425 and height 371 +
		// 50 = 421, made even as 422.
		int y = (int)bounds.min.y - 25;
		int width = 600;
		int height = (int)bounds.size.y + 50;
		// An even height makes half the height a whole number for the shadow rectangle.
		if (height % 2 != 0)
		{
			height ++;
		}
		
		panelFrame.background.SetRect(x, y, width, height);
		panelFrame.backline.SetRect(x, y, width, height);
		// With the example numbers, the shadow sits at x -298 and y -425 + 211 - 2 = -216, and is
		// 380 wide and 211 high.
		panelFrame.backshadow.SetRect(x + 2, y + height * 0.5f - 2, 380, height * 0.5f);
	}
}
