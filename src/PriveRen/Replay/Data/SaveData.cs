/*
 * Defines the replay save format: NoteData for a judged note, the abstract SaveData that reads or
 * writes five sections in sequence, and SaveHeader, the first section. ReadFromStream and
 * WriteToStream must keep the same order of header, user, notes, actions and result. No lengths or
 * markers separate the sections, so each one must read exactly the bytes its own SaveTo wrote.
 * Both wrap the given stream in a BinaryReader or BinaryWriter whose disposal also closes that
 * stream.
 */
using System;
using System.IO;

namespace PriveRen.Replay.Data
{
	/// <summary>
	/// 진행 중에 판정이 결정된 노트들을 플레이 종료시 정렬시킨 것. 플레이어가 터치했는지나 노트의 판정이 결정된 시간도 기록되어 있다.
	/// </summary>
	internal struct NoteData
	{
		/// <summary>
		/// 기본값인 NoteData
		/// </summary>
		public static NoteData Empty = new NoteData();

		/// <summary>
		/// 플레이어가 노트를 쳤는지를 나타낸다.
		/// </summary>
		public float touchTime;

		/// <summary>
		/// 노트의 판정이 확정된 순간.
		/// </summary>
		public float decideTime;

		/// <summary>
		/// 노트의 판정 결과.
		/// </summary>
		public NoteDecision decision;
	}

	public abstract class SaveData
	{
		protected static byte[] Header = new byte[] { 1, 0, 0 };
		protected const string IDentity = "STUM0001";

		internal SaveHeader m_header { get; set; }
		internal SaveUser m_user { get; set; }
		internal SaveNotes m_notes { get; set; }
		internal SaveActions m_actions { get; set; }
		internal SaveResult m_result { get; set; }

		protected void ReadFromStream(MemoryStream sream)
		{
			using (BinaryReader reader = new BinaryReader(sream))
			{
				m_header = new SaveHeader(reader);
				m_user = new SaveUser(reader);
				m_notes = new SaveNotes(reader);
				m_actions = new SaveActions(reader);
				m_result = new SaveResult(reader);
			}
		}

		protected void WriteToStream(MemoryStream sream)
		{
			// Disposing the writer flushes and closes sream; a MemoryStream can still hand back
			// its bytes through ToArray afterwards.
			using (BinaryWriter writer = new BinaryWriter(sream))
			{
				m_header.SaveTo(writer);
				m_user.SaveTo(writer);
				m_notes.SaveTo(writer);
				m_actions.SaveTo(writer);
				m_result.SaveTo(writer);
			}
		}
	}

	internal class SaveHeader
	{
		public SaveHeader(GameMode _gameMode, SpeedMode _speed, int _musicID, int _noteID, int _assetVersion)
		{
			this.gameMode = _gameMode;
			this.speed = _speed;
			this.musicID = _musicID;
			this.noteID = _noteID;
			this.assetVersion = _assetVersion;
			this.playDate = DateTime.UtcNow;
		}

		public SaveHeader(BinaryReader reader)
		{
			this.gameMode = (GameMode)reader.ReadByte();
			this.speed = (SpeedMode)reader.ReadByte();
			// musicID and assetVersion use UInt16 and noteID a byte, so larger values lose their
			// high bits when SaveTo casts them.
			this.musicID = reader.ReadUInt16();
			this.noteID = reader.ReadByte();
			this.assetVersion = reader.ReadUInt16();
			// ToBinary and FromBinary keep the DateTimeKind, so a date made by the other
			// constructor returns as UTC.
			this.playDate = DateTime.FromBinary(reader.ReadInt64());
		}

		public GameMode gameMode { get; private set; }
		public SpeedMode speed { get; private set; }
		public int musicID { get; private set; }
		public int noteID { get; private set; }
		public int assetVersion { get; private set; }
		public DateTime playDate { get; private set; }

		public void SaveTo(BinaryWriter writer)
		{
			writer.Write((byte)this.gameMode);
			writer.Write((byte)this.speed);
			writer.Write((UInt16)this.musicID);
			writer.Write((byte)this.noteID);
			writer.Write((UInt16)this.assetVersion);
			writer.Write(this.playDate.ToBinary());
		}
	}
}
