/*
 * Builds a prompt GameObject under parent and gives it one Button per action. Each click first
 * queues the prompt's destruction, then runs its action on the game controller. CHECKPOINT_UNLOCK
 * reads the static checkpointIndex through Cost, so that field must hold the wanted chunk before
 * the prompt opens.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A prompt under the game's pop-up holder with one button per action: REVIVE continues from the
/// checkpoint, CHECKPOINT_UNLOCK spends gems on the checkpoint at checkpointIndex or closes.
/// </summary>
public class PopUp : MonoBehaviour {
  public enum ID {
    CHECKPOINT_UNLOCK, REVIVE
  };

  public static int checkpointIndex;
  public ID id;

  public static PopUp CreatePopUp(ID id, Transform parent) {
    GameObject o = new GameObject("popUp" + id);
    o.transform.SetParent(parent);
    PopUp p = o.AddComponent<PopUp>();
    p.id = id;
    switch (id) {
    case ID.CHECKPOINT_UNLOCK:
      // Logs 1-based numbers: a checkpointIndex of 0 shows as checkpoint 1.
      Debug.Log("popup: unlock checkpoint " + (checkpointIndex + 1) + " for " + Cost() +
        " gems, " + GameController.gems + " collected");
      p.AddButton("unlock", p.Unlock);
      p.AddButton("close", Tile.gc.Resume);
      break;
    case ID.REVIVE:
      Debug.Log("popup: continue from checkpoint " + (Player.checkpointChunk.index + 1));
      p.AddButton("continue", Tile.gc.Revive);
      break;
    }
    return p;
  }

  public static int Cost() {
    return Map.chunkList[checkpointIndex].checkpointCost;
  }

  void AddButton(string name, UnityAction call) {
    GameObject b = new GameObject(name);
    b.transform.SetParent(transform);
    Button button = b.AddComponent<Button>();
    // Added before call, so every button also closes the prompt. Destroy takes effect at frame
    // end, so call still runs.
    button.onClick.AddListener(() => Destroy(gameObject));
    button.onClick.AddListener(call);
  }

  void Unlock() {
    // With 3 gems and a cost of 5, nothing is spent and the game resumes as if closed.
    if (GameController.gems < Cost()) {
      Debug.Log("popup: not enough gems");
      Tile.gc.Resume();
      return;
    }
    GameController.gems -= Cost();
    Tile.gc.UnlockCheckpoint();
  }
}
