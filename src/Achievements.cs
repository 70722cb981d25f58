using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-run counters and achievements kept in PlayerPrefs.
/// </summary>
public static class Achievements {
  public enum ID { ENDING, SWAP, KILL }

  // SessionTrack keys.
  public const string SWAP = "swap";
  public const string KILL = "kill";

  static Dictionary<string, int> session = new Dictionary<string, int>();
  static GameController sessionGame;

  // Adds one to the key's count for this run (game) and returns the new count.
  public static int SessionTrack(string key) {
    if (sessionGame != GameController.inst) {
      sessionGame = GameController.inst;
      session.Clear();
    }
    int count;
    session.TryGetValue(key, out count);
    count++;
    session[key] = count;
    return count;
  }

  public static void Unlock(ID id) {
    string key = "achievement:" + id;
    if (PlayerPrefs.GetInt(key, 0) == 1) {
      return;
    }
    PlayerPrefs.SetInt(key, 1);
    Debug.Log("achievement: " + id);
  }
}
