/*
 * Holds the player's id, name, nation and two point values, written and read in the same field
 * order.
 */
using System.IO;

namespace PriveRen.Replay.Data
{
	class SaveUser
	{
		public SaveUser(int _uid, string _name, string _nation, int _sp, int _bp)
		{
			uid = _uid;
			name = _name;
			nation = _nation;
			sp = _sp;
			bp = _bp;
		}

		public SaveUser(BinaryReader reader)
		{
			uid = reader.ReadInt32();
			name = reader.ReadString();
			nation = reader.ReadString();
			sp = reader.ReadInt32();
			bp = reader.ReadInt32();
		}

		public int uid { get; private set; }
		public string name { get; private set; }
		public string nation { get; private set; }
		public int sp { get; private set; }
		public int bp { get; private set; }

		/// <summary>
		/// BinaryWriter gives each string a length prefix that ReadString relies on, and it rejects
		/// a null string.
		/// </summary>
		public void SaveTo(BinaryWriter writer)
		{
			writer.Write(uid);
			writer.Write(name);
			writer.Write(nation);
			writer.Write(sp);
			writer.Write(bp);
		}

	}
}
