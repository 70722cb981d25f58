using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the host does, on chunks of the test's own (chunkListTest), and runs frames.
/// Console output (logs and "sound: ..." lines) is kept in Out.
/// </summary>
public class GameRun {
  public string dir;
  public GameController gc;
  public StringWriter log = new StringWriter();

  public Player player => gc.player;
  public string Out => log.ToString();

  // chunks: name -> rows (see Level.Xml); list: chunk-list.txt, default the names in order.
  public GameRun(Dictionary<string, string> chunks, string list = null, string prefs = null) {
    dir = Path.Combine(Path.GetTempPath(), "runner-test-" + Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(Path.Combine(dir, "levels"));
    foreach (var kv in chunks) {
      File.WriteAllText(Path.Combine(dir, "levels", kv.Key + ".xml"), kv.Value);
    }
    File.WriteAllText(Path.Combine(dir, "levels", "chunk-list.txt"), list ?? string.Join("\n", chunks.Keys));
    Start(prefs ?? Path.Combine(dir, "prefs.txt"));
  }

  public GameRun(params string[] chunks)
    : this(chunks.Select((c, i) => ("c" + i, c)).ToDictionary(p => p.Item1, p => p.Item2)) {
  }

  // The shipped debugging level (Resources/Levels/test.xml), as the host's --debugging plays it.
  public GameRun() {
    dir = null;
    Start(Path.GetTempFileName());
  }

  // A new game on the same levels and saved prefs, as after quitting and starting again.
  public void Start(string prefs = null) {
    EngineLoop.Reset();
    Console.SetOut(log);
    Application.dataPath = dir == null ? AppContext.BaseDirectory : Path.Combine(dir, "Assets");
    PlayerPrefs.filePath = prefs ?? PlayerPrefs.filePath;
    new GameObject("Main Camera").AddComponent<Camera>();
    GameObject root = new GameObject("Game");
    root.AddComponent<Lib>();
    gc = root.AddComponent<GameController>();
    gc.chunkListTest = dir != null;
    gc.debugging = dir == null;
    Frames(1);
  }

  // Runs n frames with the keys held; false when the game quit.
  public bool Frames(int n, params KeyCode[] held) {
    Input.SetHeld(held);
    for (int i = 0; i < n; i++) {
      if (!EngineLoop.Step()) return false;
    }
    Input.SetHeld();
    return true;
  }

  // Runs frames until the condition holds (at most max); false if it never did.
  public bool Until(Func<bool> done, int max = 600, params KeyCode[] held) {
    for (int i = 0; i < max; i++) {
      if (done()) return true;
      Frames(1, held);
    }
    return done();
  }

  // Presses the pop-up button of that name.
  public void Press(string name) {
    Transform holder = gc.popUpHolder.transform;
    for (int i = 0; i < holder.childCount; i++) {
      for (int k = 0; k < holder.GetChild(i).childCount; k++) {
        GameObject b = holder.GetChild(i).GetChild(k).gameObject;
        if (b.name == name) {
          b.GetComponent<Button>().onClick.Invoke();
          return;
        }
      }
    }
    throw new InvalidOperationException("no pop-up button " + name);
  }

  public Vector3 Pos => player.transform.localPosition;
  public static float X(int cell) => Tile.ScreenVec(cell, 0).x;
}

/// <summary>
/// A chunk's XML from rows of one character per cell. legend: char -> "layer:Key", several joined
/// by '|'; '.' is empty. leftMost and rightMost are the top floor cells of the first and last
/// columns that hold floor.
/// </summary>
public static class Level {
  public static readonly Dictionary<char, string> LEGEND = new Dictionary<char, string> {
    { '=', "floor:Floor" }, { 'P', "entity:Player" }, { 'g', "entity:GemA" },
    { '#', "tileA:SolidA" }, { '^', "floor:Spikes" }, { 'L', "tileA:LedgeA" },
  };

  public static string Xml(string[] rows, Dictionary<char, string> more = null, string extra = "") {
    var legend = new Dictionary<char, string>(LEGEND);
    if (more != null) foreach (var kv in more) legend[kv.Key] = kv.Value;
    int w = rows.Max(r => r.Length), h = rows.Length;
    var layers = new Dictionary<string, string[]>();
    int left = -1, leftY = 0, right = 0, rightY = 0;
    for (int y = 0; y < h; y++) {
      for (int x = 0; x < rows[y].Length; x++) {
        if (rows[y][x] == '.') continue;
        foreach (string entry in legend[rows[y][x]].Split('|')) {
          string[] lk = entry.Split(':');
          if (!layers.ContainsKey(lk[0])) layers[lk[0]] = Enumerable.Repeat("-", w * h).ToArray();
          layers[lk[0]][y * w + x] = lk[1];
          if (lk[0] == "floor") {
            if (left == -1 || x < left || x == left && y < leftY) { left = x; leftY = y; }
            if (x > right || x == right && y < rightY) { right = x; rightY = y; }
          }
        }
      }
    }
    var xml = new StringBuilder($"<level w=\"{w}\" h=\"{h}\" leftX=\"{left}\" leftY=\"{leftY}\" rightX=\"{right}\" rightY=\"{rightY}\">");
    foreach (var kv in layers) {
      xml.Append($"<{kv.Key}>{string.Join(",", kv.Value)}</{kv.Key}>");
    }
    return xml.Append(extra).Append("</level>").ToString();
  }
}
