/*
 * Builds a replay while a play runs. The constructor snapshots the header and the player from Me,
 * and sizes note and action storage from the chart. AddDecide stores each judgement by note index
 * and appends the running score as an action about every 30 seconds of play time; the other Add
 * methods append timed actions too. ToBase64 and ToBytes first flush the latest score, then write
 * all parts through WriteToStream, compress them with CLZF2 and prefix a marker that ReplayData
 * checks on load.
 */
using UnityEngine;
using System;
using System.IO;
using PriveRen.Compression;

namespace PriveRen.Replay
{
	public class RecordData : Data.SaveData
	{
		const float ScoreSyncTime = 30f; //30초
		/// <summary>
		/// Time of the last score action; it starts at zero, and AddDecide measures the sync window
		/// from it.
		/// </summary>
		float m_scoreTime;
		/// <summary>
		/// Latest decision time and score, kept so the final score can be appended on export.
		/// </summary>
		float m_lastTime;
		int m_lastScore;

		public RecordData(GameMode gameMode, Music music, Note note)
		{
			m_header = new Data.SaveHeader(gameMode, Me.gameOption.speed, music.id, note.noteid, music.assetVersion);
			m_user = new Data.SaveUser(Me.uid, Me.name, Me.nation, Me.singlePoint, Me.battlePoint);
			m_notes = new Data.SaveNotes(note.noteCount);
		    m_actions = new Data.SaveActions(note.maxCombo);
			m_result = new Data.SaveResult();
		}

		public int musicID
		{
			get { return m_header.musicID; }
		}

		public int noteID
		{
			get { return m_header.noteID; }
		}


		public int uid
		{
			get { return m_user.uid; }
		}

		public string name
		{
			get { return m_user.name; }
		}

		public string nation
		{
			get { return m_user.nation; }
		}

		public int sp
		{
			get { return m_user.sp; }
		}

		public int bp
		{
			get { return m_user.bp; }
		}


		public void AddFailed(float time)
		{
			m_actions.AddAction(Data.ActionType.Failed, time, 0);
		}


		public void AddTouchEmpty(float time, NoteKeyType key)
		{
			m_actions.AddAction(Data.ActionType.TouchEmpty, time, (int)key);
		}

		public void AddChangeSpeed(float time, SpeedMode speed)
		{
			m_actions.AddAction(Data.ActionType.ChangeSpeed, time, (int)speed);
		}

		/// <summary>
		/// Picks the smallest action type for the value: 254 goes as Score8, 255 or 300 as Score16,
		/// and 70000 as Score32. Every call restarts the 30 s sync window.
		/// </summary>
		public void AddScore(float time, int score)
		{
			if(score < 255)
			{
				m_actions.AddAction(Data.ActionType.Score8, time, score);
			} else if(score < 65535)
			{
				m_actions.AddAction(Data.ActionType.Score16, time, score);
			} else
			{
				m_actions.AddAction(Data.ActionType.Score32, time, score);
			}

			m_scoreTime = time;
		}

		public void AddExtraScore(float time, int score)
		{
			if(score < 255)
			{
				m_actions.AddAction(Data.ActionType.ExtraScore8, time, score);
			} else if(score < 65535)
			{
				m_actions.AddAction(Data.ActionType.ExtraScore16, time, score);
			} else
			{
				m_actions.AddAction(Data.ActionType.ExtraScore32, time, score);
			}
		}

		public void AddDecide(int index, float touchTime, float decideTime, NoteDecision decision, int score)
		{
			m_notes.SetNote(index, touchTime, decideTime, decision);

			// The gap must be strictly more than 30 s: with decides at 10, 25 and 31 s, the first
			// sync score lands at 31 s and the next comes after 61 s.
			if(decideTime - m_scoreTime > ScoreSyncTime)
			{
				AddScore(decideTime, score);
			}

			m_lastTime = decideTime;
			m_lastScore = score;
		}

		public void AddResult(PlayScore score)
		{
			m_result.success = score.success;
			m_result.accuracy = score.accuracy;
			m_result.score = score.nScore;
			m_result.bestscore = PlayInfo.curMusic.note != null ? PlayInfo.curMusic.note.score : 0;
			m_result.maxcombo = score.nMaxCombo;
			m_result.great = score.nGreat;
			m_result.cool = score.nCool;
			m_result.good = score.nGood;
			m_result.bad = score.nBad;
			m_result.miss = score.nMiss;
		}

		public void ResetNote()
		{
			m_actions.ResetAction();
			m_notes.ResetNote();
			m_scoreTime = 0;
		}

		public string ToBase64()
		{
			// Clearing m_lastTime keeps a second export from appending the final score again.
			if(m_lastTime > 0)
			{
				AddScore(m_lastTime, m_lastScore);
				m_lastTime = 0;
				m_lastScore = 0;
			}

			using(var ms = new MemoryStream())
			{
				WriteToStream(ms);

				byte[] bytes = ms.ToArray();
				byte[] compressed = CLZF2.Compress(bytes);

				return IDentity + Convert.ToBase64String(compressed);
			}
		}

		public byte[] ToBytes()
		{
			if(m_lastTime > 0)
			{
				AddScore(m_lastTime, m_lastScore);
				m_lastTime = 0;
				m_lastScore = 0;
			}

			using(var ms = new MemoryStream())
			{
				WriteToStream(ms);

				byte[] compress = CLZF2.Compress(ms.ToArray());
				// The layout is the Header bytes followed by the compressed data, which
				// ReplayData.FromBytes checks and strips.
				byte[] result = new byte[Data.SaveData.Header.Length + compress.Length];

				Data.SaveData.Header.CopyTo(result, 0);
				compress.CopyTo(result, Data.SaveData.Header.Length);

				return result;
			}
		}

		public string ToTinyString()
		{
			return string.Empty;
		}
	}
}
