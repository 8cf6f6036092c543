// Makes the table bundle from assets/tables: each table's own Save turns its source file (CSV; NationTable: XML) into
// .bytes, and the .bytes are packed as the engine stand-in's AssetBundle (a zip of named assets).
using System;
using System.IO;
using System.IO.Compression;
using PriveRen.Table;
using UnityEngine;

public static class TableBundle
{
	// the file name of each table (its source is <name>.csv or <name>.xml) and that table's own Save
	static readonly (string name, Action<string, TextAsset> save)[] s_tables =
	{
		(ArenaTable.FileName, ArenaTable.Save),
		(AttributeTable.FileName, AttributeTable.Save),
		(CampaignTable.FileName, CampaignTable.Save),
		(CommonTable.FileName, CommonTable.Save),
		(DailyRewardTable.FileName, DailyRewardTable.Save),
		(GradeTable.FileName, GradeTable.Save),
		(LevelTable.FileName, LevelTable.Save),
		(MissionTable.FileName, MissionTable.Save),
		(MusicTable.FileName, MusicTable.Save),
		(NationTable.FileName, NationTable.Save),
		(NoteTable.FileName, NoteTable.Save),
		(ShopTable.FileName, ShopTable.Save),
		(SkillTable.FileName, SkillTable.Save),
		(StampTable.FileName, StampTable.Save),
		(StoneTable.FileName, StoneTable.Save),
	};

	// Returns the path of outDir/tables_<version>.unity3d, entries named "ArenaTable.bytes" and so on.
	public static string Make(string csvDir, string outDir, int version)
	{
		string tempDir = Path.Combine(Path.GetTempPath(), "tables_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(tempDir);
		try
		{
			foreach (var table in s_tables)
			{
				string source = Path.Combine(csvDir, table.name + ".csv");
				if (!File.Exists(source))
				{
					source = Path.Combine(csvDir, table.name + ".xml");
				}
				TextAsset textAsset = new TextAsset(File.ReadAllBytes(source));
				textAsset.name = table.name;
				table.save(tempDir, textAsset);
			}
			Directory.CreateDirectory(outDir);
			string bundlePath = Path.Combine(outDir, "tables_" + version + ".unity3d");
			File.Delete(bundlePath);
			ZipFile.CreateFromDirectory(tempDir, bundlePath);
			return bundlePath;
		}
		finally
		{
			Directory.Delete(tempDir, true);
		}
	}
}
