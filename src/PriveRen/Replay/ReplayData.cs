/*
 * Gives read access to a saved play: header, player, per-note judgements, actions and result. It
 * is built either by reading a decompressed stream through the base ReadFromStream or by reusing
 * the parts of an existing SaveData, such as a RecordData that was just made. FromBytes and
 * FromBase64 undo RecordData.ToBytes and ToBase64: they check the marker, strip it, decompress
 * with CLZF2 and read.
 */
using System;
using System.IO;
using PriveRen.Compression;

namespace PriveRen.Replay
{
	public class ReplayData : Data.SaveData
	{
		public ReplayData(MemoryStream ms)
		{
			ReadFromStream(ms);
		}

		public ReplayData(Data.SaveData data)
		{
			m_header = data.m_header;
			m_user = data.m_user;
			m_notes = data.m_notes;
			m_actions = data.m_actions;
			m_result = data.m_result;
		}

		public GameMode gameMode
		{
			get { return m_header.gameMode; }
		}

		public SpeedMode speed
		{
			get { return m_header.speed; }
		}

		public int musicID
		{
			get { return m_header.musicID; }
		}
		public int noteID
		{
			get { return m_header.noteID; }
		}
		public int assetVersion
		{
			get { return m_header.assetVersion; }
		}

		public DateTime playDate
		{
			get { return m_header.playDate; }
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
		
		/// <summary>
		/// Note ids at or past the stored count give 0, and Decision gives NoteDecision.NONE.
		/// </summary>
		public float TouchTime(int id)
		{
			return m_notes.TouchTime(id);
		}

		public float DecideTime(int id)
		{
			return m_notes.DecideTime(id);
		}

		public NoteDecision Decision(int id)
		{
			return m_notes.Decision(id);
		}

		/// <summary>
		/// Returns the stored notes object itself, so its First/Next cursor is shared by every
		/// caller; TouchTime, DecideTime and Decision read by id and ignore that cursor.
		/// </summary>
		public IReplayNote iNotes
		{
			get { return m_notes; }
		}

		public IReplayAction iActions
		{
			get { return m_actions; }
		}

		public bool success
		{
			get { return m_result.success; }
		}

		public float accuracy
		{
			get { return m_result.accuracy; }
		}

		public int score
		{
			get { return m_result.score; }
		}

		public int bestscore
		{
			get { return m_result.bestscore; }
		}

		public int maxcombo
		{
			get { return m_result.maxcombo; }
		}

		public int great
		{
			get { return m_result.great; }
		}

		public int cool
		{
			get { return m_result.cool; }
		}

		public int good
		{
			get { return m_result.good; }
		}

		public int bad
		{
			get { return m_result.bad; }
		}

		public int miss
		{
			get { return m_result.miss; }
		}

		public static ReplayData FromBytes(byte[] bytes)
		{
			// Input must be longer than Header, so at least one compressed byte follows it. A
			// marker mismatch or an empty decompression gives null.
			if(bytes == null || bytes.Length <= Data.SaveData.Header.Length)
				return null;

			for(int i=0; i< Data.SaveData.Header.Length; ++i)
			{
				if(bytes[i] != Data.SaveData.Header[i])
					return null;
			}

			byte[] compressed = new byte[bytes.Length - Data.SaveData.Header.Length];
			Array.Copy(bytes, Data.SaveData.Header.Length, compressed, 0, compressed.Length);

			byte[] decompressed = CLZF2.Decompress(compressed);

			if(decompressed == null || decompressed.Length == 0)
				return null;

			using(var ms = new MemoryStream(decompressed))
			{
				return new ReplayData(ms);
			}
		}

		public static ReplayData FromBase64(string base64)
		{
			if(!base64.StartsWith(IDentity))
				return null;

			// Everything after the marker check is caught, so bad Base64, a failed decompression
			// or a read error all give null instead of an exception.
			try
			{
				base64 = base64.Substring(IDentity.Length);

				byte[] compressed = Convert.FromBase64String(base64);

				if(compressed == null || compressed.Length == 0)
					return null;

				byte[] bytes = CLZF2.Decompress(compressed);

				if(bytes == null || bytes.Length == 0)
					return null;

				using(var ms = new MemoryStream(bytes))
				{
					return new ReplayData(ms);
				}
			} catch
			{
				return null;
			}
		}
	}
}
