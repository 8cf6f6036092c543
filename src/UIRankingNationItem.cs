/*
 * Fills one nation row from prepared ItemData, using the nation code as the flag sprite name and
 * giving the player's own nation the highlight background.
 */
using UnityEngine;

public class UIRankingNationItem : MonoBehaviour
{
    public UILabel ranking;
    public UISprite nation;
    public UILabel nationName;

    public UILabel rank1st;
    public UILabel rank2nd;
    public UILabel rank3th;
    public UILabel total;

    public UISprite background;
    public Color defaultColor = new Color32(150, 150, 150, 30);
    public Color highlightColor = new Color32(150, 150, 150, 120);

    public void SetData(UIRankingNation.ItemData info)
    {
        ranking.text = info.rankingText;

        nation.spriteName = info.code;
        nation.MakePixelPerfect();

        nationName.text = info.name;

        rank1st.text = info.rank1Text;
        rank2nd.text = info.rank2Text;
        rank3th.text = info.rank3Text;
        total.text = info.totalText;

        // defaultColor is used for other nations and highlightColor for the player's nation.
        background.color = (info.code == PriveRen.Me.nation) ? highlightColor : defaultColor;
    }
}
