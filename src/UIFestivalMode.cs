/*
 * Top-level controller of festival mode, which picks among coming, lobby, result and contest views
 * according to the manager's status. OpenMode stores a back callback and activates the object;
 * OnEnable then registers two console commands and opens the right view. Child panels get OnClose
 * as their back action, which ends the mode and fires the stored callback once. Status-change
 * events swap panels while the mode stays open, and the contest view is created on demand and
 * rebuilt when the contest type changes.
 */
using UnityEngine;
using PriveRen;
using PriveRen.Network;

public class UIFestivalMode : MonoBehaviour
{
    public GameObject concoursPrefab;
    public GameObject survivalPrefab;
    public AudioClip festivalSound;

    public UIFestivalComing festivalComing;
    public UIFestivalLobby festivalLobby;
    public UIFestivalResult festivalResult;

    public UIContestRewardList contestRewardList;
    public UIFestivalRanking festivalRanking;
    public UIFestivalMission festivalMission;
    public UIFestivalShop festivalShop;

    public GameObject gameHelpPrefab;


    private PriveRen.ContestType m_contestType;

    private System.Action m_onBack = null;
    private UIContestMode m_contest = null;


	void OnEnable()
    {
        PriveRen.FestivalManager.onChangeStatus += OnFestivalChange;

        UIMainSceneManager.instance.mainSound.PlayBGM(festivalSound);

        CC.Add("quest", OnCommandQuest);
        CC.Add("clear", OnCommandClear);

        // Goes straight back into the contest when the last game played was a festival game during
        // play; otherwise it opens the panel for the current status.
        if(PriveRen.FestivalManager.status == PriveRen.FestivalManager.Status.Playing && PlayInfo.lastInfo.gameMode == GameMode.FESTIVAL) {
            OpenContest();
        }
        else {
            switch(PriveRen.FestivalManager.status) {
                case PriveRen.FestivalManager.Status.None: {
                    OnClose();
                    break;
                }
                case PriveRen.FestivalManager.Status.Coming: {

                    festivalComing.Open(this, OnClose);

                    break;
                }
                case PriveRen.FestivalManager.Status.Playing: {

                    festivalLobby.Open(this, OnClose);
                    break;
                }
                case PriveRen.FestivalManager.Status.Ended:
                case PriveRen.FestivalManager.Status.Closed: {
                    festivalResult.Open(this, OnClose);

                    break;
                }
            }
        }

        // Reset after the check so later openings go to the status panels rather than back into
        // the contest.
        PlayInfo.lastInfo.gameMode = GameMode.NONE;
    }

    void OnDisable()
    {
        PriveRen.FestivalManager.onChangeStatus -= OnFestivalChange;

        CC.Remove("quest");
        CC.Remove("clear");
    }

    /// <summary>
    /// Does nothing unless the festival is playing and has a contest type.
    /// </summary>
    public void OpenContest()
    {
        if(PriveRen.FestivalManager.status != PriveRen.FestivalManager.Status.Playing) {
            return;
        }
        if(PriveRen.FestivalManager.contestType == PriveRen.ContestType.None) {
            return;
        }

        // Reuses the existing contest view while its type is unchanged, and otherwise builds a new
        // one.
        if(m_contest == null || PriveRen.FestivalManager.contestType != m_contestType) {
            m_contestType = PriveRen.FestivalManager.contestType;
            if(m_contest != null) {
                // The old view is destroyed after a one-second delay and the reference is dropped
                // at once.
                Destroy(m_contest.gameObject, 1.0f);
                m_contest = null;
            }

            switch(m_contestType) {
                case PriveRen.ContestType.Concours: {
                    GameObject contestObj = NGUITools.AddChild(gameObject, concoursPrefab);
                    m_contest = contestObj.GetComponent<UIContestMode>();
                    break;
                }
                case PriveRen.ContestType.Survival: {
                    GameObject contestObj = NGUITools.AddChild(gameObject, survivalPrefab);
                    m_contest = contestObj.GetComponent<UIContestMode>();
                    break;
                }
            }
        }

        // A type with no matching prefab leaves m_contest null, so control falls back to the
        // status panel.
        if(m_contest != null) {
            m_contest.OpenMode(this, OnContestBack);
        }
        else {
            OnContestBack();
        }
    }

    public void OnRanking()
    {
        festivalRanking.OpenRanking();
    }

    public void OnShop()
    {
        festivalShop.Open();
    }
    
    public void OnContestReward()
    {
        contestRewardList.Open();
    }

    public void OnMission()
    {
        festivalMission.Open();
    }

    public void OnButtonHelp()
    {
        GameObject obj = NGUITools.AddChild(gameObject, gameHelpPrefab);
        UIGameHelp popup = obj.GetComponent<UIGameHelp>();
        popup.OpenHelp();
    }

