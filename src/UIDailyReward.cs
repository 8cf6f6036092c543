/*
 * Daily reward popup that follows the back button while enabled and refreshes the server date and
 * time, plus a countdown to the next server day, every second. Claiming locks input until the
 * server replies. On success it shows each granted reward kind in its own popup, one after
 * another.
 */
using UnityEngine;
using System;
using System.Collections;
using PriveRen;

public class UIDailyReward : UIPopupPanel 
{
    public UILabel labelServer;
    public UILabel labelReset;
    public GameObject openRewardPrefab;

    public UIMessageBox msgboxFullRefine;

	void Awake () 
    {
	}
	
	void OnEnable()
    {
        UISceneManager.onBackButton += OnButtonClose;
        OpenTween(null);
        StartCoroutine(UpdateResetTime());
	}
	
	void OnDisable()
    {
        UISceneManager.onBackButton -= OnButtonClose;
	}
	
	public void OnButtonClose()
    {
        CloseTween();
    }
    
    public void OnButtonReward()
    {
        // Blocks input under this key until the ReceiveReward callback removes it, whether or not
        // the claim succeeded.
        UIInputWait.Add("OnButtonReward", false);
        Me.dailyReward.ReceiveReward(delegate(bool sucess, UserDailyReward.Reward reward)
        {
            UIInputWait.Remove("OnButtonReward");

            if(sucess)
            {
                OpenGetReward(reward);
            }
        });
    }

    /// <summary>
    /// Shows one kind per call, in the order gold, refine, stone, diamond. Each popup's close
    /// callback clears that field, destroys the popup and recurses, so the next remaining kind
    /// appears. Example: gold 100 and diamond 5 give a gold popup, then a diamond popup, then
    /// nothing. The passed reward object is modified.
    /// </summary>
    void OpenGetReward(UserDailyReward.Reward reward)
    {
        if(reward.gold > 0)
        {
            var go = NGUITools.AddChild(gameObject, openRewardPrefab);
            var open = go.GetComponent<UIOpenReward>();
            open.OpenGold(reward.gold,
            delegate()
            {
                reward.gold = 0;
                Destroy(go);
                OpenGetReward(reward);
            });
        }
        else if(reward.refine > 0)
        {
            var go = NGUITools.AddChild(gameObject, openRewardPrefab);
            var open = go.GetComponent<UIOpenReward>();
            open.OpenRefine(reward.refine,
            delegate()
            {
                reward.refine = 0;
                Destroy(go);
                OpenGetReward(reward);
            });
        }
        else if(reward.stone != null)
        {
            var go = NGUITools.AddChild(gameObject, openRewardPrefab);
            var open = go.GetComponent<UIOpenReward>();
            open.OpenStone(new Stone(reward.stone),
            delegate()
            {
                reward.stone = null;
                Destroy(go);
                OpenGetReward(reward);
            });
        }
        else if(reward.diamond > 0)
        {
            var go = NGUITools.AddChild(gameObject, openRewardPrefab);
            var open = go.GetComponent<UIOpenReward>();
            open.OpenDiamond(reward.diamond,
            delegate()
            {
                reward.diamond = 0;
                Destroy(go);
                OpenGetReward(reward);
            });
        }
    }
    
    IEnumerator UpdateResetTime()
    {
        var waitOneSec = new WaitForSeconds(1f);
        while(true)
        {
            DateTime now = ServerTime.Now;
            TimeSpan ts = ServerTime.Tomorrow - now;
            
            labelServer.text = string.Format("{0} {1}", now.ToShortDateString(), now.ToShortTimeString());
            // Shows only the Hours, Minutes and Seconds parts, zero-padded; e.g. 5 h 3 m 9 s left
            // gives 05:03:09.
            labelReset.text = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);

            yield return waitOneSec;
        }
    }

}
