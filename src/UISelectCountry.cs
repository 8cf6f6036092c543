/*
 * Popup listing countries in a recycling scroll view, filled from the game's nation table of
 * code-to-name pairs. After the first open tween finishes, the list is built once and the scroll
 * view is given the count. The scroll view then calls OnIndexChanged to fill each reused row. A
 * click on any row arrives through the items' shared static event; it reports the name and code
 * once to onSelected and closes the popup. Disabling destroys the whole object, so each opening
 * needs a new instance.
 */
using UnityEngine;
using System;

public class UISelectCountry : UIPopupPanel
{
    public UIScrollView2 scrollView;

    private struct Node
    {
        public string code;
        public string name;
    }

    public event Action<string, string> onSelected;

    private PriveRen.FastList<Node> m_itemList;

    void Awake()
    {
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnClose;
        UISelectCountryItem.onClick += OnItemClicked;
        OpenTween(() =>
        {
            if (m_itemList == null)
            {
                m_itemList = new PriveRen.FastList<Node>(PriveRen.GameApp.nationTable.Count);
                var iter = PriveRen.GameApp.nationTable.GetEnumerator();
                while (iter.MoveNext())
                {
                    m_itemList.Add(new Node() { code = iter.Current.Key, name = iter.Current.Value });
                }

                // Rows are recycled, so OnIndexChanged may be called with an index past the end of
                // the list.
                scrollView.Init(m_itemList.Count, OnIndexChanged);
            }
        });
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnClose;
        UISelectCountryItem.onClick -= OnItemClicked;
        onSelected = null;
        Destroy(gameObject);
    }

    public void OnClose()
    {
        CloseTween();
    }

    private void OnIndexChanged(GameObject item, int index)
    {
        var ctrl = item.GetComponent<UISelectCountryItem>();
        if (index < m_itemList.Count)
        {
            ctrl.countryCode = m_itemList[index].code;
            ctrl.countryName = m_itemList[index].name;
            if (!item.activeSelf)
            {
                item.SetActive(true);
            }
        }
        else if (item.activeSelf)
        {
            // Rows past the last country are hidden rather than left showing stale text.
            item.SetActive(false);
        }
    }

    private void OnItemClicked(UISelectCountryItem item)
    {
        if (onSelected != null)
        {
            // The name is passed first, then the code.
            onSelected(item.countryName, item.countryCode);
            onSelected = null;
        }
        OnClose();
    }
}
