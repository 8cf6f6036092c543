/*
 * Records timed replay actions during play and replays them in order through callbacks. While
 * recording, AddAction appends to m_buffer and grows it by 128 slots when full. SaveTo then sorts
 * the recorded entries by time and writes them in a packed form, which the BinaryReader
 * constructor decodes. For playback, First rewinds and each Fire dispatches the action at m_head
 * to the matching callback, then advances. Time exposes the timestamp of the action at m_head.
 */
using System;
using System.IO;

namespace PriveRen.Replay.Data
{
	/// <summary>
	/// Compares by time alone, so equal times compare as 0; Array.Sort is not stable, so actions
	/// sharing a time may change order when saved.
	/// </summary>
	internal struct ActionData : IComparable<ActionData>
	{
		public ActionType type;
		public float time;
		// int가 메모리 효율에 가장 좋다.
		public int data;

		public ActionData(ActionType _type, float _time, int _data)
		{
			type = _type;
			time = _time;
			data = _data;
		}

		/// <summary>
		/// 시간의 앞뒤로 정렬
		/// </summary>
		public int CompareTo(ActionData other)
		{
			return time.CompareTo(other.time);
		}
	}

	internal class SaveActions : IReplayAction
	{
		/// <summary>
		/// 글로우를 넉넉하게 잡아 준다.
		/// </summary>
		private const int GrowSize = 128;

		/// <summary>
		/// 이벤트 데이터는 시간 순으로 정렬되어 있다.
		/// </summary>
		private ActionData[] m_buffer;

		/// <summary>
		/// 다음에 호출될 이벤트가 있는 곳
		/// </summary>
		private int m_head;

		/// <summary>
		/// 남은 이벤트 개수
		/// </summary>
		private int m_count;

		/// <summary>
		/// 이벤트의 전체 개수
		/// </summary>
		private int m_size;

		/// <summary>
		/// 콤보 수에 여유분을 더해 버퍼를 잡는다.
		/// </summary>
		public SaveActions(int maxCombo)
		{
			m_head = 0;
			m_size = 0;
			m_count = 0;

			// For example, maxCombo 500 gives 628 slots before any growth.
			int capacity = maxCombo + GrowSize;
			m_buffer = new ActionData[capacity];
		}

		/// <summary>
		/// 파일에서 로딩
		/// </summary>
		internal SaveActions(BinaryReader reader)
		{
			this.m_head = 0;
			// The count is stored as a UInt16, so at most 65535 actions are read.
			this.m_size = (int)reader.ReadUInt16();
			this.m_count = this.m_size;

			m_buffer = new ActionData[m_size];
			for (int i = 0; i < m_size; i++)
			{
				// Each entry starts with a 24-bit value: one low byte, then a UInt16 for bits 8 to
				// 23. Bits 0 to 3 hold the type and bits 4 to 23 the time in hundredths of a
				// second. Type 2 at 1.23 s is (123 << 4) | 2 = 0x7B2, read as byte 0xB2 then
				// UInt16 0x0007.
				byte read = reader.ReadByte();
				uint binary = (uint)reader.ReadUInt16();
				binary = (binary << 8) | (uint)read;

				m_buffer[i].type = (ActionType)(int)(binary & 0xF);
				m_buffer[i].time = 0.01f * (float)(binary >> 4);
				// The payload width depends on the type, matching SaveTo. Failed has none, and any
				// type not listed reads no payload and keeps data 0.
				switch (m_buffer[i].type)
				{
					case ActionType.Failed:
						m_buffer[i].data = 0;
						break;
					case ActionType.Score8:
					case ActionType.ExtraScore8:
						m_buffer[i].data = (int)reader.ReadByte();
						break;
					case ActionType.Score16:
					case ActionType.ExtraScore16:
						m_buffer[i].data = (int)reader.ReadUInt16();
						break;
					case ActionType.Score32:
					case ActionType.ExtraScore32:
						m_buffer[i].data = reader.ReadInt32();
						break;
					case ActionType.ChangeSpeed:
						m_buffer[i].data = (int)reader.ReadByte();
						break;
					case ActionType.TouchEmpty:
						m_buffer[i].data = (int)reader.ReadByte();
						break;
				}
			}
		}

		#region 상호작용으로만 접근해야하는 코드

		public Action<SpeedMode> onSpeed { get; set; }

		public Action onFailed { get; set; }

		public Action<NoteKeyType> onTouch { get; set; }

		// 이건 사실 필요없다.
		public Action<int> onScore { get; set; }

		public Action<int> onAddScore { get; set; }

		public Action onMiss { get; set; }

