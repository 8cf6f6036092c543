/*
 * Keeps one record per note (touch time, decision time and judgement) in a growable array that is
 * filled by index during play and walked with a cursor during replay. SetNote grows the array and
 * raises m_size to the highest index written plus one. First and Next move m_head forward while
 * m_count counts the notes left. SaveTo writes a 16-bit count and then packs each note into one
 * 32-bit word, and the reading constructor unpacks that same layout.
 */
using System;
using System.IO;

namespace PriveRen.Replay.Data
{
	class SaveNotes : IReplayNote
	{
		const int GrowSize = 32;

		NoteData[] m_buffer;
		int m_head;
		int m_count;
		/// <summary>
		/// Number of notes that hold data, which can be smaller than the buffer length after
		/// growth.
		/// </summary>
		int m_size;

		public SaveNotes(int size)
		{
			m_head = 0;
			m_count = 0;
			m_size = size;
			m_buffer = new NoteData[size];
		}

		public SaveNotes(BinaryReader reader)
		{
			m_head = 0;
			m_size = reader.ReadUInt16();
			m_count = m_size;
			m_buffer = new NoteData[m_size];

			for(int i=0; i<m_size; ++i)
			{
				uint prec = reader.ReadUInt32();
				// Bits 15–31 hold the touch time in hundredths, bits 3–14 the delay to the
				// decision in hundredths, and bits 0–2 the judgement; for example, 40435842
				// unpacks to 1234, 16 and 2, so touch is 12.34 s and decide is 12.50 s.
				m_buffer[i].touchTime = 0.01f * (prec >> 15);
				m_buffer[i].decideTime = m_buffer[i].touchTime + 0.01f * ((prec >> 3) & 0xfff);
				m_buffer[i].decision = (NoteDecision)(prec & 0x7);
			}
		}

		public int Capacity
		{
			get { return m_buffer.Length; }
			set {
				AllocateMore(value);
				m_size = value;
			}
		}

		public float Time
		{
			get { return m_buffer[m_head].decideTime; }
		}

		NoteDecision IReplayNote.Decision
		{
			get { return m_buffer[m_head].decision; }
		}

		public int Count
		{
			get { return m_count; }
		}

		public int Index
		{
			get { return m_head; }
		}

		public void First()
		{
			m_head = 0;
			m_count = m_size;
		}

		public void Next()
		{
			if(m_count == 0)
				return;

			m_head++;
			m_count--;
		}

		public float TouchTime(int id)
		{
			return id < m_size ? m_buffer[id].touchTime : 0;
		}

		public float DecideTime(int id)
		{
			return id < m_size ? m_buffer[id].decideTime : 0;
		}

		public NoteDecision Decision(int id)
		{
			return id < m_size ? m_buffer[id].decision : NoteDecision.NONE;
		}

		public void SetNote(int index, float touchTime, float decideTime, NoteDecision decision)
		{
			if(index >= m_buffer.Length)
			{
				// Growing GrowSize past the index saves a reallocation for the notes that follow;
				// entries between the old end and the index stay zeroed.
				AllocateMore(index + GrowSize);
			}

			m_buffer[index].touchTime = touchTime;
			m_buffer[index].decideTime = decideTime;
			m_buffer[index].decision = decision;

			m_size = index + 1 > m_size ? index + 1 : m_size;
		}

		/// <summary>
		/// Only judgements are cleared; times stay, so the same array can be recorded again.
		/// </summary>
		public void ResetNote()
		{
			for(int i=0; i<m_size; ++i)
				m_buffer[i].decision = NoteDecision.NONE;
		}

		void AllocateMore(int size)
		{
			if(m_buffer.Length < size)
			{
				var tmp = new NoteData[size];

				if(m_buffer.Length > 0)
					Array.Copy(m_buffer, 0, tmp, 0, m_buffer.Length);

				m_buffer = tmp;
			}
		}

		public void SaveTo(BinaryWriter writer)
		{
			writer.Write((ushort)m_size);

			for(int i=0; i<m_size; ++i)
			{
				// A decision earlier than its touch is stored with zero delay. Touch time must
				// stay under 1310.72 s (17 bits) and the delay under 40.96 s (12 bits) to fit, and
				// the ushort count allows at most 65535 notes.
				var diff = m_buffer[i].decideTime > m_buffer[i].touchTime ? m_buffer[i].decideTime - m_buffer[i].touchTime : 0;
				uint touchHundredths = (uint)(m_buffer[i].touchTime * 100 + 0.5f);
				uint delayHundredths = (uint)(diff * 100 + 0.5f);

				writer.Write((touchHundredths << 15) | (delayHundredths << 3) | (byte)m_buffer[i].decision);
			}
		}
	}
}
