// The host example: does the engine's host part for a headless run. It sets the data path, the
// PlayerPrefs file and the screen, makes the camera and the one root object with Lib and
// GameController (as the scene would), then runs frames with the keys and pop-up presses asked for
// and prints the player every so many frames. The game's own logs and sounds print as they happen.
//
//   dotnet run --project host -- --frames 600 --keys 120:up,300-310:down --press 700:continue
//   options: --data DIR (Application.dataPath), --prefs FILE, --trace N, --debugging, --chunk-list-test
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

static class Program {
  static readonly Dictionary<string, KeyCode> KEYS = new Dictionary<string, KeyCode> {
    { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow },
    { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow }
  };

  static int Main(string[] args) {
    int frames = 600, trace = 30;
    var held = new Dictionary<int, List<KeyCode>>();
    var presses = new Dictionary<int, List<string>>();
    bool debugging = false, chunkListTest = false;
    Application.dataPath = AppContext.BaseDirectory;
    PlayerPrefs.filePath = Path.Combine(Path.GetTempPath(), "runner-prefs.txt");

    for (int i = 0; i < args.Length; i++) {
      switch (args[i]) {
      case "--frames": frames = int.Parse(args[++i]); break;
      case "--trace": trace = int.Parse(args[++i]); break;
      case "--data": Application.dataPath = Path.GetFullPath(args[++i]); break;
      case "--prefs": PlayerPrefs.filePath = args[++i]; break;
      case "--debugging": debugging = true; break;
      case "--chunk-list-test": chunkListTest = true; break;
      case "--keys":
        foreach (var (from, to, name) in Schedule(args[++i])) {
          for (int f = from; f <= to; f++) {
            if (!held.ContainsKey(f)) held[f] = new List<KeyCode>();
            held[f].Add(KEYS[name]);
          }
        }
        break;
      case "--press":
        foreach (var (from, to, name) in Schedule(args[++i])) {
          if (!presses.ContainsKey(from)) presses[from] = new List<string>();
          presses[from].Add(name);
        }
        break;
      default:
        Console.Error.WriteLine("unknown option " + args[i]);
        return 2;
      }
    }

    Application.targetFrameRate = 60;
    Screen.width = 1920;
    Screen.height = 1080;
    new GameObject("Main Camera").AddComponent<Camera>();
    GameObject root = new GameObject("Game");
    root.AddComponent<Lib>();
    GameController gc = root.AddComponent<GameController>();
    gc.debugging = debugging;
    gc.chunkListTest = chunkListTest;

    for (int frame = 1; frame <= frames; frame++) {
      Input.SetHeld(held.ContainsKey(frame) ? held[frame].ToArray() : new KeyCode[0]);
      if (presses.ContainsKey(frame)) {
        foreach (string name in presses[frame]) {
          Press(gc.popUpHolder.transform, name);
        }
      }
      if (!EngineLoop.Step()) {
        Console.WriteLine("frame " + frame + ": quit");
        break;
      }
      if (frame % trace == 0) {
        Player p = gc.player;
        Console.WriteLine("frame " + frame + ": " + gc.state + (p == null ? " no player" :
          " player " + p.transform.localPosition + " world " + p.world + " " + p.state +
          (p.active ? "" : " dead") + " anim " + p.anim.name + " gems " + GameController.gems));
      }
    }
    return 0;
  }

  // "120:up,300-310:down" gives (120, 120, up) and (300, 310, down).
  static IEnumerable<(int, int, string)> Schedule(string text) {
    foreach (string part in text.Split(',')) {
      string[] pair = part.Split(':');
      string[] range = pair[0].Split('-');
      yield return (int.Parse(range[0]), int.Parse(range[range.Length - 1]), pair[1]);
    }
  }

  // Presses the pop-up button of that name, as a player's click would.
  static void Press(Transform holder, string name) {
    for (int i = 0; i < holder.childCount; i++) {
      Transform popUp = holder.GetChild(i);
      for (int k = 0; k < popUp.childCount; k++) {
        if (popUp.GetChild(k).gameObject.name == name) {
          Console.WriteLine("press: " + name);
          popUp.GetChild(k).gameObject.GetComponent<Button>().onClick.Invoke();
          return;
        }
      }
    }
    Console.WriteLine("press: no button " + name);
  }
}
