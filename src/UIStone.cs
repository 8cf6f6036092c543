/*
 * Shows one stone in a slot: icon, type and rank sprites, plus an amount for item-type stones.
 * When there is no stone, an empty marker appears instead. Assigning stone redraws only when the
 * reference changes, and any of the widgets may be left unassigned. A click is passed to
 * onStoneClick only while a stone is shown.
 */
using UnityEngine;

public class UIStone : MonoBehaviour
{
    public UISprite stoneIcon;
	public UISprite stoneType;
	public UISprite stoneRank;
    public UILabel itemCount;
	public GameObject emptyObject;

    public System.Action<PriveRen.Stone> onStoneClick;

	private PriveRen.Stone m_stone;

	public PriveRen.Stone stone
	{
		get
		{
			return m_stone;
		}

		set
		{
			// Compares references, so reassigning the same object after its fields change does not
			// redraw.
			if (m_stone != value)
			{
				SetStone(value);
			}
		}
	}

	void Awake ()
	{
		// If a stone was assigned before Awake, its widgets are already set and are left alone.
		if (m_stone == null)
		{
			if (stoneIcon != null)
			{
				stoneIcon.enabled = false;
			}

			if (stoneType != null)
			{
				stoneType.enabled = false;
			}

			if (stoneRank != null)
			{
				stoneRank.enabled = false;
			}

			if (itemCount != null)
			{
				itemCount.enabled = false;
			}
		}

		if (emptyObject != null)
		{
			emptyObject.SetActive(m_stone == null);
		}
	}

	private void SetStone(PriveRen.Stone stone)
	{
		m_stone = stone;

		if (m_stone != null)
		{
			if (stoneIcon != null)
			{
				stoneIcon.spriteName = m_stone.spriteName;
                stoneIcon.enabled = true;
			}

			if (stoneType != null)
			{
				stoneType.spriteName = m_stone.typeSpriteName;
                stoneType.enabled = true;
            }

            if (stoneRank != null)
			{
				stoneRank.spriteName = m_stone.rankSpriteName;
                stoneRank.enabled = true;
			}

			if (itemCount != null)
			{
                // Only item-type stones show a count; other types hide it.
                if (m_stone.type == PriveRen.StoneType.Item)
                {
                    itemCount.text = m_stone.amount.ToString();
                    itemCount.enabled = true;
                }
                else
                {
                    itemCount.enabled = false;
                }
            }

			if (emptyObject != null)
			{
				emptyObject.SetActive(false);
			}
		}
		else
		{
			// Clearing hides every part and shows the empty marker, matching the empty state set
			// in Awake.
			if (stoneIcon != null)
            {
                stoneIcon.enabled = false;
            }

            if (stoneType != null)
            {
                stoneType.enabled = false;
            }

            if (stoneRank != null)
            {
                stoneRank.enabled = false;
            }

            if (itemCount != null)
			{
				itemCount.enabled = false;
			}

			if (emptyObject != null)
			{
				emptyObject.SetActive(true);
			}
		}
	}

	void OnClick()
	{
		if (onStoneClick != null && m_stone != null)
		{
            onStoneClick(m_stone);
        }
	}
}
