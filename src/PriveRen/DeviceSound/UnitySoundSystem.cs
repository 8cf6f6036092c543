/*
 * Plays sound effects through a Unity AudioSource. CreateSound loads a clip from the streaming
 * assets URL, stores it in a list and returns a Sound whose id is that clip's index. PlaySound
 * looks the index up and plays the clip one-shot at the sound's volume, and Dispose destroys every
 * loaded clip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PriveRen.DeviceSound
{
    public class UnitySoundSystem : SoundSystem
	{
		private List<AudioClip> clipList = new List<AudioClip>();
		private AudioSource audio;

		private bool disposedValue = false;


		public UnitySoundSystem(AudioSource audioSource)
		{
			audio = audioSource;
		}


		public override Sound CreateSound(string soundFile)
		{
			if (String.IsNullOrEmpty(soundFile))
			{
                return null;
			}

			// 사운드 로드 및 clipList에 추가

			string AudioUrl = Path.Combine(GameApp.streamingAssetURL, soundFile);

			// Busy-waits until the download finishes, so CreateSound blocks the calling thread for
			// the whole load.
			WWW download = new WWW(AudioUrl);
			while (!download.isDone);
			if (string.IsNullOrEmpty(download.error) == true)
			{
				AudioClip clip = download.GetAudioClip(false, false);
				download.Dispose();
				if (clip != null)
				{
					clipList.Add(clip);
					// The id is the clip's list index; for example, the third clip loaded gets id
					// 2.
					return new Sound(clipList.Count - 1);
				}
				else
				{
					Debug.LogWarning("audio clip not found");
				}
			}
			else
			{
				Debug.LogWarning(download.error);
				download.Dispose();
			}

            // 로드에 실패 할 경우 null 반환
            return null;
		}


		public override void PlaySound(Sound sound)
		{
			if (audio == null)
			{
				return;
			}

			if (sound == null)
			{
				return;
			}

			// Ids at or past the list length are ignored instead of throwing.
			if (sound.id < clipList.Count)
			{
				audio.PlayOneShot(clipList[sound.id], sound.volume);
			}
		}

		
		protected override void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// Clips are destroyed only on the disposing path.
				if (disposing)
				{
					// 관리 상태(관리형 개체)를 삭제합니다.

					for (int i = 0; i < clipList.Count; i++)
					{
                        UnityEngine.Object.DestroyImmediate(clipList[i]);
					}
					clipList.Clear();
					clipList = null;

					audio = null;
				}

				disposedValue = true;
			}
		}
	}
}
