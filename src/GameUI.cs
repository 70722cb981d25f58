/*
 * Builds the overlay objects in Awake, each panel starting hidden under one ui root, and switches
 * tutorial panels on and off by index.
 */
using UnityEngine;

/// <summary>
/// The game's overlay: the no-player notice and the tutorial panels (blank placeholders) that the
/// tutorial areas show and hide.
/// </summary>
public class GameUI : MonoBehaviour {
  public const int TUTORIALS = 6;

  public GameObject ui;
  public GameObject noPlayer;
  public GameObject[] tutorials;
  public bool trailerMode;

  void Awake() {
    ui = new GameObject("ui");
    ui.transform.SetParent(transform);
    noPlayer = Panel("noPlayer");
    tutorials = new GameObject[TUTORIALS];
    for (int i = 0; i < TUTORIALS; i++) {
      tutorials[i] = Panel("tutorial" + i);
    }
  }

  GameObject Panel(string name) {
    GameObject panel = new GameObject(name);
    panel.transform.SetParent(ui.transform);
    panel.SetActive(false);
    return panel;
  }

  /// <summary>
  /// Deactivating the root hides every panel whatever their own active flags say.
  /// </summary>
  public void HideUI() {
    ui.SetActive(false);
  }

  /// <summary>
  /// Clearing all panels first keeps at most one tutorial showing; n must lie in 0 to TUTORIALS -
  /// 1.
  /// </summary>
  public void Tutorial(int n) {
    KillTutorial();
    tutorials[n].SetActive(true);
    Debug.Log("tutorial: " + n);
  }

  public void Tutorial0() { Tutorial(0); }
  public void Tutorial1() { Tutorial(1); }
  public void Tutorial2() { Tutorial(2); }
  public void Tutorial3() { Tutorial(3); }
  public void Tutorial4() { Tutorial(4); }
  public void Tutorial5() { Tutorial(5); }

  public void KillTutorial() {
    for (int i = 0; i < TUTORIALS; i++) {
      tutorials[i].SetActive(false);
    }
  }
}
