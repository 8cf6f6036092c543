/*
 * Root of the battle result screen. Open shows the complete view when both the player's and the
 * opponent's battle results are finished, and the stop view otherwise. The win, lose and draw
 * methods each create their prefab as a child and pass it the previous point value, the gold and
 * the match data. Exit requests are ignored until OnResultComplete has set the completion flag.
 */
using UnityEngine;
using PriveRen;

public class UIResultBattle : MonoBehaviour
{
	public UIResultBattleComplete 	resultComplete;
	public UIResultBattleStop 		resultStop;
    public GameObject               winPrefab;
    public GameObject               losePrefab;
    public GameObject               drawPrefab;

    private bool m_resultComplete;

    public void Open(PlayScore score)
	{
		gameObject.SetActive(true);
		// Both sides must have finished for the complete view. If either side stopped, the stop
		// view is shown.
		if(PlayInfo.playUser.battleResult.finish && PlayInfo.matchUser.battleResult.finish)
		{
			resultComplete.Open();
		}
		else
		{
			resultStop.Open();
		}
	}

    public void OnButtonExit()
    {
        // Exit does nothing until OnResultComplete has run. Nothing in this class clears the flag
        // once it is set.
        if (!m_resultComplete) return;

        if (UIPlaySceneManager.instance != null)
        {
            UIPlaySceneManager.instance.OnButtonExit();
        }
    }

    public void OnResultComplete()
    {
        m_resultComplete = true;
    }

    public void OpenWin(int prePoint, int gainGold, PriveRen.Network.NetSaveMatch data)
    {
        // Each call adds a new child window, so repeated calls stack several windows.
        var window = NGUITools.AddChild(gameObject, winPrefab);
        var script = window.GetComponent<UIResultBattleWin>();
        // If the prefab lacks the component, the window still exists but is never filled in.
        if(script != null)
        {
            script.OpenResult(prePoint, gainGold, data);
        }
    }

    public void OpenLose(int prePoint, PriveRen.Network.NetSaveMatch data)
    {
        var window = NGUITools.AddChild(gameObject, losePrefab);
        var script = window.GetComponent<UIResultBattleLose>();
        if(script != null)
        {
            script.OpenResult(prePoint, data);
        }
    }

    public void OpenDraw(int prePoint, int gainGold, PriveRen.Network.NetSaveMatch data)
    {
        var window = NGUITools.AddChild(gameObject, drawPrefab);
        var script = window.GetComponent<UIResultBattleDraw>();
        if(script != null)
        {
            script.OpenResult(prePoint, gainGold, data);
        }
    }

    public void OpenStoneInfo(Stone stone)
    {
        if (UISceneManager.popMgr != null)
        {
            UISceneManager.popMgr.OpenStoneInfo(stone);
        }
    }
}
