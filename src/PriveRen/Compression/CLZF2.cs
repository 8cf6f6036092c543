using System;

namespace PriveRen.Compression
{
	/// <summary>
	/// LZF compression of replay data. The stream is a series of chunks, each led by a control
	/// byte c:
	///   c &lt; 32: a literal run, the next c + 1 bytes copied as they are;
	///   c &gt;= 32: a back reference, length (c &gt;&gt; 5) + 2, or when c &gt;&gt; 5 is 7 the
	///   next byte is added to that length; then one byte, the low 8 bits of the distance, whose
	///   high 5 bits are c &amp; 0x1f. The copy starts distance + 1 bytes back in the output and
	///   may overlap what it writes.
	/// So a reference reaches back at most 8192 bytes and copies 3 to 264 bytes. There is no
	/// header; the length of the data comes from decoding it.
	/// </summary>
	public static class CLZF2
	{
		private const int MaxLiteral = 32;
		private const int MaxOffset = 1 << 13;
		private const int MaxMatch = 7 + 255 + 2;
		private const int HashBits = 14;

		public static byte[] Compress(byte[] input)
		{
			if (input == null)
			{
				return null;
			}

			int length = input.Length;
			// Worst case: all literals, one control byte per 32 of them.
			byte[] output = new byte[length + length / MaxLiteral + 1];
			int op = 0;
			// Position + 1 of the last place each 3-byte hash was seen; 0 = none.
			int[] table = new int[1 << HashBits];
			int literalStart = 0;
			int ip = 0;

			while (ip + 2 < length)
			{
				int hash = Hash(input, ip);
				int candidate = table[hash] - 1;
				table[hash] = ip + 1;

				if (candidate >= 0 && ip - candidate <= MaxOffset
					&& input[candidate] == input[ip]
					&& input[candidate + 1] == input[ip + 1]
					&& input[candidate + 2] == input[ip + 2])
				{
					int max = Math.Min(MaxMatch, length - ip);
					int match = 3;
					while (match < max && input[candidate + match] == input[ip + match])
					{
						match++;
					}

					op = WriteLiterals(input, literalStart, ip - literalStart, output, op);

					int offset = ip - candidate - 1;
					int code = match - 2;
					if (code < 7)
					{
						output[op++] = (byte)((code << 5) | (offset >> 8));
					}
					else
					{
						output[op++] = (byte)((7 << 5) | (offset >> 8));
						output[op++] = (byte)(code - 7);
					}
					output[op++] = (byte)offset;

					// Remember the places inside the match too, for later references.
					for (int i = ip + 1; i < ip + match && i + 2 < length; i++)
					{
						table[Hash(input, i)] = i + 1;
					}

					ip += match;
					literalStart = ip;
				}
				else
				{
					ip++;
				}
			}

			op = WriteLiterals(input, literalStart, length - literalStart, output, op);

			byte[] result = new byte[op];
			Buffer.BlockCopy(output, 0, result, 0, op);
			return result;
		}

		/// <summary>The decoded bytes; null when the input is null or not valid LZF.</summary>
		public static byte[] Decompress(byte[] input)
		{
			if (input == null)
			{
				return null;
			}

			byte[] output = new byte[Math.Max(64, input.Length * 2)];
			int op = 0;
			int ip = 0;
			int length = input.Length;

			while (ip < length)
			{
				int ctrl = input[ip++];
				if (ctrl < MaxLiteral)
				{
					int run = ctrl + 1;
					if (ip + run > length)
					{
						return null;
					}
					output = Reserve(output, op, run);
					Buffer.BlockCopy(input, ip, output, op, run);
					ip += run;
					op += run;
				}
				else
				{
					int run = ctrl >> 5;
					if (run == 7)
					{
						if (ip >= length)
						{
							return null;
						}
						run += input[ip++];
					}
					if (ip >= length)
					{
						return null;
					}
					int from = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
					if (from < 0)
					{
						return null;
					}
					run += 2;
					output = Reserve(output, op, run);
					for (int i = 0; i < run; i++)
					{
						output[op++] = output[from++];
					}
				}
			}

			byte[] result = new byte[op];
			Buffer.BlockCopy(output, 0, result, 0, op);
			return result;
		}

		private static int Hash(byte[] data, int index)
		{
			int v = (data[index] << 16) | (data[index + 1] << 8) | data[index + 2];
			return (int)(((uint)v * 2654435761u) >> (32 - HashBits));
		}

		private static int WriteLiterals(byte[] input, int start, int count, byte[] output, int op)
		{
			while (count > 0)
			{
				int run = Math.Min(MaxLiteral, count);
				output[op++] = (byte)(run - 1);
				Buffer.BlockCopy(input, start, output, op, run);
				op += run;
				start += run;
				count -= run;
			}
			return op;
		}

		private static byte[] Reserve(byte[] buffer, int used, int more)
		{
			if (used + more <= buffer.Length)
			{
				return buffer;
			}
			byte[] grown = new byte[Math.Max(buffer.Length * 2, used + more)];
			Buffer.BlockCopy(buffer, 0, grown, 0, used);
			return grown;
		}
	}
}
