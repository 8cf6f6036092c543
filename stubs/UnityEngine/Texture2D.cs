// Stand-in for UnityEngine.Texture2D (engine not available here): keeps the encoded image and reads its size from the PNG or JPEG header.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private byte[] m_data;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// The encoded file (PNG or JPEG) this texture was loaded from, if any.
		public byte[] rawData
		{
			get { return m_data; }
		}

		// Like Unity, a file that can't be read leaves an 8x8 placeholder and answers false.
		public bool LoadImage(byte[] data)
		{
			int w;
			int h;
			if (data == null || !(ReadPngSize(data, out w, out h) || ReadJpegSize(data, out w, out h)))
			{
				width = 8;
				height = 8;
				return false;
			}
			m_data = data;
			width = w;
			height = h;
			return true;
		}

		private static bool ReadPngSize(byte[] d, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (d.Length < 24 || d[0] != 0x89 || d[1] != (byte)'P' || d[2] != (byte)'N' || d[3] != (byte)'G')
			{
				return false;
			}
			w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
			h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
			return true;
		}

		private static bool ReadJpegSize(byte[] d, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
			{
				return false;
			}
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF)
				{
					return false;
				}
				byte marker = d[i + 1];
				int length = (d[i + 2] << 8) | d[i + 3];
				// Start-of-frame markers C0..CF, except DHT (C4), JPG (C8) and DAC (CC), carry the size.
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return true;
				}
				i += 2 + length;
			}
			return false;
		}
	}
}
