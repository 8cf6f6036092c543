/*
 * Holds a finished play's outcome and writes or reads it in one fixed binary order, so the reader
 * and SaveTo must change together.
 */
using System.IO;

namespace PriveRen.Replay.Data
{
	class SaveResult
	{
		public SaveResult()
		{
		}

		public SaveResult(BinaryReader reader)
		{
			success = reader.ReadBoolean();
			accuracy = reader.ReadSingle();
			score = reader.ReadInt32();
			bestscore = reader.ReadInt32();
			maxcombo = reader.ReadUInt16();
			great = reader.ReadUInt16();
			cool = reader.ReadUInt16();
			good = reader.ReadUInt16();
			bad = reader.ReadUInt16();
			miss = reader.ReadUInt16();
		}

		public bool success { get;set;}
		public float accuracy { get;set;}
		public int score { get;set;}
		public int bestscore { get;set;}
		public int maxcombo { get;set;}
		public int great { get;set;}
		public int cool { get;set;}
		public int good { get;set;}
		public int bad { get;set;}
		public int miss { get;set;}

		/// <summary>
		/// Combo and judgement counts are written as 16-bit values and must stay within 0..65535 to
		/// come back unchanged; a count of 70000 would read back as 4464.
		/// </summary>
		public void SaveTo(BinaryWriter writer)
		{
			writer.Write(success);
			writer.Write(accuracy);
			writer.Write(score);
			writer.Write(bestscore);
			writer.Write((ushort)maxcombo);
			writer.Write((ushort)great);
			writer.Write((ushort)cool);
			writer.Write((ushort)good);
			writer.Write((ushort)bad);
			writer.Write((ushort)miss);
		}
	}
}
