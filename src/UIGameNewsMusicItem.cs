/*
 * Tile for one new music in a news entry. Init stores the ids and shows the cover texture if the
 * music exists. A click looks the music and note up again and opens its info popup only when both
 * are found.
 */
using PriveRen;
using UnityEngine;

/// <summary>
/// New music item.
/// </summary>
public class UIGameNewsMusicItem : MonoBehaviour
{
	public UITexture	musicTex;

	int		m_musicid;
	int		m_noteid;

	public void Init(int musicid, int noteid)
	{
		m_musicid = musicid;
		m_noteid = noteid;
		
		Music	music = Music.Find(musicid);

		if (music != null)
			musicTex.mainTexture = music.texture;
	}

	void OnClick()
	{
		if (UISceneManager.popMgr != null)
		{
			Music 	music = Music.Find(m_musicid);

			if (music == null)
				return;

			Note		note = music.GetNote(m_noteid);

			if (note == null)
				return;

			UISceneManager.popMgr.OpenMusicInfo(music, note);
		}
	}
}
