/*
 * A switch-driven door whose BoxCollider2D barrier follows its animation frame by frame. The
 * constructor picks the taller of two box colliders as the barrier and sets the starting state
 * from "Closed" in its id and the map's switch setting. It also registers the door in map.actors.
 * SwitchToggle starts or reverses opening and closing, and Main resizes the barrier while either
 * is running. Reset toggles back toward the state the id names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Door : Actor {
  public const float SIZE_STEP = 5f;
  public const float OFFSET_STEP = 2.5f;
  public const float HEIGHT = 96f;
  public enum State {
    OPEN, CLOSED, OPENING, CLOSING
  };
  public State state, destState;

  public BoxCollider2D barrier;
  public float offset;
  /// <summary>
  /// Scene name stems; the world is appended to each, as in "open" + world.
  /// </summary>
  public static Dictionary<State, string> STATE_STR =
    new Dictionary<State, string> {
      { State.OPEN, "open" },
      { State.CLOSED, "closed" },
      { State.OPENING, "opening" },
      { State.CLOSING, "closing" },
    };
  public static Dictionary<Tile.World, float> OFFSET =
    new Dictionary<Tile.World, float> {
      { Tile.World.A, -72f },
      { Tile.World.B, -40f },
    };

  public Door(string id, Pos p, Chunk chunk) : base(id, p, chunk) {
    anim = Tile.map.AddAnim(renderer, Lib.inst.doorScenes,
      STATE_STR[state] + world, false, 0, true);

    var boxes = gameObject.GetComponents<BoxCollider2D>();
    // Needs at least two box colliders; the one with the greater height becomes the barrier.
    collider = barrier = boxes[0].size.y > boxes[1].size.y ?
      boxes[0] : boxes[1];

    offset = OFFSET[world];

    var switchSetting = Tile.map.GetSwitchSetting(this);

    if (id.Contains("Closed")) {
      // A true switch setting inverts the id's state, so a "Closed" door starts open.
      state = destState = switchSetting ? State.OPEN : State.CLOSED;
    } else {
      state = destState = switchSetting ? State.CLOSED : State.OPEN;
    }

    if (state == State.CLOSED) {
      anim.SetScene("closed" + world);
    } else {
      anim.SetScene("open" + world);
      UpdateBarrier();
    }

    prop |= Tile.Prop.PUFFS;
    Tile.map.actors.Add(this);
  }

  public override void Main() {
    if (state == State.OPENING || state == State.CLOSING)
      UpdateBarrier();
  }

  public void UpdateBarrier() {
    if (anim.name == "open" + world) {
      barrier.size = new Vector2(barrier.size.x,
        0f);
      // Fully open: zero height, with the centre raised by half the door height times the world
      // scale.
      barrier.offset = new Vector2(barrier.offset.x,
        offset + (HEIGHT*0.5f*Tile.WORLD_SCALE[world]));
    } else if (anim.name == "closed" + world) {
      barrier.size = new Vector2(barrier.size.x,
        HEIGHT);
      barrier.offset = new Vector2(barrier.offset.x,
        offset);
    } else {
      switch (state) {
      case State.OPENING:
        // Opening shrinks the barrier by SIZE_STEP per frame and moves the centre up by half of
        // that, which keeps the upper edge fixed at world scale 1. At frame 4 the height is 96 -
        // 20 = 76 and the centre rises 10 times the scale.
        barrier.size = new Vector2(barrier.size.x,
          HEIGHT - (anim.frame * SIZE_STEP));
        barrier.offset = new Vector2(barrier.offset.x,
          offset + (anim.frame * OFFSET_STEP * Tile.WORLD_SCALE[world]));
        break;

      case State.CLOSING:
        // Closing grows from a single step, so frame 0 gives height 5. The centre shift counts
        // down as the frame approaches the scene's last frame.
        barrier.size = new Vector2(barrier.size.x,
          (anim.frame + 1f) * SIZE_STEP);
        barrier.offset = new Vector2(barrier.offset.x,
          offset + ((anim.scene.frames.Length - (anim.frame+1f))
            * OFFSET_STEP * Tile.WORLD_SCALE[world]));
        break;
      }
    }
  }

  public override void SwitchToggle(bool animate = true) {
    switch (state) {
    case State.OPEN:
      anim.SetScene("closing" + world);
      state = State.CLOSING;
      destState = State.CLOSED;
      break;
    case State.OPENING:
      if (anim.name == "opening" + world) {
        // Reversing mid-animation resumes at the mirrored frame: with a 20-frame list at frame 5,
        // closing starts at frame 15.
        float lastFrame = Lib.inst.doorAOpening.Count - anim.frame;
        anim.SetScene("closing" + world);
        anim.SetFrame(lastFrame);
      } else {
        anim.SetScene("closing" + world);
      }
      state = State.CLOSING;
      destState = State.CLOSED;
      break;
    case State.CLOSED:
      anim.SetScene("opening" + world);
      state = State.OPENING;
      destState = State.OPEN;
      break;
    case State.CLOSING:
      if (anim.name == "closing" + world) {
        float lastFrame = Lib.inst.doorAClosing.Count - anim.frame;
        anim.SetScene("opening" + world);
        anim.SetFrame(lastFrame);
      } else {
        anim.SetScene("opening" + world);
      }
      state = State.OPENING;
      destState = State.OPEN;
      break;
    }
    if (animate) {
      SoundManager.QueueSound("door");
    }
  }

  public override void Reset() {
    State toState = State.CLOSED;
    if (name.Contains("Closed")) {
      toState = State.CLOSED;
    } else {
      toState = State.OPEN;
    }

    // Toggles only when neither the current nor the destination state matches, so a door already
    // moving there is not reversed; the switch setting is not consulted.
    if (toState != state && toState != destState)
      SwitchToggle();
  }

  public override void Kill(bool pool = true) {
    // Always killed without pooling, whatever pool is.
    base.Kill(false);
  }

  public static string ToggleDoor(string key) {
    // The text after the first five characters is a state followed by a width: "Open" + W becomes
    // "Closed" + W, and "Closed" + W becomes "Open" + W. The first five characters are kept.
    var stateAndWidth = key.Substring(5);
    var doorKey = key.Substring(0, 5);
    var stateKey = string.Empty;
    var widthKey = string.Empty;
    if (stateAndWidth.Contains("Open")) {
      stateKey = "Closed";
      widthKey = stateAndWidth.Substring(4);
    } else {
      stateKey = "Open";
      widthKey = stateAndWidth.Substring(6);
    }
    return doorKey + stateKey + widthKey;
  }
}
