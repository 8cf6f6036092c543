/*
 * Language picker that offers only the languages that can actually be loaded. Start gathers the
 * active child items of every list and keeps those whose object name is either a known
 * Localization language or has a Localization text resource. It turns on the current language's
 * toggle and disables the buttons of the rest. The toggle callback then switches the game language
 * by the toggled object's name.
 */
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UISettingLanguage : UIPopupPanel
{
    //=========================================================================
    #region MonoBehaviour
    //=========================================================================
    public Transform[] languageList;

    // member fields
    private List<GameObject> m_items = new List<GameObject>();
    /// <summary>
    /// Set at the end of Start so that toggle callbacks fired during setup are ignored.
    /// </summary>
    private bool m_bStart;

    void Start()
    {
        List<GameObject> itemList = new List<GameObject>();
        for (int i = 0; i < languageList.Length; ++i )
        {
            var items = languageList[i];
            for (int j = 0; j < items.childCount; ++j)
            {
                var item = items.GetChild(j);
                // Inactive children are never offered or disabled.
                if (item.gameObject.activeSelf)
                    itemList.Add(item.gameObject);
            }
        }

        List<string> knownLanguages = new List<string>(Localization.knownLanguages);
        string language = Localization.language;
        for (int i = 0; i < itemList.Count; ++i)
        {
            // An item's object name must match a language name exactly, for example an item named
            // "English" needs that known language or a resource at Localization/English.
            bool exist = knownLanguages.Contains(itemList[i].name);
            if (!exist)
            {
                var textAsset = Resources.Load<TextAsset>("Localization/" + itemList[i].name);
                exist = (textAsset != null);
            }

            if(exist)
            {
                m_items.Add(itemList[i]);
                if (language == itemList[i].name)
                {
                    var item = itemList[i].GetComponent<UIToggle>();
                    if (item != null)
                        item.Set(true, true);
                }
            }
            else
            {
                var button = itemList[i].GetComponent<UIButton>();
                if (button != null)
                    button.isEnabled = false;
            }
        }

        m_bStart = true;
    }

    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        OpenTween();
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
    }
    #endregion

    public void OnButtonClose()
    {
        CloseTween();
    }

    public void OnToggleLanguage()
    {
        if(!m_bStart)
            return;

        // Toggling a group fires for the item turned off as well; only the item turned on changes
        // the language.
        if (UIToggle.current.value)
        {
            var language = UIToggle.current.name;
            Debug.Log("change language : " + language);
            GameApp.ChangeLanguage(language);
        }
    }
}
