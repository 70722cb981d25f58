// Stand-in for the Unity engine, not the engine: audio that only keeps time and logs what plays.
using System;

namespace UnityEngine {
  public class AudioClip : Object {
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => frequency > 0 ? (float)samples / frequency : 0f;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { m_name = name, samples = lengthSamples, channels = channels, frequency = frequency };
  }

  public class AudioSource : Behaviour {
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool loop { get; set; }
    public float time { get; set; }
    public bool isPlaying { get; private set; }
    bool paused;

    // Writes "sound: <clip name>"; a source already playing starts over.
    public void Play() {
      if (clip == null) return;
      if (isPlaying) time = 0;
      isPlaying = true;
      Console.Out.WriteLine("sound: " + clip.name);
    }

    public void Stop() {
      isPlaying = paused = false;
      time = 0;
    }

    public void Pause() {
      paused = isPlaying;
      isPlaying = false;
    }

    public void UnPause() {
      isPlaying |= paused;
      paused = false;
    }

    internal void Advance(float dt) {
      if (!isPlaying || destroyed) return;
      time += dt;
      float length = clip == null ? 0f : clip.length;
      if (time < length) return;
      if (!loop) {
        Stop();
      } else if (length > 0) {
        time %= length;
      }
    }
  }
}

namespace UnityEngine.Audio {
  // Only here so the namespace exists.
  public class AudioMixer : Object {
  }
}
