/*
 * Popup that reveals contest rewards one after another. Open stores the gold, point and stone
 * amounts, hides every part, disables OK and then activates the panel. OnEnable plays the opening
 * tween and then starts RewardEffect, which bounces in the gold, then the points, then the stone.
 * The back button and close only close the panel once OK has been enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PriveRen;

public class UIContestRewardPanel : UIPopupPanel
{
    public GameObject goldObject;
    public GameObject pointObject;
    public GameObject stoneObject;

    public UILabel labelGold;
    public UILabel labelPoint;
    public UIStone uiStone;

    public UIButton okButton;
    public AudioClip stoneSound;
    public AudioClip rewardSound;

    public float openTime = 0.2f;

    public float showTime = 0.5f;

    int m_gold;
    int m_point;
    Stone m_stone;

    /// <summary>
    /// This runs after Open activates the object, so the amounts stored in Open are already set
    /// when the coroutine starts.
    /// </summary>
    void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;

        OpenTween(() =>
        {
            StartCoroutine(RewardEffect(m_gold, m_point, m_stone));
        });
        
    }

    void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
        uiStone.stone = null;
        m_stone = null;
    }

    public void OnButtonClose()
    {
        if(okButton.isEnabled)
        {
            CloseTween();
        }
    }

    public void Open(int gold, int point, Stone stone)
    {
        m_gold = gold;
        m_point = point;
        m_stone = stone;


        goldObject.SetActive(false);
        pointObject.SetActive(false);
        stoneObject.SetActive(false);
        okButton.isEnabled = false;

        gameObject.SetActive(true);

        NGUITools.PlaySound(rewardSound);
    }


    public void OnButtonStone()
    {
        if(uiStone.stone != null && UISceneManager.popMgr != null)
        {
            NGUITools.PlaySound(stoneSound);
            UISceneManager.popMgr.OpenStoneInfo(uiStone.stone);
        }
    }

    IEnumerator RewardEffect(int gold, int point, Stone stone)
    {
        // Waits one frame before revealing anything.
        yield return null;

        if(gold > 0)
        {
            labelGold.text = gold.ToString("N0");
            goldObject.SetActive(true);
            yield return StartCoroutine(UpdateBounce(goldObject.transform));
        }
        
        if( point > 0)
        {
            // Each later reward hides the earlier ones, so only one reward is on screen at a time.
            goldObject.SetActive(false);
            labelPoint.text = point.ToString("N0");
            pointObject.SetActive(true);
            yield return StartCoroutine(UpdateBounce(pointObject.transform));
        }
        // OK is enabled before the stone bounce, so the player can close the panel while the stone
        // is still appearing.
        okButton.isEnabled = true;

        if(stone != null)
        {
            goldObject.SetActive(false);
            pointObject.SetActive(false);

            uiStone.stone = stone;
            stoneObject.SetActive(true);
            yield return StartCoroutine(UpdateBounce(stoneObject.transform));
        }

    }

    /// <summary>
    /// Scales the object from 0.1 to full size over openTime seconds, then holds it for showTime.
    /// With openTime 0.2, a frame at t 0.1 gives a scale of 0.55. Vector3.Lerp clamps t/openTime,
    /// so a last frame that overshoots still ends at full size.
    /// </summary>
    IEnumerator UpdateBounce(Transform tr)
    {
        float t = 0f;
        Vector3 from = new Vector3(0.1f, 0.1f, 1f);
        while (t < openTime)
        {
            t += Time.deltaTime;
            tr.localScale = Vector3.Lerp(from, Vector3.one, t / openTime);
            yield return null;
        }

        yield return new WaitForSeconds(showTime);
    }
}
