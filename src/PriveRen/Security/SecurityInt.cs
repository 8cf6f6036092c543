/*
 * Stores an int as a bit-scrambled pattern and restores it on every read; + and − work on the
 * plain value.
 */
namespace PriveRen.Security
{
	public struct SecurityInt
	{
		int m_value;

		public SecurityInt(int x)
		{
			m_value = Shuffle(x);
		}

		public static implicit operator SecurityInt(int x)
		{
			return new SecurityInt(x);
		}

		public static implicit operator int(SecurityInt x)
		{
			return Unshuffle(x.m_value);
		}

		public static SecurityInt operator +(SecurityInt x, int y)
		{
			return new SecurityInt(Unshuffle(x.m_value) + y);
		}

		public static SecurityInt operator -(SecurityInt x, int y)
		{
			return new SecurityInt(Unshuffle(x.m_value) - y);
		}


		static int Shuffle(int x)
		{
			// Each step x ^ m ^ (m << k) swaps the masked bits with those k places higher, which
			// interleaves the two 16-bit halves; then every other bit is flipped, so 1 becomes
			// 0x55555554.
			int m = (x ^ (x >> 8)) & 0x0000ff00;
			x = x ^ m ^ (m << 8);

			m = (x ^ (x >> 4)) & 0x00f0f0f0;
			x = x ^ m ^ (m << 4);

			m = (x ^ (x >> 2)) & 0x0c0c0c0c;
			x = x ^ m ^ (m << 2);

			m = (x ^ (x >> 1)) & 0x22222222;
			x = x ^ m ^ (m << 1);

			x = x ^ 0x55555555;
			return x;
		}

		static int Unshuffle(int x)
		{
			// Undoes Shuffle in reverse order, since each swap is its own inverse, so every int
			// round-trips.
			x = x ^ 0x55555555;

			int m = (x ^ (x >> 1)) & 0x22222222;
			x = x ^ m ^ (m << 1);

			m = (x ^ (x >> 2)) & 0x0c0c0c0c;
			x = x ^ m ^ (m << 2);

			m = (x ^ (x >> 4)) & 0x00f0f0f0;
			x = x ^ m ^ (m << 4);

			m = (x ^ (x >> 8)) & 0x0000ff00;
			x = x ^ m ^ (m << 8);

			return x;
		}
	}
}
