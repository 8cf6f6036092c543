/*
 * Shows the nation ranking, ordered by each nation's first-, second- and third-place counts, with
 * the player's nation and rank highlighted. OnEnable requests getNationRanking once, and again
 * only after ClearRanking flags a reload. The UpdateList coroutine turns the reply into pooled
 * ItemData rows, sorts them, assigns ranks with ties and only then fills the scroll view. The
 * RequestRanking input wait is held from the request until the coroutine ends or the reply cannot
 * be used.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Prime31;
using PriveRen.Network;

public class UIRankingNation : MonoBehaviour
{
    public static string EmptyValue = "-";
    public static string ZeroValue = "0";

    /// <summary>
    /// Display-ready data for one nation row. The three counts are kept as numbers for sorting; the
    /// Text fields are what the row shows.
    /// </summary>
    public class ItemData
    {
        public string code;
        public string name;
        public string rankingText;
        public int rank1;
        public int rank2;
        public int rank3;
        public string rank1Text;
        public string rank2Text;
        public string rank3Text;
        public string totalText;
    }

    public UIScrollView2 scrollView;
    public UISprite myNation;
    public UILabel myRanking;

    /// <summary>
    /// Pool of ItemData reused on each reload, indexed in the order nations are read from the
    /// reply.
    /// </summary>
    private List<ItemData> m_itemList = new List<ItemData>(50);
    private PriveRen.FastList<ItemData> m_viewList = new PriveRen.FastList<ItemData>(50);

    private bool m_refresh = true;

    private void OnEnable()
    {
        // When the player's nation differs from the flag shown, the flag is updated and the old
        // rank text is cleared.
        if (myNation.spriteName != PriveRen.Me.nation)
        {
            myNation.spriteName = PriveRen.Me.nation;
            myNation.MakePixelPerfect();
            myRanking.text = EmptyValue;
        }

        if (m_refresh)
        {
            m_refresh = false;
            myRanking.text = EmptyValue;
            RequestRanking();
        }
    }

    public void ClearRanking()
    {
        m_viewList.Clear();
        scrollView.Clear();
        // Only flags a reload; the request is sent the next time the component is enabled.
        m_refresh = true;
    }

    private void OnIndexChanged(GameObject item, int index)
    {
        if (index < m_viewList.Count)
        {
            item.GetComponent<UIRankingNationItem>().SetData(m_viewList[index]);
            if (item.activeSelf == false)
            {
                item.SetActive(true);
            }
        }
        else
        {
            if (item.activeSelf)
            {
                item.SetActive(false);
            }
        }
    }

    private void RequestRanking()
    {
        if (m_viewList.Count > 0)
        {
            m_viewList.Clear();
            scrollView.Clear();
        }

        UIInputWait.Add(@"RequestRanking", true);

        PriveRen.Network.GameNet.Request<NetGetNationRanking>("getNationRanking", null, (error, data) =>
        {
            if (error == 0)
            {
                StartCoroutine(UpdateList(data));
            }
            else
            {
                UIInputWait.Remove(@"RequestRanking");
            }
        }, false);
    }

    private IEnumerator UpdateList(NetGetNationRanking data)
    {
        // Yielding a frame here, and again after building and after ranking, spreads the work over
        // several frames.
        yield return null;

        // The reply maps nation codes to arrays of counts; anything other than an object ends the
        // load with no rows.
        JsonObject jsonDic = data.nation as JsonObject;
        if (jsonDic == null)
        {
            UIInputWait.Remove(@"RequestRanking");
            yield break;
        }

        int index = 0;

        Dictionary<string, object>.Enumerator it = ((Dictionary<string, object>)jsonDic).GetEnumerator();
        while (it.MoveNext())
        {
            string name = PriveRen.GameApp.nationTable.FindName(it.Current.Key);
            // Codes missing from the nation table, and entries with fewer than three values, are
            // skipped.
            if (string.IsNullOrEmpty(name) == false)
            {
                JsonArray array = it.Current.Value as JsonArray;
                if (array != null && ((List<object>)array).Count >= 3)
                {
                    ItemData item;
                    if (index < m_itemList.Count)
                    {
                        item = m_itemList[index];
                    }
                    else
                    {
                        item = new ItemData();
                        m_itemList.Add(item);
                    }

                    item.code = it.Current.Key;
                    item.name = name;
                    item.rank1 = Convert.ToInt32(((List<object>)array)[0]);
                    item.rank2 = Convert.ToInt32(((List<object>)array)[1]);
                    item.rank3 = Convert.ToInt32(((List<object>)array)[2]);
                    // For the player's nation, each count is followed by the player's own share
                    // from data.me in colored parentheses, and the total sums both sets.
                    if (item.code == PriveRen.Me.nation && data.me != null)
                    {
                        item.rank1Text = string.Format(@"{0} [C7FF00]({1})", item.rank1, data.me[0]);
                        item.rank2Text = string.Format(@"{0} [C7FF00]({1})", item.rank2, data.me[1]);
                        item.rank3Text = string.Format(@"{0} [C7FF00]({1})", item.rank3, data.me[2]);
                        item.totalText = string.Format(@"{0} [C7FF00]({1})", item.rank1 + item.rank2 + item.rank3, data.me[0] + data.me[1] + data.me[2]);
                    }
                    else
                    {
                        // Counts of zero or less show ZeroValue; other counts show the server's
                        // own text.
                        item.rank1Text = (item.rank1 > 0) ? ((List<object>)array)[0].ToString() : ZeroValue;
                        item.rank2Text = (item.rank2 > 0) ? ((List<object>)array)[1].ToString() : ZeroValue;
                        item.rank3Text = (item.rank3 > 0) ? ((List<object>)array)[2].ToString() : ZeroValue;
                        item.totalText = (item.rank1 + item.rank2 + item.rank3).ToString();
                    }
                    m_viewList.Add(item);

                    ++index;
                }
            }
        }

        yield return null;

        // Sorted descending by first-place count, then second, then third, so (5,2,0) comes before
        // (5,1,9).
        m_viewList.Sort((x, y) =>
            {
                if (x.rank1 == y.rank1)
                {
                    if (x.rank2 == y.rank2)
                    {
                        return y.rank3.CompareTo(x.rank3);
                    }
                    else
                    {
                        return y.rank2.CompareTo(x.rank2);
                    }
                }
                else
                {
                    return y.rank1.CompareTo(x.rank1);
                }
            }
        );

        // ranking is the rank shown and rankTotal is the position in the list. After a tie the
        // next different row jumps to its position, so counts (5,2,0), (5,2,0) and (3,0,0) give
        // ranks 1, 1 and 3.
        int ranking = 1;
        int rankTotal = 1;
        ItemData prev = null;

        for (int i = 0; i < m_viewList.Count; ++i)
        {
            ItemData item = m_viewList[i];

            //如果所有 rank 值相同，就都是同一个排名
            if (prev != null)
            {
                if (item.rank1 != prev.rank1 || item.rank2 != prev.rank2 || item.rank3 != prev.rank3)
                {
                    ranking = rankTotal;
                }
            }

            item.rankingText = ranking.ToString();

            // Also fills the player's own rank label at the top.
            if (item.code == PriveRen.Me.nation)
            {
                myRanking.text = string.Format(@"[i]{0}", ranking);
            }

            prev = item;
            ++rankTotal;
        }

        yield return null;

        UIInputWait.Remove(@"RequestRanking");
        scrollView.Init(m_viewList.Count, OnIndexChanged);
    }
}
