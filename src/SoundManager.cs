using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects and music through AudioSources on one GameObject it makes.
/// </summary>
public static class SoundManager {
  public class Sound {
    public string name;
    public AudioSource source;

    public Sound(string name, AudioSource source) {
      this.name = name;
      this.source = source;
    }
  }

  class Queued {
    public string name;
    public float volume;
  }

  // The clips are silent; this long, so the music's position runs on.
  const int CLIP_SECONDS = 120;

  // The music playing now, by track name.
  public static Dictionary<string, Sound> playing = new Dictionary<string, Sound>();

  // One reusable source per sound name.
  static Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
  static List<Queued> queue = new List<Queued>();
  static GameObject holder;
  // The scene the holder belongs to (a new Lib means a new scene).
  static Lib scene;

  public static void PlaySound(string name) {
    Play(name, 1f);
  }

  /// <summary>
  /// Played by PlayQueued at the end of the frame; a name queued twice in a frame plays once, at
  /// the louder volume. (Callers give no tag; it is not used.)
  /// </summary>
  public static void QueueSound(string name, float volume = 1, string tag = "") {
    Queued q = queue.Find(e => e.name == name);
    if (q != null) {
      q.volume = Mathf.Max(q.volume, volume);
      return;
    }
    queue.Add(new Queued { name = name, volume = volume });
  }

  public static void PlayQueued() {
    for (int i = 0; i < queue.Count; i++) {
      Play(queue[i].name, queue[i].volume);
    }
    queue.Clear();
  }

  /// <summary>
  /// Stops the music playing now and plays track from startTime.
  /// </summary>
  public static void PlayMusic(string track, float volume, bool loop, float startTime) {
    foreach (Sound s in playing.Values) {
      s.source.Stop();
    }
    playing.Clear();

    Sound music = GetSound(track);
    music.source.volume = volume;
    music.source.loop = loop;
    music.source.time = startTime;
    music.source.Play();
    playing[track] = music;
  }

  static void Play(string name, float volume) {
    Sound s = GetSound(name);
    s.source.volume = volume;
    s.source.loop = false;
    s.source.time = 0;
    s.source.Play();
  }

  static Sound GetSound(string name) {
    // A new scene drops the old objects: start over with a new holder.
    if (holder == null || scene != Lib.inst) {
      scene = Lib.inst;
      holder = new GameObject("SoundManager");
      sounds.Clear();
      playing.Clear();
    }
    Sound s;
    if (!sounds.TryGetValue(name, out s)) {
      AudioSource source = holder.AddComponent<AudioSource>();
      source.clip = AudioClip.Create(name, CLIP_SECONDS * 44100, 1, 44100, false);
      s = new Sound(name, source);
      sounds[name] = s;
    }
    return s;
  }
}
