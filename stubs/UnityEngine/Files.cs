// Stand-in for the Unity engine, not the engine: settings, assets from files, and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
  public enum RuntimePlatform {
    OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
    Android = 11, LinuxPlayer = 13, LinuxEditor = 16
  }

  public static class Application {
    /// <summary>
    /// This path is settable in this stub, unlike Unity, where Application.dataPath is read-only.
    /// </summary>
    public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
    /// <summary>
    /// The platform is always LinuxPlayer here, unlike Unity, which reports the platform it runs
    /// on.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    /// <summary>
    /// Nothing in this stub reads this value, unlike Unity, which uses it to cap the frame rate.
    /// </summary>
    public static int targetFrameRate { get; set; } = -1;

    // The frame loop stops after this frame.
    public static void Quit() => EngineLoop.quit = true;
  }

  public static class Debug {
    public static void Log(object message) => Console.Out.WriteLine(message == null ? "Null" : message.ToString());

    // Nothing to pause or draw in a headless run.
    public static void Break() { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
  }

  // Kept in the file at filePath (none: memory only): one line per key, "i" or "s", key, value,
  // tab-separated, with \\ \t \n \r escaped. Every Set writes the file.
  public static class PlayerPrefs {
    static readonly Dictionary<string, (bool isInt, string value)> prefs = new Dictionary<string, (bool, string)>();
    static string path;

    public static string filePath {
      get => path;
      set {
        path = value;
        prefs.Clear();
        if (path == null || !File.Exists(path)) return;
        foreach (string line in File.ReadAllLines(path)) {
          string[] parts = line.Split('\t');
          if (parts.Length == 3) prefs[Unescape(parts[1])] = (parts[0] == "i", Unescape(parts[2]));
        }
      }
    }

    public static int GetInt(string key, int defaultValue = 0) =>
      prefs.TryGetValue(key, out var e) && e.isInt ? int.Parse(e.value, CultureInfo.InvariantCulture) : defaultValue;

    public static void SetInt(string key, int value) {
      prefs[key] = (true, value.ToString(CultureInfo.InvariantCulture));
      Save();
    }

    public static string GetString(string key, string defaultValue = "") =>
      prefs.TryGetValue(key, out var e) && !e.isInt ? e.value : defaultValue;

    public static void SetString(string key, string value) {
      prefs[key] = (false, value ?? "");
      Save();
    }

    public static void Save() {
      if (path == null) return;
      List<string> keys = new List<string>(prefs.Keys);
      keys.Sort(StringComparer.Ordinal);
      StringBuilder sb = new StringBuilder();
      foreach (string k in keys) {
        sb.Append(prefs[k].isInt ? "i" : "s").Append('\t').Append(Escape(k)).Append('\t').Append(Escape(prefs[k].value)).Append('\n');
      }
      File.WriteAllText(path, sb.ToString());
    }

    static string Escape(string s) =>
      s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

    static string Unescape(string s) {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < s.Length; i++) {
        if (s[i] == '\\' && i + 1 < s.Length) {
          char c = s[++i];
          sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
        } else {
          sb.Append(s[i]);
        }
      }
      return sb.ToString();
    }
  }

  public class TextAsset : Object {
    public string text { get; }

    public TextAsset() : this("") { }

    public TextAsset(string text) {
      this.text = text;
    }
  }

  // Text assets read from Application.dataPath + "/Resources/", paths without the extension.
  public static class Resources {
    public static Object Load(string path, Type systemTypeInstance) {
      string full = Path.Combine(Application.dataPath, "Resources", path);
      string dir = Path.GetDirectoryName(full);
      string name = Path.GetFileName(full);
      foreach (string file in Files(dir)) {
        if (Path.GetFileNameWithoutExtension(file) == name) return Asset(file, systemTypeInstance);
      }
      return null;
    }

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    // Every file in the folder, sorted by name.
    public static T[] LoadAll<T>(string path) where T : Object {
      List<T> found = new List<T>();
      foreach (string file in Files(Path.Combine(Application.dataPath, "Resources", path))) {
        if (Asset(file, typeof(T)) is T t) found.Add(t);
      }
      return found.ToArray();
    }

    static List<string> Files(string dir) {
      List<string> files = new List<string>();
      if (Directory.Exists(dir)) {
        foreach (string f in Directory.GetFiles(dir)) {
          if (!f.EndsWith(".meta")) files.Add(f);
        }
      }
      files.Sort(StringComparer.Ordinal);
      return files;
    }

    static Object Asset(string file, Type type) {
      // Only text assets load here, and any other type gives null, unlike Unity, which also loads
      // sprites, prefabs and other asset types.
      if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
      return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
    }
  }

  // Reads a file:// url at once.
  public class WWW {
    public bool isDone { get; }
    public string error { get; }
    public string text { get; } = "";

    public WWW(string url) {
      isDone = true;
      if (!url.StartsWith("file://")) {
        error = "unsupported url: " + url;
        return;
      }
      try {
        text = File.ReadAllText(url.Substring("file://".Length));
      } catch (Exception e) {
        error = e.Message;
      }
    }
  }
}
