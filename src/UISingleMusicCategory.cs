/*
 * Shows one button for the current category and cycles through categories on click: ALL, then HOT,
 * NEW, FAVORITE and back to ALL. Each handler swaps the visible button itself, then tells
 * UISingleMode, which clears the selection and changes the list.
 */
using UnityEngine;

using PriveRen;


public class UISingleMusicCategory : MonoBehaviour
{
    public UISingleMode singleMode;
    public GameObject   buttonALL;
    public GameObject   buttonHot;
    public GameObject   buttonNew;
    public GameObject   buttonFavorite;

    /// <summary>
    /// Leaves exactly one button active, the one matching the given category; UISingleMode calls
    /// this when restoring the last category.
    /// </summary>
    public void SetCategory(UISingleMusicList.MusicCategory category)
    {
        buttonALL.SetActive(category == UISingleMusicList.MusicCategory.ALL);
        buttonHot.SetActive(category == UISingleMusicList.MusicCategory.HOT);
        buttonNew.SetActive(category == UISingleMusicList.MusicCategory.NEW);
        buttonFavorite.SetActive(category == UISingleMusicList.MusicCategory.FAVORITE);
    }


    /// <summary>
    /// Each button stands for the category currently shown, so clicking it hides that button and
    /// switches to the next category.
    /// </summary>
    public void OnButtonALL()
    {
        buttonALL.SetActive(false);
        buttonHot.SetActive(true);

        singleMode.OnChangeCategory(UISingleMusicList.MusicCategory.HOT);
    }

    public void OnButtonHot()
    {
        buttonHot.SetActive(false);
        buttonNew.SetActive(true);
        singleMode.OnChangeCategory(UISingleMusicList.MusicCategory.NEW);
    }

    public void OnButtonNew()
    {
        buttonNew.SetActive(false);
        buttonFavorite.SetActive(true);

        singleMode.OnChangeCategory(UISingleMusicList.MusicCategory.FAVORITE);
    }

    public void OnButtonFavorite()
    {
        buttonFavorite.SetActive(false);
        buttonALL.SetActive(true);
        singleMode.OnChangeCategory(UISingleMusicList.MusicCategory.ALL);
    }
}
