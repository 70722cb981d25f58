using UnityEngine;

/// <summary>
/// A tile that acts every frame: map.actors entries get Main() once per frame from the game loop.
/// </summary>
public class Actor : Tile {
  public Dir facing;
  public Rigidbody2D body;
  // How near (in x) a one-way ledge facing the way of travel must be to count as a bump.
  public float bumpEffectorDist = 8f;

  public Actor(string id, Pos p, Chunk chunk) : base(id, p, "entity", chunk) {
    facing = flippedX ? Dir.LEFT : Dir.RIGHT;
  }

  public virtual void Main() {
    // Implement in sub classes.
  }

  public virtual void SwitchToggle(bool animate = true) {
    // Implement in sub classes.
  }

  public virtual void AddRigidBody() {
    body = gameObject.GetComponent<Rigidbody2D>();
    if (body == null) {
      body = gameObject.AddComponent<Rigidbody2D>();
    }
  }

  /// <summary>
  /// True for a solid collider that stops this actor sideways. A one-way ledge only counts when it
  /// faces the way of travel and is within bumpEffectorDist in x.
  /// </summary>
  public bool IsBumpCollision(Collider2D c) {
    if (c == null || c.isTrigger || c == collider || c.gameObject == gameObject) {
      return false;
    }
    if (body != null && c.attachedRigidbody == body) {
      return false;
    }

    Tile t;
    if (map.colliderTileLookup.TryGetValue(c, out t) && t.effector != null) {
      return t.effectorDir == FLIP_DIR[facing] &&
        Mathf.Abs(t.transform.position.x - transform.position.x) <= bumpEffectorDist;
    }
    return true;
  }

  public override void Kill(bool pool = true) {
    map.actors.Remove(this);
    base.Kill(pool);
  }
}
