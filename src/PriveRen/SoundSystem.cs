/*
 * Factory and silent base player; subclasses override the virtual create, play and dispose hooks.
 */
using UnityEngine;
using System;

namespace PriveRen
{

  public class SoundSystem : IDisposable
  {
    protected SoundSystem()
    {
    }

    public static SoundSystem Create(AudioSource audioSource)
    {
      // Android is tested first, so a supplied audioSource is ignored there.
      if
      (
          Application.platform == RuntimePlatform.Android
      )
        return new DeviceSound.AndroidSoundSystem();
      else if (audioSource != null)
      {
        return new DeviceSound.UnitySoundSystem(audioSource);
      }
      else
        return new SoundSystem();
    }

    ~SoundSystem()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      // Cleanup already ran, so the finalizer is skipped.
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public virtual Sound CreateSound(string soundFile)
    {
      // Silent fallback: callers receive null instead of a Sound.
      return null;
    }

    public virtual void PlaySound(Sound sound)
    {
    }
  }
}
