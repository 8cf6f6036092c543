/*
 * One row of the chapter list: SetChapter keeps the chapter ID and fills the title and count
 * labels, and a click raises the static onClick with that ID, which every enabled
 * UIMissionChapterList forwards.
 */
using System;
using UnityEngine;

public class UIMissionChapterItem : MonoBehaviour
{
    public UILabel labelTitle;
    public UILabel labelCount;

    private int m_chapterID;

    public static event Action<int> onClick;

    //------------------------------------------------
    public void SetChapter(UIMissionChapterList.ItemData data)
    {
        m_chapterID = data.chapterID;
        labelTitle.text = data.title;
        labelCount.text = data.count;
    }

    private void OnClick()
    {
        if (onClick != null)
        {
            onClick(m_chapterID);
        }
    }

    //------------------------------------------------
}