		/// <summary>
		/// Only meaningful while Count is above 0; it is the time of the next action Fire would
		/// dispatch.
		/// </summary>
		public float Time { get { return m_buffer[m_head].time; } }

		public int Count { get { return m_count; } }

		/// <summary>
		/// 처음 이벤트부터 다시 호출하도록 되돌린다.
		/// </summary>
		public void First()
		{
			m_head = 0;
			m_count = m_size;
		}

		/// <summary>
		/// 남은 이벤트가 있으면 다음 이벤트를 호출한다.
		/// </summary>
		public void Fire()
		{
			// Does nothing once every action has fired, until First rewinds.
			if (m_count == 0)
			{
				return;
			}

			Call(m_head);
			m_head++;
			m_count--;
		}
		#endregion

		/// <summary>
		/// Clears the counters but keeps the buffer and its capacity, so recording can restart
		/// without reallocating.
		/// </summary>
		internal void ResetAction()
		{
			m_head = 0;
			m_size = 0;
			m_count = 0;
		}

		internal void AddAction(ActionType type, float time, int data)
		{
			// Grows before writing whenever every slot is used.
			if (m_size >= m_buffer.Length)
			{
				AllocateMore();
			}
			m_buffer[m_size].type = type;
			m_buffer[m_size].time = time;
			m_buffer[m_size].data = data;
			++m_size;
		}

		private void Call(int index)
		{
			// Null callbacks are skipped, types without a case do nothing, and onMiss is not
			// called from here.
			switch (m_buffer[index].type)
			{
				case ActionType.ChangeSpeed:
					if (null != onSpeed)
					{
						onSpeed((SpeedMode)m_buffer[index].data);
					}
					break;
				case ActionType.Failed:
					if (null != onFailed)
					{
						onFailed();
					}
					break;
				case ActionType.TouchEmpty:
					if (null != onTouch)
					{
						onTouch((NoteKeyType)m_buffer[index].data);
					}
					break;
				case ActionType.Score8:
				case ActionType.Score16:
				case ActionType.Score32:
					if (null != onScore)
					{
						onScore(m_buffer[index].data);
					}
					break;
				case ActionType.ExtraScore8:
				case ActionType.ExtraScore16:
				case ActionType.ExtraScore32:
					if (null != onAddScore)
					{
						onAddScore(m_buffer[index].data);
					}
					break;
			}
		}

		private void AllocateMore()
		{
			// Grows by a fixed 128 slots, copying only the m_size entries in use.
			int newSize = m_buffer.Length + GrowSize;
			ActionData[] newBuffer = new ActionData[newSize];
			if (m_size > 0)
			{
				Array.Copy(m_buffer, 0, newBuffer, 0, m_size);
			}
			m_buffer = newBuffer;
		}

		/// <summary>
		/// 플레이를 종료할 때 이벤트들을 지정한 스트림에 저장한다.
		/// </summary>
		internal void SaveTo(BinaryWriter writer)
		{
			// Sorts only the recorded prefix in place, so the in-memory buffer is also in time
			// order afterwards.
			Array.Sort(m_buffer, 0, m_size);

			// The count is cast to 16 bits, matching the UInt16 the loader reads.
			writer.Write((UInt16)m_size);
			for (int i = 0; i < m_size; i++)
			{
				// 비트 연산으로 풀기
				byte type = (byte)m_buffer[i].type;
				// 시간은 0.01초 단위로 저장한다.
				uint time = (uint)((m_buffer[i].time * 100) + 0.5f);
				// The +0.5f rounds to the nearest hundredth: 1.236 s gives 124. Only the low 24
				// bits are written, so times reach at most 1048575 hundredths, and the type must
				// fit in 4 bits.
				uint binary = (time << 4) | type;
				writer.Write((byte)(binary & 0xFF));
				writer.Write((UInt16)(binary >> 8));
				switch (m_buffer[i].type)
				{
					case ActionType.Failed: break;
					case ActionType.Score8:
					case ActionType.ExtraScore8:
						writer.Write((byte)m_buffer[i].data);
						break;
					case ActionType.Score16:
					case ActionType.ExtraScore16:
						// The data is truncated to the width the type names, 8, 16 or 32 bits, the
						// same widths the loader reads back.
						writer.Write((UInt16)m_buffer[i].data);
						break;
					case ActionType.Score32:
					case ActionType.ExtraScore32:
						writer.Write(m_buffer[i].data);
						break;
					case ActionType.ChangeSpeed:
						writer.Write((byte)m_buffer[i].data);
						break;
					case ActionType.TouchEmpty:
						writer.Write((byte)m_buffer[i].data);
						break;
				}
			}
		}
	}
}