    /// <summary>
    /// Back target for the contest view; it reopens whichever panel matches the current status.
    /// </summary>
    private void OnContestBack()
    {
        switch(PriveRen.FestivalManager.status) {
            case PriveRen.FestivalManager.Status.None: {
                OnClose();
                break;
            }
            case PriveRen.FestivalManager.Status.Coming: {

                festivalComing.Open(this, OnClose);

                break;
            }
            case PriveRen.FestivalManager.Status.Playing: {

                festivalLobby.Open(this, OnClose);

                break;
            }
            case PriveRen.FestivalManager.Status.Ended:
            case PriveRen.FestivalManager.Status.Closed: {
                festivalResult.Open(this, OnClose);

                break;
            }
        }
    }

    /// <summary>
    /// The callback is cleared after it is invoked, so closing twice notifies the caller only once.
    /// </summary>
    private void OnClose()
    {
        Me.status = UserStatus.StandBy;
        UIMainSceneManager.instance.mainSound.PlayBGM();

        gameObject.SetActive(false);
        if(m_onBack != null) {
            m_onBack.Invoke();
            m_onBack = null;
        }
    }

	public void OpenMode(System.Action callback)
    {
        m_onBack = callback;
        gameObject.SetActive(true);
	}

    /// <summary>
    /// Hides the two panels that do not match the new status, and opens the matching one only if it
    /// is not already active, so Open is not repeated.
    /// </summary>
    private void OnFestivalChange(PriveRen.FestivalManager.Status status)
    {
        switch(status) {
            case PriveRen.FestivalManager.Status.None: {
                OnClose();

                break;
            }
            case PriveRen.FestivalManager.Status.Coming: {
                
                if(festivalResult.gameObject.activeSelf) {
                    festivalResult.gameObject.SetActive(false);
                }
                if(festivalLobby.gameObject.activeSelf) {
                    festivalLobby.gameObject.SetActive(false);
                }

                if(festivalComing.gameObject.activeSelf == false) {
                    festivalComing.Open(this, OnClose);
                }

                break;
            }

            case PriveRen.FestivalManager.Status.Playing: {

                if(festivalResult.gameObject.activeSelf) {
                    festivalResult.gameObject.SetActive(false);
                }
                if(festivalComing.gameObject.activeSelf) {
                    festivalComing.gameObject.SetActive(false);
                }

                if(festivalLobby.gameObject.activeSelf == false) {
                    festivalLobby.Open(this, OnClose);
                }
                break;
            }
            case PriveRen.FestivalManager.Status.Ended:
            case PriveRen.FestivalManager.Status.Closed: {

                if(festivalLobby.gameObject.activeSelf) {
                    festivalLobby.gameObject.SetActive(false);
                }
                if(festivalComing.gameObject.activeSelf) {
                    festivalComing.gameObject.SetActive(false);
                }

                if(festivalResult.gameObject.activeSelf == false) {
                    festivalResult.Open(this, OnClose);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Console command "clear &lt;stageid&gt;": it starts a contest play on the stage and then
    /// saves a finished result using the returned playkey. int.Parse throws on non-numeric text.
    /// </summary>
    void OnCommandClear(string[] args, System.Action<string> output)
    {
        if(args.Length < 2) {
            output("Invalid argument : ex) clear <stageid>");
        }
        else {
            int stageID = int.Parse(args[1]);
            var stage = PriveRen.FestivalManager.stage.Find(stageID);
            // An id of 0 from Find is treated as stage not found.
            if(stage.id == 0) {
                output("Invalid stageid");
                return;
            }

            NetPlayContest.Param param = new NetPlayContest.Param();

            param.stage = stageID;
            GameNet.Request<NetPlayContest>("playContest", param, (int error, NetPlayContest data) => {
                if(error == 0) {
                    Me.gold = data.gold;

                    NetSaveContest.Param savePlayParam = new NetSaveContest.Param();
                    savePlayParam.playkey = data.playkey;
                    savePlayParam.result.finish = 1;
                    savePlayParam.result.score = 280000;

                    // The save request runs only after a successful play request, because it needs
                    // that request's playkey.
                    GameNet.Request<NetSaveContest>("saveContest", savePlayParam, (int error2, NetSaveContest data2) => {
                        if(error2 == 0) {
                            output("success !");
                        }
                        else {
                            output("festival error");
                        }
                    }, true);
                }
                else {
                    output("festival error");
                }
            }, true);
        }
    }

    /// <summary>
    /// Console command "quest &lt;type&gt;": it asks the server to add a festival mission of that
    /// type and stores the returned day's missions.
    /// </summary>
    void OnCommandQuest(string[] args, System.Action<string> output)
    {
        if(args.Length < 2) {
            output("Invalid argument : ex) quest 1");
        }
        else {
            int questType = int.Parse(args[1]);
            if(System.Enum.IsDefined(typeof(PriveRen.QuestType), questType)) {
                // A defined type that is not enabled produces no request and no output.
                if(PriveRen.FestivalManager.IsMissionEnabled((PriveRen.QuestType)questType)) {

                    NetAddFestivalQuest.Param param = new NetAddFestivalQuest.Param();
                    param.mission = questType;

                    GameNet.Request<NetAddFestivalQuest>("addFestivalQuest", param, (int error, NetAddFestivalQuest data) => {
                        if(error == 0) {
                            FestivalManager.SetMission(data.quest.day, data.quest.missions);
                        }
                    }, true);

                }
            }
            else {
                output("Invalid quest id");
            }
        }
    }
}
