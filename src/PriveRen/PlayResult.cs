/*
 * Holds the outcome of one finished play as a score and judgement counts. It is either created
 * empty and filled by hand, or copied from a PlayScore. ToBytes and FromBytes share one fixed
 * binary layout with no header: finish as an Int32 1 or 0, then score and combo, accuracy as a
 * Single, then great, cool, good, bad and miss. That makes 36 bytes, and both methods must keep
 * the same field order.
 */
using System;
using System.IO;
using System.Text;

namespace PriveRen
{
	/// <summary>
	/// 확정된 플레이의 기록
	/// </summary>
	[Serializable]
	public class PlayResult
	{
		public bool finish;
		public int score;
		public int combo;
		public float accuracy;
		public int great;
		public int cool;
		public int good;
		public int bad;
		public int miss;

		/// <summary>
		/// 수동 플레이 전용. 빈 생성자 
		/// </summary>
		public PlayResult() {}

		/// <summary>
		/// 플레이 이력으로 초기화
		/// </summary>
		public PlayResult(PlayScore playScore)
		{
			// finish is true only when the play both succeeded and reached its end; a successful
			// but unfinished play counts as not finished.
			this.finish = playScore.success && playScore.finished;
			this.score = playScore.nScore;
			this.combo = playScore.nMaxCombo;
			this.accuracy = playScore.accuracy;

			this.great = playScore.nGreat;
			this.cool = playScore.nCool;
			this.good = playScore.nGood;
			this.bad = playScore.nBad;
			this.miss = playScore.nMiss;
		}

		/// <summary>
		/// 바이트로 작성된 배틀 리절트
		/// </summary>
		public static PlayResult FromBytes(byte[] bytes)
		{
			PlayResult result = new PlayResult();
			using (MemoryStream ms = new MemoryStream(bytes))
			{
				BinaryReader reader = new BinaryReader(ms);

				// Any stored value other than exactly 1 reads back as not finished.
				result.finish = reader.ReadInt32() == 1;
				result.score = reader.ReadInt32();
				result.combo = reader.ReadInt32();
				result.accuracy = reader.ReadSingle();

				result.great = reader.ReadInt32();
				result.cool = reader.ReadInt32();
				result.good = reader.ReadInt32();
				result.bad = reader.ReadInt32();
				result.miss = reader.ReadInt32();
			}
			return result;
		}

		public byte[] ToBytes()
		{
			// 40 is only the starting capacity; the writer produces 36 bytes, eight Int32 values
			// plus one Single.
			using (MemoryStream ms = new MemoryStream(40))
			using (BinaryWriter writer = new BinaryWriter(ms))
			{
				writer.Write(finish ? 1 : 0);
				writer.Write(score);
				writer.Write(combo);
				writer.Write(accuracy);

				writer.Write(great);
				writer.Write(cool);
				writer.Write(good);
				writer.Write(bad);
				writer.Write(miss);
				// Closing the writer flushes it before ToArray; MemoryStream.ToArray still returns
				// the data after the stream is closed.
				writer.Close();
				return ms.ToArray();
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			// Fields are appended with no separator, so score 120 followed by combo 5 shows as
			// "1205" and the fields cannot be told apart.
			sb.Append(finish);
			sb.Append(score);
			sb.Append(combo);
			sb.Append(accuracy);

			sb.Append(great);
			sb.Append(cool);
			sb.Append(good);
			sb.Append(bad);
			sb.Append(miss);
			return sb.ToString();
		}
	}
}
