/*
 * Plays short sound effects through a native Android audio object reached over the Java bridge.
 * The constructor fetches the current activity and asks a Java class to create an instance for it.
 * CreateSound registers a file and wraps the returned integer id, and PlaySound passes that id and
 * the volume back. Dispose calls the native destroy once.
 */
using System;
using UnityEngine;

namespace PriveRen.DeviceSound
{
	public class AndroidSoundSystem : SoundSystem
	{
		AndroidJavaObject activityContext;
		AndroidJavaObject audioBypassInstance;

		bool disposedValue = false;

        public AndroidSoundSystem()
		{
			// Construction throws outside Android, because the Java classes used below exist only
			// there.
			if (Application.platform != RuntimePlatform.Android)
			{
				Debug.LogError("BypassAudioManager only works on Android");
				throw new SystemException("This is not Android");
			}

			using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = jc.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass jc = new AndroidJavaClass("com.faddensoft.androidaudiobypass.AudioBypass"))
			{
				audioBypassInstance = jc.CallStatic<AndroidJavaObject>("createInstance", activityContext);
			}
		}


		public override Sound CreateSound(string soundFile)
		{
			if (audioBypassInstance == null)
			{
				return null;
			}

			if (String.IsNullOrEmpty(soundFile))
			{
                return null;
			}

			int id = audioBypassInstance.Call<int>("register", soundFile);

			return new Sound(id);  // Only id matters with AndroidSoundSystem
		}


		public override void PlaySound(Sound sound)
		{
			if (audioBypassInstance == null)
			{
				return;
			}

			if (sound != null)
			{
				// sound.volume is passed twice, and the trailing constants are sent unchanged on
				// every call.
				audioBypassInstance.Call<int>("play", sound.id, sound.volume, sound.volume, 1, 0, 1.0f);
			}
		}


		protected override void Dispose(bool disposing)
		{
			// disposedValue makes every Dispose call after the first do nothing.
			if (!disposedValue)
			{
				if (audioBypassInstance != null)
				{
					audioBypassInstance.Call("destroy");
					audioBypassInstance = null;
				}

				activityContext = null;

				disposedValue = true;
			}
		}
	}
}
