/*
 * Fills a profile panel from a NetGetProfile response and runs its follow controls. SetProfile
 * stores the uid, writes the labels, sprites, sliders and tables from the data, and then shows the
 * follow or edit controls depending on whether the profile is the local player's and whether it is
 * already followed. OnButtonFollow and OnButtonUnfollow act on the stored uid, so SetProfile has
 * to run before either button is used. Both buttons ignore clicks while the panel's widget is not
 * fully opaque.
 */
using UnityEngine;
using PriveRen.Network;
using PriveRen;

public class UIUserProfile : MonoBehaviour
{
	private const string NonData = "-";
	/// <summary>
	/// Shown in each rank label whose count is missing from the ranks array.
	/// </summary>
	private const string ZeroData = "0";
	
	#region Serialize
	
	public UIWidget widget;
	
	[System.Serializable]
	public class UserInfo
	{
		public UIUserPhoto userPhoto;
		public UISprite userNation;
		public UILabel userName;
		public UILabel nationName;
		public UIUserMessage userMessage;
		public UILabel labelSinglePlayed;
		public UILabel labelBattlePlayed;
		public UILabel labelFollowers;
		public UILabel labelBattleArena;
		public UILabel labelBestBP;
		public UILabel labelJoined;
		public UITable joinedTable;
	}
	
	[System.Serializable]
	public class UserLevel
	{
		public UILabel level;
		public UILabel levelRate;
		public UITable levelTable;
		public UISlider levelSlider;
	}
	
	[System.Serializable]
	public class SingleInfo
	{
		public UILabel labelScore;
		public UILabel labelRankP;
		public UILabel labelRankSS;
		public UILabel labelRankS;
		public UILabel labelRankA;
		public UITable tableSP;
	}
	
	[System.Serializable]
	public class BattleInfo
	{
		public UILabel labelGradeName;
		public UISprite spriteGrade;
		public UISprite spriteGradeLevel;
		public UILabel labelGradeRate;
		public UIProgressBar progressGrade;
		public UILabel labelBP;
		public UITable tableBP;
		public UILabel labelWins;
		public UILabel labelWinRate;
		public UILabel labelWinStreak;
	}
	
	public UserInfo userInfo;
	
	public UserLevel userLevel;
	
	public SingleInfo singleInfo;
	
	public BattleInfo battleInfo;
	
	public GameObject followingObject;
	public GameObject followButton;
	public GameObject unfollowButton;
	public GameObject editButton;
	
	public GameObject msgboxFollowLimitPrefab;
	
	#endregion
	
	#region Properties
	
	public string userName
	{
		get { return userInfo.userName.text; }
		set { userInfo.userName.text = value; }
	}
	
	public string userNation
	{
		get { return userInfo.userNation.spriteName; }
		set 
		{ 
			userInfo.userNation.spriteName = value; 
			// Setting the nation also refreshes the nation name from the nation table and resizes
			// the flag sprite to its pixel size.
			userInfo.nationName.text = GameApp.nationTable.FindName(value);
			userInfo.userNation.MakePixelPerfect();
		}
	}
	
	public UIUserMessage userMessage
	{
		get { return userInfo.userMessage; }
	}
	
	public string userImage
	{
		get { return userInfo.userPhoto.image; }
	}
	
	#endregion
	
	//Variables
	private int m_useruid;
	
	#region unity messages

	void Awake()
	{
	
	}
	
	#endregion
	
	#region Public Methods
	
