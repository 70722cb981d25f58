using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A switch the player flips by touching it: it toggles its setting, the doors and portals
/// connected to it, and the space groups at connected cells.
/// </summary>
public class Switch : Tile {
  public bool defaultOn;

  public Switch(string id, Pos p, Chunk chunk) : base(id, p, "entity", chunk) {
    // GetSprite has set the world from the prefab; the id ends in On or Off.
    defaultOn = id.EndsWith("On");
    collider = gameObject.GetComponent<BoxCollider2D>();
    collider.isTrigger = true;
    map.colliderTileLookup[collider] = this;
    map.AddColliderEnter(collider, Hit);
    anim = map.AddAnim(renderer, Lib.inst.switchScenes, StateScene(), false, 0, true);
  }

  /// <summary>
  /// The name's default look, inverted while the switch's setting is on.
  /// </summary>
  public string StateScene() {
    bool on = defaultOn != map.GetSwitchSetting(this);
    return (on ? "on" : "off") + world;
  }

  public void Hit(Collider2D c) {
    map.ToggleSwitch(this);
    anim.SetScene(StateScene());
    SoundManager.QueueSound("switch");

    if (!chunk.conn.ContainsKey(chunkPos)) {
      return;
    }
    List<Chunk.SpaceGroup> toggled = new List<Chunk.SpaceGroup>();
    List<Pos> targets = chunk.conn[chunkPos];
    for (int i = 0; i < targets.Count; i++) {
      Tile t;
      if (chunk.tileLookup.TryGetValue(targets[i], out t) && t is Actor) {
        ((Actor)t).SwitchToggle();
      }
      Chunk.SpaceGroup group;
      if (chunk.spaceGroupLookup.TryGetValue(targets[i], out group) && !toggled.Contains(group)) {
        toggled.Add(group);
        group.Toggle();
      }
    }
  }

  public override void Reset() {
    // Map.Reset has cleared the settings, so this is the default look.
    anim.SetScene(StateScene());
  }

  public override void Kill(bool pool = true) {
    // A prefab instance: destroyed rather than pooled.
    base.Kill(false);
  }
}
