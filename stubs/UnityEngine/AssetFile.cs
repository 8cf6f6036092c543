// Part of the engine stand-in (no Unity counterpart): turns an asset file into the object Unity would import it as.
using System;
using System.IO;

namespace UnityEngine
{
	internal static class AssetFile
	{
		// .wav/.mp3/.ogg -> AudioClip, .png/.jpg/.jpeg -> Texture2D, anything else (.txt, .bytes, .csv, .json...) -> TextAsset.
		public static Object Create(string fileName, byte[] bytes)
		{
			string name = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName).ToLowerInvariant();
			Object asset;
			switch (extension)
			{
				case ".wav":
				case ".mp3":
				case ".ogg":
					asset = AudioClip.FromWav(name, bytes);
					break;
				case ".png":
				case ".jpg":
				case ".jpeg":
					Texture2D texture = new Texture2D(2, 2);
					texture.LoadImage(bytes);
					asset = texture;
					break;
				default:
					asset = new TextAsset(bytes);
					break;
			}
			asset.name = name;
			return asset;
		}

		// The Unity type a file would be imported as, without reading it.
		public static Type TypeOf(string fileName)
		{
			switch (Path.GetExtension(fileName).ToLowerInvariant())
			{
				case ".wav":
				case ".mp3":
				case ".ogg":
					return typeof(AudioClip);
				case ".png":
				case ".jpg":
				case ".jpeg":
					return typeof(Texture2D);
				default:
					return typeof(TextAsset);
			}
		}
	}
}