	public void SetProfile(int uid, NetGetProfile data)
	{
		m_useruid = uid;
		
		//userInfo
		userInfo.userPhoto.SetImage(data.image, data.name);
		userInfo.userName.text = data.name;
		
		userInfo.userNation.spriteName = data.nation;
		userInfo.userNation.MakePixelPerfect();
		userInfo.nationName.text = GameApp.nationTable.FindName(data.nation);
		
		userInfo.userMessage.Init(data.message.text, data.message.option);
		
		userInfo.labelSinglePlayed.text = data.single.playcount.ToString();
		// Battles played counts draws as well, e.g. 5 wins, 3 losses and 2 draws show 10.
		userInfo.labelBattlePlayed.text = (data.battle.record.win + data.battle.record.lose + data.battle.record.draw).ToString();
		userInfo.labelFollowers.text = data.followers.ToString();
		// The arena number is cast to MusicMode and shown by its enum name.
		userInfo.labelBattleArena.text = ((MusicMode)data.battle.arena).ToString();
		userInfo.labelBestBP.text = data.battle.maxbp.ToString("N0");
		userInfo.labelJoined.text = ServerTime.ToDateTime(data.joindate).ToShortDateString();
		// Asks the table to lay out again, since the label widths have just changed.
		userInfo.joinedTable.repositionNow = true;
		
		//EXP
		float rate = GameApp.levelTable.GetNextLevelRate(data.single.sp);
		// The level and the progress toward the next level both come from the single-play score.
		userLevel.level.text = GameApp.levelTable.GetLevel(data.single.sp).ToString();
		userLevel.levelRate.text = rate.ToString("P0");
		userLevel.levelSlider.value = rate;
		userLevel.levelTable.repositionNow = true;
		
		//singleInfo
		int rankLen = data.single.ranks != null ? data.single.ranks.Length : 0;
		
		singleInfo.labelScore.text = data.single.sp.ToString("N0");
		// Rank counts are read by position: index 8 for P, 7 for SS, 6 for S and 5 for A. A null
		// or short array falls back to "0", e.g. a length-7 array fills S and A but leaves SS and
		// P at "0".
		singleInfo.labelRankP.text = rankLen >= 9 ? data.single.ranks[8].ToString("N0") : ZeroData;
		singleInfo.labelRankSS.text = rankLen >= 8 ? data.single.ranks[7].ToString("N0") : ZeroData;
		singleInfo.labelRankS.text = rankLen >= 7 ? data.single.ranks[6].ToString("N0") : ZeroData;
		singleInfo.labelRankA.text = rankLen >= 6 ? data.single.ranks[5].ToString("N0") : ZeroData;
		singleInfo.tableSP.repositionNow = true;
		
		//battleInfo
		BattleGrade grade = new BattleGrade(data.battle.bp);
		float nextGradeRate = GameApp.gradeTable.NextGradeRate(data.battle.bp);
		
		battleInfo.spriteGrade.spriteName = grade.ToGradeSprite();
		battleInfo.spriteGradeLevel.spriteName = grade.ToLevelSprite();
		battleInfo.labelGradeRate.text = nextGradeRate.ToString("P0");
		battleInfo.progressGrade.value = nextGradeRate;
		
		battleInfo.labelBP.text = data.battle.bp.ToString("N0");
		battleInfo.tableBP.repositionNow = true;
		
		battleInfo.labelWins.text = data.battle.record.win.ToString("N0");
		// The win rate leaves out draws, unlike the played total: 6 wins, 2 losses and 4 draws
		// give 75.0% while 12 are shown as played.
		int battlePlayCnt = data.battle.record.win + data.battle.record.lose;
		if (battlePlayCnt > 0)
		{
			battleInfo.labelWinRate.text = ((float)data.battle.record.win / (float)battlePlayCnt).ToString("P1");
		}
		else
		{
			// With no wins or losses there is nothing to divide by, so fixed text is shown.
			battleInfo.labelWinRate.text = "0.0%";
		}
		battleInfo.labelWinStreak.text = data.battle.maxwinning.ToString("N0");
		battleInfo.labelGradeName.text = grade.ToString();
		
		// On the player's own profile only the edit button is visible.
		if (m_useruid == Me.uid)
		{
			followingObject.SetActive(false);
			followButton.SetActive(false);
			unfollowButton.SetActive(false);
			editButton.SetActive(true);
		}
		else
		{
			// Other users are added to GameUser with their name, nation, score, bp and image
			// before the follow state is checked.
			GameUser.Add(m_useruid, data.name, data.nation, data.single.sp, data.battle.bp, data.image);
			
			if (Me.community.isFollowing(m_useruid))
			{
				followingObject.SetActive(true);
				followButton.SetActive(false);
				unfollowButton.SetActive(true);
				editButton.SetActive(false);
			}
			else
			{
				followingObject.SetActive(false);
				followButton.SetActive(true);
				unfollowButton.SetActive(false);
				editButton.SetActive(false);
			}
		}
	}
	
	#endregion
	
	#region UI Event 
	public void OnButtonFollow()
	{
		// Clicks are dropped until the widget is fully opaque, such as while it is fading in.
		if(widget.alpha < 1f)
			return;
		
		// At 100 or more followed users, a limit message box is spawned as a child instead of
		// following, and its callback destroys it whatever the answer.
		if (Me.community.followCount >= 100)
		{
			var obj = NGUITools.AddChild(gameObject, msgboxFollowLimitPrefab);
			var msgbox = obj.GetComponent<UIMessageBox>();

			msgbox.OpenBox(
				(bool bOK) =>
				{
					UnityEngine.Object.Destroy(obj);
				});
		}
		else
		{
			// The buttons swap only when the callback reports success; the edit button is left as
			// it is.
			Me.community.Follow(m_useruid, (success)=>
			{
				if (success)
				{
					followingObject.SetActive(true);
					followButton.SetActive(false);
					unfollowButton.SetActive(true);
				}
			});
		}
	}
	
	public void OnButtonUnfollow()
	{
		if(widget.alpha < 1f)
			return;
		
		// As with following, the visible state changes only after a successful reply.
		Me.community.Unfollow(m_useruid, (success)=>
		{
			if (success)
			{
				followingObject.SetActive(false);
				followButton.SetActive(true);
				unfollowButton.SetActive(false);
			}
		});
	}
	#endregion
}
