// Writes XNOT charts in the format PriveRen.Notes.NoteReader reads (version 3, or 2 with its old key order and
// 16-bit link field; a link's target key is not remapped), and packs sample chart bundles (zip of named assets, as the engine stand-in's AssetBundle reads):
// the charts as .bytes, the music and one key sound as silent 8-bit WAV. Made the committed assets/note_1 bundles once.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

static class ChartWriter
{
	public struct ChartNote
	{
		public int tune;
		public float grid;	// fraction of the tune
		public byte key;	// 1..6 (version 3 order)
		public float length;	// tunes; > 0 a long note, or a link's slide time
		public byte link;	// a link note's target key, 0 none
		public byte dir;
	}

	public const float Tempo = 120f;
	public const int Beats = 4;
	public const short MusicSound = 1, KeySound = 2;
	public const float TuneTime = Beats * 60f / Tempo;

	// count notes a beat apart from the second tune on, keys going round; every 8th from the 4th a long note, every
	// 8th from the 8th a link sliding to the key before
	public static List<ChartNote> Sample(int count)
	{
		var notes = new List<ChartNote>();
		for (int i = 0; i < count; i++)
		{
			var note = new ChartNote { tune = 1 + i / Beats, grid = (i % Beats) / (float)Beats, key = (byte)(i % 6 + 1) };
			if (i % 8 == 3) note.length = 0.25f;
			if (i % 8 == 7) { note.length = 0.25f; note.link = (byte)((i + 5) % 6 + 1); }
			notes.Add(note);
		}
		return notes;
	}

	static readonly byte[] s_toOldKey = { 0, 5, 6, 1, 2, 3, 4 };	// NoteReader maps old keys 1..6 to 3,4,5,6,1,2

	public static byte[] Write(List<ChartNote> notes, int version = 3)
	{
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		bool old = version == 2;
		w.Write(Encoding.ASCII.GetBytes("XNOT"));
		w.Write((byte)version);
		w.Write((byte)0);
		w.Write((byte)3);	// tracks: tempo, sound, note
		for (int i = 0; i < 3; i++) w.Write((byte)0);
		w.Write((byte)0);

		Track(w, 2, 0);
		Track(w, 0, 1);
		Note(w, old, 0, 0, 0, 0, MusicSound, 0, 0, 0);
		Track(w, 1, notes.Count);
		foreach (var n in notes)
		{
			byte key = old ? s_toOldKey[n.key] : n.key;
			Note(w, old, 0, n.tune, n.grid, key, KeySound, n.link, n.dir, n.length);
		}

		w.Write(2);
		Sound(w, MusicSound, "music.wav");
		Sound(w, KeySound, "key.wav");
		w.Flush();
		return ms.ToArray();
	}

	static void Track(BinaryWriter w, byte type, int count)
	{
		w.Write(type);
		w.Write((byte)1);	// players
		w.Write((byte)6);	// keys
		w.Write((byte)0);
		w.Write((byte)0);
		w.Write((byte)0);
		w.Write((byte)Beats);
		w.Write((byte)4);
		w.Write(Tempo);
		w.Write(count);
	}

	static void Note(BinaryWriter w, bool old, byte type, int tune, float grid, byte key, short data, byte link, byte dir, float length)
	{
		w.Write(type);
		w.Write((short)tune);
		w.Write(grid);
		w.Write(key);
		w.Write(data);
		if (old) w.Write((short)link);
		else { w.Write(link); w.Write(dir); }
		w.Write(length);
	}

	static void Sound(BinaryWriter w, int id, string path)
	{
		w.Write(id);
		w.Write(path.Length);
		w.Write(Encoding.ASCII.GetBytes(path));
	}

	// A silent 8-bit mono WAV at 1 kHz.
	public static byte[] SilentWav(float seconds)
	{
		int rate = 1000, size = (int)(seconds * rate);
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write(Encoding.ASCII.GetBytes("RIFF"));
		w.Write(36 + size);
		w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
		w.Write(16);
		w.Write((short)1);
		w.Write((short)1);
		w.Write(rate);
		w.Write(rate);
		w.Write((short)1);
		w.Write((short)8);
		w.Write(Encoding.ASCII.GetBytes("data"));
		w.Write(size);
		for (int i = 0; i < size; i++) w.Write((byte)128);
		w.Flush();
		return ms.ToArray();
	}

	// A chart bundle: name -> chart with that many notes, the music as long as the longest chart and a second more.
	public static void WriteBundle(string path, IDictionary<string, int> charts)
	{
		int most = 0;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.Delete(path);
		using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
		{
			foreach (var chart in charts)
			{
				Entry(zip, chart.Key + ".bytes", Write(Sample(chart.Value)));
				most = Math.Max(most, chart.Value);
			}
			Entry(zip, "music.wav", SilentWav(TuneTime * (2 + most / Beats)));
			Entry(zip, "key.wav", SilentWav(0.1f));
		}
	}

	static void Entry(ZipArchive zip, string name, byte[] data)
	{
		var entry = zip.CreateEntry(name, CompressionLevel.SmallestSize);
		entry.LastWriteTime = new DateTimeOffset(2017, 1, 1, 0, 0, 0, TimeSpan.Zero);
		using (var s = entry.Open()) s.Write(data, 0, data.Length);
	}

	// The bundles that assets/tables name: <asset>_<version>.unity3d under assets/note_<version>, one chart a NoteTable row.
	public static void WriteSamples(string assets)
	{
		var bundles = new Dictionary<string, Dictionary<string, int>>();
		foreach (var line in File.ReadAllLines(Path.Combine(assets, "tables", "NoteTable.csv"))[1..])
		{
			var cols = line.Split(',');
			string file = cols[3], asset = file.Split('_')[0];
			if (!bundles.ContainsKey(asset)) bundles[asset] = new Dictionary<string, int>();
			bundles[asset][file] = int.Parse(cols[4]);
		}
		foreach (var bundle in bundles) WriteBundle(Path.Combine(assets, "note_1", bundle.Key + "_1.unity3d"), bundle.Value);
	}
}
