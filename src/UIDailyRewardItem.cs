/*
 * Displays one of five daily reward slots, chosen by dailyStep, and restyles it whenever the
 * player's daily reward step changes. A slot is idle (dimmed), in progress (enlarged with a
 * countdown to the next reward), ready to claim, or complete. It shows its reward: table gold for
 * slots 1 to 4, and the final refine count or stone for slot 5. The diamond marker is visible only
 * while the festival status is Playing.
 */
using UnityEngine;
using System.Collections;
using System;
using PriveRen;

public class UIDailyRewardItem : MonoBehaviour
{
    public UIWidget widget;
    public int dailyStep;
    public UISprite spriteBack1;
    public UISprite spriteBack2;
    public GameObject rewardGold;
    public GameObject rewardDiamond;
    public GameObject rewardRefine;
    public GameObject rewardStone;
    public UIStone stoneInfo;
    
    public UILabel labelRewardCount;
    public UILabel labelRemainTime;
    public UIProgressBar progressTime;
    public GameObject completeObject;
    public GameObject progressObject;
    public GameObject rewardObject;
    
    /// <summary>
    /// Starting depth of spriteBack1. Progress and ready slots add 2 to both back sprites, raising
    /// them above their starting depths.
    /// </summary>
    int m_backDepth;
    /// <summary>
    /// Last step applied; styling is redone only when the incoming step differs from it. It starts
    /// at the enum's default, so a first step equal to that default keeps the Awake styling.
    /// </summary>
    UserDailyReward.Step m_step;
    /// <summary>
    /// True while UpdateNextTime runs; the coroutine sets this itself and clears it when the
    /// countdown ends.
    /// </summary>
    bool m_bProgress = false;
    Coroutine m_coNextTime;
    
    void Awake()
    {
        widget.alpha = 0.5f;
        
        m_backDepth = spriteBack1.depth;
        spriteBack1.depth = m_backDepth;
        spriteBack2.depth = m_backDepth + 1;
        
        transform.localScale = Vector3.one;
        
        completeObject.SetActive(false);
        progressObject.SetActive(false);
        rewardObject.SetActive(false);
        
        // The last slot never shows the gold icon.
        if(dailyStep == GameApp.dailyRewardTable.lastOrder)
        {
            rewardGold.SetActive(false);
        }
        
        stoneInfo.onStoneClick = OnStoneClick;
    }
    
    void OnEnable()
    {
        FestivalManager.onChangeStatus += OnFestivalChange;        
        Me.dailyReward.onChangeStep += OnChangeDailyStep;
        
        // Applies the current state at once instead of waiting for the next change events.
        OnChangeDailyStep(Me.dailyReward.step);
        OnFestivalChange(FestivalManager.status);
    }
    
    void OnDisable()
    {
        FestivalManager.onChangeStatus -= OnFestivalChange;
        Me.dailyReward.onChangeStep -= OnChangeDailyStep;
        
        // Lets the next OnEnable start a fresh countdown if the slot is still in progress.
        m_bProgress = false;
    }
    
    void OnStoneClick(Stone stone)
    {
        UISceneManager.popMgr.OpenStoneInfo(stone);
    }
    
    void OnFestivalChange(FestivalManager.Status status)
    {
        rewardDiamond.SetActive(status == FestivalManager.Status.Playing);
    }
    
