// Stand-in for UnityEngine.TextAsset (engine not available here): the bytes of a text or binary asset file.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_bytes;

		public TextAsset()
			: this(new byte[0])
		{
		}

		public TextAsset(string text)
			: this(Encoding.UTF8.GetBytes(text ?? ""))
		{
		}

		public TextAsset(byte[] bytes)
		{
			m_bytes = bytes ?? new byte[0];
			name = "";
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		// UTF-8, without a leading byte order mark.
		public string text
		{
			get
			{
				int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
