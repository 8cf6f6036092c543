// Stand-in for UnityEngine.AudioClip (engine not available here): a sound's format and length, read from a WAV header.
using System;
using System.Text;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }
		public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

		public bool LoadAudioData()
		{
			return loadState == AudioDataLoadState.Loaded;
		}

		// Reads a RIFF/WAVE file: length = data bytes / (channels * bytes per sample * frequency).
		// Anything else (an MP3, say) gives an empty clip whose loadState is Failed.
		public static AudioClip FromWav(string name, byte[] wav)
		{
			AudioClip clip = new AudioClip();
			clip.name = name ?? "";
			int channels = 0;
			int frequency = 0;
			int bitsPerSample = 0;
			long dataBytes = -1;
			if (wav != null && wav.Length >= 12 && Tag(wav, 0) == "RIFF" && Tag(wav, 8) == "WAVE")
			{
				int pos = 12;
				while (pos + 8 <= wav.Length)
				{
					string id = Tag(wav, pos);
					long size = BitConverter.ToUInt32(wav, pos + 4);
					int body = pos + 8;
					if (id == "fmt " && body + 16 <= wav.Length)
					{
						channels = BitConverter.ToUInt16(wav, body + 2);
						frequency = BitConverter.ToInt32(wav, body + 4);
						bitsPerSample = BitConverter.ToUInt16(wav, body + 14);
					}
					else if (id == "data")
					{
						dataBytes = Math.Min(size, wav.Length - body);
						break;
					}
					pos = body + (int)size + (int)(size & 1);
				}
			}
			int frameBytes = channels * ((bitsPerSample + 7) / 8);
			if (dataBytes < 0 || frameBytes <= 0 || frequency <= 0)
			{
				clip.loadState = AudioDataLoadState.Failed;
				return clip;
			}
			clip.channels = channels;
			clip.frequency = frequency;
			clip.samples = (int)(dataBytes / frameBytes);
			clip.length = (float)clip.samples / frequency;
			return clip;
		}

		private static string Tag(byte[] bytes, int offset)
		{
			return offset + 4 <= bytes.Length ? Encoding.ASCII.GetString(bytes, offset, 4) : "";
		}
	}
}