    void OnChangeDailyStep(UserDailyReward.Step step)
    {
        bool progress = false;
        bool ready = false;
        bool complete = false;
        
        // complete relies on the Step enum placing each slot's Ready before the steps of later
        // slots; for slot 2, any step above Step2Ready counts as done. Any other dailyStep leaves
        // all three flags false.
        switch(dailyStep)
        {
        case 1:
            progress = (step == UserDailyReward.Step.Step1Progress);
            ready = (step == UserDailyReward.Step.Step1Ready);
            complete = step > UserDailyReward.Step.Step1Ready;
            break;
        case 2:
            progress = (step == UserDailyReward.Step.Step2Progress);
            ready = (step == UserDailyReward.Step.Step2Ready);
            complete = step > UserDailyReward.Step.Step2Ready;
            break;
        case 3:
            progress = (step == UserDailyReward.Step.Step3Progress);
            ready = (step == UserDailyReward.Step.Step3Ready);
            complete = step > UserDailyReward.Step.Step3Ready;
            break;
        case 4:
            progress = (step == UserDailyReward.Step.Step4Progress);
            ready = (step == UserDailyReward.Step.Step4Ready);
            complete = step > UserDailyReward.Step.Step4Ready;
            break;
        case 5:
            progress = (step == UserDailyReward.Step.Step5Progress);
            ready = (step == UserDailyReward.Step.Step5Ready);
            complete = step > UserDailyReward.Step.Step5Ready;
            break;
        }
        
        if(m_step != step)
        {
            m_step = step;
        
            if(complete)
            {
                widget.alpha = 1f;
                spriteBack1.depth = m_backDepth;
                spriteBack2.depth = m_backDepth + 1;
                transform.localScale = Vector3.one;
                
                completeObject.SetActive(true);
                progressObject.SetActive(false);
                rewardObject.SetActive(false);
            }
            else if(progress)
            {
                widget.alpha = 1f;
                // Progress and ready slots share the same raised depth and 1.2 scale; they differ
                // only in which object is shown.
                spriteBack1.depth = m_backDepth + 2;
                spriteBack2.depth = m_backDepth + 3;
                transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                
                completeObject.SetActive(false);
                progressObject.SetActive(true);
                rewardObject.SetActive(false);
            }
            else if(ready)
            {
                widget.alpha = 1f;
                spriteBack1.depth = m_backDepth + 2;
                spriteBack2.depth = m_backDepth + 3;
                transform.localScale = new Vector3(1.2f, 1.2f, 1f);
                
                completeObject.SetActive(false);
                progressObject.SetActive(false);
                rewardObject.SetActive(true);
            }
            else
            {
                widget.alpha = 0.5f;
                spriteBack1.depth = m_backDepth;
                spriteBack2.depth = m_backDepth + 1;
                transform.localScale = Vector3.one;
                
                completeObject.SetActive(false);
                progressObject.SetActive(false);
                rewardObject.SetActive(false);            
            }
            
            // reward Label
            if(dailyStep == 5)
            {
                // Slot 5 prefers the refine reward. Only when lastRefine is 0 or less does it fall
                // back to the stone, and with neither it clears the display and logs an error.
                if(Me.dailyReward.finalReward.lastRefine > 0)
                {
                    rewardRefine.SetActive(true);
                    rewardStone.SetActive(false);
                    
                    labelRewardCount.text = Me.dailyReward.finalReward.lastRefine.ToString();
                }
                else
                {
                    Stone stone = Me.dailyReward.finalReward.GetStone();
                    if(stone != null)
                    {
                        stoneInfo.stone = stone;
                        
                        labelRewardCount.text = stone.name;
                        
                        rewardRefine.SetActive(false);
                        rewardStone.SetActive(true);
                    }
                    else
                    {
                        stoneInfo.stone = null;
                        
                        labelRewardCount.text = string.Empty;
                        
                        rewardRefine.SetActive(false);
                        rewardStone.SetActive(false);
                        
                        Debug.LogError("Invalid last reward");
                    }
                }
            }
            else
            {
                DailyReward reward = GameApp.dailyRewardTable.Find(dailyStep);
                // Slots 1 to 4 read gold from the table entry for their step number.
                labelRewardCount.text = reward.gold.ToString();
            }
        }
        
        // Runs on every call, even when the step is unchanged, so the countdown is started or
        // stopped to match the current step.
        if(progress)
        {
            if(!m_bProgress)
            {
                // StartCoroutine runs the body up to its first yield at once, so m_bProgress is
                // already true when this returns.
                m_coNextTime = StartCoroutine(UpdateNextTime());
            }
        }
        else
        {
            if(m_bProgress)
            {
                if(m_coNextTime != null)
                {
                    StopCoroutine(m_coNextTime);
                    m_coNextTime = null;
                }
                m_bProgress = false;
            }
        }
    }
    
    IEnumerator UpdateNextTime()
    {
        m_bProgress = true;
        
        var waitOneSec = new WaitForSeconds(1f);
        
        while(ServerTime.Now < Me.dailyReward.nextTime)
        {
            TimeSpan tsCur = Me.dailyReward.nextTime - ServerTime.Now;
            TimeSpan tsTotal = Me.dailyReward.nextTime - Me.dailyReward.recvTime;
            
            labelRemainTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}", tsCur.Hours, tsCur.Minutes, tsCur.Seconds);
            // Fraction of the wait already elapsed; e.g. 1 hour left of a 4 hour gap since
            // recvTime gives 1 - 1/4 = 0.75.
            progressTime.value = 1f - (float)(tsCur.TotalSeconds / tsTotal.TotalSeconds);
            
            yield return waitOneSec;
        }
        
        // The loop exits once server time reaches nextTime, or at once if it already has, leaving
        // a full bar.
        labelRemainTime.text = "00:00:00";
        progressTime.value = 1f;
        m_bProgress = false;
    }
}
