using UnityEngine;

/// <summary>
/// A floor block of a switchable space group: solid and shown exactly while its group is active.
/// </summary>
public class Space : Tile {
  public Chunk.SpaceGroup group;

  public Space(string id, Pos p, Chunk chunk) : base(id, p, "floor", chunk) {
    SetWorldById();
    AddFloor();
    group = chunk.spaceGroupLookup[chunkPos];
    Register();
  }

  /// <summary>
  /// Joins the group's tile list and takes on its state.
  /// </summary>
  public void Register() {
    group.spaceTiles.Add(this);
    SetShown(group.active);
  }

  public void SetShown(bool shown) {
    collider.enabled = shown;
    renderer.enabled = shown;
    if (renderers != null) {
      renderers.ForEach(r => r.enabled = shown);
    }
  }

  public void Toggle() {
    SetShown(!collider.enabled);
  }

  public override void Reset() {
    // Chunk.SpaceGroup.Reset has emptied the list and restored the group's default.
    Register();
  }

  public override void Kill(bool pool = true) {
    // The pooled collider and renderer may serve another tile next, so the group lets go first.
    group.spaceTiles.Remove(this);
    base.Kill(pool);
  }
}
