/*
 * A stop pole whose lock state comes from PlayerPrefs when it is built, and which draws a sign and
 * its 1-based chunk number. When the player touches it, HitTrigger either starts the unlock flow
 * for a locked checkpoint or makes it the player's checkpoint and opens the death pop-up. A locked
 * checkpoint unlocks at once when ads are removed; otherwise the game pauses and shows an unlock
 * pop-up. Unlock and UnlockAt save the flag under "checkpoint:" plus the chunk name, which is the
 * key the constructor reads.
 */
using System.Collections.Generic;
using UnityEngine;


public class Checkpoint : StopPole {
  public enum State {
    LOCKED, UNLOCKED, SELECTED, HIDDEN
  };
  public State state;
  public ScoreGfx num;

  public Checkpoint(Pos p, Chunk chunk, bool hidden = false) : base("Checkpoint", p, chunk) {
    anim.scenes = Lib.inst.checkpointScenes;

    // Hidden checkpoints turn off their collider so they get no trigger contacts, and Select and
    // Unlocked leave them hidden.
    if (hidden) {
      state = State.HIDDEN;
      collider.enabled = false;
    } else {
      state = State.LOCKED;
      // If the hash exists, set to Unlocked
      if (PlayerPrefs.GetInt("checkpoint:" + chunk.name, 0) == 1) {
        state = State.UNLOCKED;
        // If it's the active checkpoint, set selected
        if (PlayerPrefs.GetString("checkpoint", null) == chunk.name) {
          state = State.SELECTED;
        }
      }
    }

    anim.SetScene(StateStr(state), true);

    if (renderers == null) renderers = new List<SpriteRenderer>();
    renderers.Add(Recycler.Get(new Vector3(),
      Lib.inst.checkpointSign, "checkpointSign",
      "checkpointSign", transform));

    Vector3 numPos = new Vector3(-10.5f, 96f);
    // Shows chunk.index + 1, so chunk 0 displays as 1.
    num = new ScoreGfx(numPos,
      Lib.inst.checkpointNums.list, transform,
      chunk.index + 1,
      2, 2, 1);
  }

  public static Checkpoint Create(Pos p, Chunk chunk, bool hidden = false) {
    return new Checkpoint(p, chunk, hidden);
  }

  public static string StateStr(State s) {
    switch (s) {
    case State.HIDDEN:
      return "hide";
    case State.UNLOCKED:
      return "unlocked";
    case State.SELECTED:
      return "selected";
    default:
      return "locked";
    }
  }

  public override void HitTrigger() {
    // Ignores the trigger while hidden or with no contacts, for example after Reset has zeroed
    // them.
    if (state == State.HIDDEN || contacts <= 0)
      return;
    GameController.protectPhysicsUpdate = true;
    Tile.gc.player.StopAndWait();

    if (Tile.gc.player.checkpoint != this) {
      switch (state) {
      case State.LOCKED:
        // Stored on the controller before branching, so both the instant unlock and the pop-up
        // path can reach this checkpoint.
        Tile.gc.checkpointToUnlock = this;
        if (AdsManager.instance.AreAdsRemoved()) {
          // If ads are removed, IAP means this is unlocked.
          Tile.gc.UnlockCheckpoint();
        } else {
          PopUp.checkpointIndex = chunk.index;
          SoundManager.PlaySound("checkpoint-menu");
          Tile.gc.PauseGame(false);
          
          PopUp.CreatePopUp(PopUp.ID.CHECKPOINT_UNLOCK, 
            Tile.gc.popUpHolder.transform);
          Tile.gc.state = GameController.State.CHECKPOINT_PROMPT;
        }
        break;
      default:
        // The flag is false only when this checkpoint is already selected.
        Tile.gc.player.SetCheckpoint(this, state != State.SELECTED);
        Tile.gc.player.DeathPopup();
        break;
      }
    } else {
      // Already the player's checkpoint, so trigger a death popup.
      Tile.gc.player.DeathPopup();
    }
  }

  public void Select(bool animate) {
    if (state == State.HIDDEN)
      return;

    state = State.SELECTED;
    Vector3 fxOffset = new Vector3(-4f, 16f);
    anim.SetScene(StateStr(state));
    if (animate) {
      Tile.map.TempAnim(transform.localPosition + fxOffset,
        "checkpointFx", Lib.inst.checkpointScenes, "fx", 0, 0f, "fx");
      SoundManager.PlaySound("checkpoint");
    }
  }

  public void Unlocked() {
    if (state == State.HIDDEN)
      return;
    state = State.UNLOCKED;
    anim.SetScene(StateStr(state));
  }

  public void Unlock() {
    PlayerPrefs.SetInt("checkpoint:" + chunk.name, 1);
    // Unlike UnlockAt, this also makes it the player's checkpoint.
    Tile.gc.player.SetCheckpoint(this, true);
    anim.SetScene("flash");
  }

  public static void UnlockAt(int n) {
    // Only writes the saved flag for chunk n; an existing Checkpoint keeps its state until a new
    // one is constructed.
    PlayerPrefs.SetInt("checkpoint:" + Map.chunkList[n].name, 1);
  }

  public override void Reset() {
    // Only the contact count is cleared; the lock state stays.
    contacts = 0;
  }

  public override void Kill(bool pool = true) {
    anim.active = false;
    num.Kill(pool);
    // The number graphic honours pool, but the base is always killed with false.
    base.Kill(false);
  }
}
