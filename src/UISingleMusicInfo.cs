/*
 * Shows the detail panel for one selected song and difficulty: album art, artist, play time, best
 * score, rank sprite, stars, all-combo and lock state, like count and the top rankers. SetMusic
 * redraws only when the song id or note id differs from the pair kept in m_musicid and m_noteid,
 * then asks MusicTop3 for rankers, whose callback OnMusicTop3 fills the musicRanker slots. While
 * enabled, the panel listens for unlock and new-ranking events and reacts only when their ids
 * match the shown pair. ClearMusic empties the visuals and zeroes m_musicid, so the next SetMusic
 * rewrites the song-level fields too.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveRen;
using PriveRen.Network;

using Random = UnityEngine.Random;

public class UISingleMusicInfo : MonoBehaviour
{
	//------------------------------------------------
	[System.Serializable]
	public class TopRanker
	{
		public UISprite userNation;
		public UILabel userName;
		public UILabel userScore;

		/// <summary>
		/// Zero marks an empty slot: OnMusicTop3 and ClearRanker only reset slots with a nonzero
		/// uid, and the OnButtonTopUser handlers ignore a zero uid.
		/// </summary>
		[System.NonSerialized] public int uid;
	}
	[System.Serializable]
	public class MusicStar
	{
		/// <summary>
		/// Indexed by (int)note.musicMode in SetStart, so it needs an entry for every mode value
		/// that reaches it; ANOTHER is filtered out before indexing.
		/// </summary>
		public Color[] spriteColor;
		public string enableSpriteName;
		public string disableSpriteName;
		public UISprite[] spriteStar;

		/// <summary>
		/// Lights the first GetStarCount() stars white with enableSpriteName and gives the rest
		/// disableSpriteName tinted by the mode colour. Example: a count of 3 with 5 sprites lights
		/// indices 0–2 and dims 3–4. A null note, rank NONE or ANOTHER mode hides every star
		/// instead.
		/// </summary>
		public void SetStart(Note note)
		{
			if(note != null && note.rank != MusicRank.NONE && note.musicMode != MusicMode.ANOTHER)
			{
				int nCount = note.GetStarCount();
				for(int i=0;i<spriteStar.Length;++i)
				{
					spriteStar[i].spriteName = i < nCount ? enableSpriteName : disableSpriteName;
					spriteStar[i].color = i < nCount ? Color.white : spriteColor[(int)note.musicMode];
					spriteStar[i].enabled = true;
				}
			}
			else
			{
				for(int i=0;i<spriteStar.Length;++i)
					spriteStar[i].enabled = false;
			}
		}
	}
	//------------------------------------------------
	public UITexture		musciAlbum;
	public UILabel		musicArtist;
	public UISprite		musicRank;
	public UILabel		musicPlayTime;
	public UILabel		myBestScore;
	public GameObject	allcomboObject;
	public GameObject	lockObject;
	public GameObject	playObject;
	public GameObject	rankingMoreObject;	

	public UIToggle		toggleMusicLike;
	public UILabel		musicLikeCount;

	public MusicStar		musicStar;

	public TopRanker[]	musicRanker;

	private int m_musicid;
	private int m_noteid;

	public float		rankerDelayTime = 1.0f;

    //-------------------------------------------------
    void Awake()
    {
	    ClearMusic();

		// ClearRanker skips slots whose uid is already zero, and uid is not serialized, so it
		// starts at zero; these fields are written here unconditionally to put every slot in the
		// "-" state on first load.
		for(int i = 0; i < musicRanker.Length; ++i)
		{
			musicRanker[i].uid = 0;
			musicRanker[i].userName.text = "-";
			musicRanker[i].userNation.spriteName = string.Empty;
			musicRanker[i].userScore.text = string.Empty;
		}
	}

	void OnEnable()
	{
		Me.onMusicUnlock += OnMusicUnlock;

		GameNet.onEventNewMusicRanking += OnEventMusicRanking;
	}

	void OnDisable()
	{
		Me.onMusicUnlock -= OnMusicUnlock;

		GameNet.onEventNewMusicRanking -= OnEventMusicRanking;

		MusicTop3.CancelRequest(OnMusicTop3);
	}

	void OnMusicUnlock(int musicid, int noteid)
	{
		// Unlock events arrive for any song, so lock and play objects switch only when the
		// unlocked note is the one on show.
		if(m_musicid == musicid && m_noteid == noteid)
		{
			lockObject.SetActive(false);
			playObject.SetActive(true);
		}
	}

	//-------------------------------------------------

	public void SetMusic(Music music, int noteid)
	{
		// Comparing both ids lets a difficulty change on the same song refresh the note fields and
		// fetch that difficulty's rankers.
		if(music.id != m_musicid || noteid != m_noteid)
		{
			UpdateMusicInfo(music, noteid);

			MusicTop3.RequestRanker(music.id, noteid, OnMusicTop3);

			// Hidden by ClearMusic and shown again once a song is set.
			rankingMoreObject.SetActive(true);
		}
	}

	//---------------------------------------
	void OnMusicTop3 (List<MusicTop3.Ranker> ranker)
	{
		// Fills slots in order from the ranker list. Slots past its count, or every slot when it
		// is null, go back to the empty state, but only if they currently hold a uid. Example: 3
		// slots and 2 rankers leave slot 2 cleared.
		for(int i = 0; i < musicRanker.Length; ++i)
		{
			if(ranker != null && i < ranker.Count)
			{
				var r = ranker[i];

				musicRanker[i].uid = r.uid;
				musicRanker[i].userName.text = r.name;
				musicRanker[i].userNation.spriteName = r.nation;
				musicRanker[i].userNation.MakePixelPerfect();
				// MakePixelPerfect resizes the flag to its sprite's native size; the scale then
				// shrinks it to 80%.
				musicRanker[i].userNation.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
				musicRanker[i].userScore.text = string.Format("{0:N0}", r.score);
			}
			else if(musicRanker[i].uid != 0)
			{
				musicRanker[i].uid = 0;
				musicRanker[i].userName.text = "-";
				musicRanker[i].userNation.spriteName = string.Empty;
				musicRanker[i].userScore.text = string.Empty;
			}
		}
	}

	//-------------------------------------------------
	/// 단곡 정보를 초기화
	public void ClearMusic( )
	{
		// Only the song id is zeroed; that is enough for UpdateMusicInfo to treat the next song as
		// new and rewrite art, artist, play time and like fields.
		m_musicid = 0;	

		musciAlbum.mainTexture = null;
		musicArtist.text = string.Empty;
		musicPlayTime.text = string.Empty;
		myBestScore.text = "-";
		musicRank.spriteName = string.Empty;

		allcomboObject.SetActive (false);
		lockObject.SetActive(false);
		playObject.SetActive(false);
		
		// The like toggle stays unchecked and disabled until UpdateMusicInfo enables it for a real
		// song.
		toggleMusicLike.Set(false, false);
		toggleMusicLike.enabled = false;

		rankingMoreObject.SetActive(false);
		
		musicStar.SetStart(null);

		ClearRanker();
	}
	
	public void OnButtonTopUser1()
	{
		// The three button handlers index slots 0–2 directly, so musicRanker needs at least three
		// entries.
		if(musicRanker[0].uid != 0 && UISceneManager.popMgr != null) UISceneManager.popMgr.OpenProfile(musicRanker[0].uid);
	}
	
	public void OnButtonTopUser2()
	{
		if(musicRanker[1].uid != 0 && UISceneManager.popMgr != null) UISceneManager.popMgr.OpenProfile(musicRanker[1].uid);
	}
	
	public void OnButtonTopUser3()
	{
		if(musicRanker[2].uid != 0 && UISceneManager.popMgr != null) UISceneManager.popMgr.OpenProfile(musicRanker[2].uid);
	}
	
	//-------------------------------------------------
	public void UpdateMusicLikeCount(Music music)
	{
		// Ignored unless the given song is the one shown. Counts of 1000 and up use "N0" grouping
		// (12345 prints as "12,345" in an English culture); smaller counts print plainly.
		if(music.id == m_musicid)
		{
			musicLikeCount.text = music.likeCount >= 1000 ? music.likeCount.ToString("N0") : music.likeCount.ToString();
		}
	}

	void UpdateMusicInfo(Music music, int noteid)
	{
		// Song-level fields change only with the song, while the note-level fields below are
		// always rewritten. The ids are stored last, so this check compares against the previous
		// song.
		if(music.id != m_musicid)
		{
			musciAlbum.mainTexture = music.texture;
			musicArtist.text = music.artist;
			musicPlayTime.text = music.playtime;

			toggleMusicLike.enabled = true;
			toggleMusicLike.Set(music.isLike, false);

			musicLikeCount.text = music.likeCount >= 1000 ? music.likeCount.ToString("N0") : music.likeCount.ToString();
		}
		
		// The returned note is used without a null check, so noteid must name a note the song has.
		Note note = music.GetNote(noteid);
		// A score of zero means no record and shows "-".
		if(note.score > 0)
		{
			myBestScore.text = string.Format("{0:N0}", note.score);
		}
		else
		{
			myBestScore.text = "-";
		}

		musicStar.SetStart(note);
		musicRank.spriteName = note.rank.ToSprite();

		allcomboObject.SetActive (note.isAllCombo);

		bool bLock = note.isLock;

		lockObject.SetActive(bLock);
		playObject.SetActive(!bLock);
		
		m_musicid = music.id;
		m_noteid = noteid;
	}

	public void ClearRanker( )
	{
		for(int i = 0; i < musicRanker.Length; ++i)
		{
			if(musicRanker[i].uid != 0)
			{
				musicRanker[i].uid = 0;
				musicRanker[i].userName.text = "-";
				musicRanker[i].userNation.spriteName = string.Empty;
				musicRanker[i].userScore.text = string.Empty;
			}
		}
	}
	
	void OnEventMusicRanking(NetEventNewMusicRanking data)
	{
		// A new-ranking push for the shown song and note triggers a fresh top-three request;
		// pushes for other songs are dropped.
		if(m_musicid == data.musicid && m_noteid == data.noteid)
		{
			MusicTop3.RequestRanker(m_musicid, m_noteid, OnMusicTop3);
		}
	}
}
