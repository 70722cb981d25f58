// Stand-in for the Unity engine, not the engine: a small axis-aligned 2D physics.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  /// <summary>
  /// Imitates Unity's 2D physics with axis-aligned shapes. Each Simulate step applies gravity to
  /// each active non-kinematic body and sweeps that body's non-trigger colliders along x, then y,
  /// against the other solid colliders. The body stops flush, and the blocked velocity component is
  /// set to zero. Touching pairs are then compared with the previous step's pairs to send trigger
  /// and collision messages. Rotated boxes count as their bounding boxes, and one-way platforms
  /// block only from their up side.
  /// </summary>
  public enum RigidbodyConstraints2D {
    None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7
  }

  public struct LayerMask {
    int m_Mask;

    // Kept across EngineLoop.Reset so a name always gives the same index.
    static readonly Dictionary<string, int> names = new Dictionary<string, int>() {
      { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
    };

    public int value {
      get => m_Mask;
      set => m_Mask = value;
    }

    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

    // A new name gets the next free index from 8.
    public static int NameToLayer(string layerName) {
      // Unknown names get a new layer index from 8 in this stub, while Unity's NameToLayer returns
      // -1 for a name not defined in its settings.
      if (!names.TryGetValue(layerName, out int i)) {
        i = 8;
        while (names.ContainsValue(i)) i++;
        if (i > 31) return -1;
        names[layerName] = i;
      }
      return i;
    }

  }

  // A collider's world shape: an axis-aligned box, or a circle (min/max bound it).
  internal struct Shape {
    public bool circle;
    public Vector2 min, max, center;
    public float radius;

    public static Shape Box(Vector2 min, Vector2 max) =>
      new Shape { min = min, max = max, center = (min + max) * 0.5f };

    public static Shape Circle(Vector2 c, float r) =>
      new Shape { circle = true, center = c, radius = r, min = new Vector2(c.x - r, c.y - r), max = new Vector2(c.x + r, c.y + r) };

    public Shape Moved(Vector2 d) {
      Shape s = this;
      s.min += d; s.max += d; s.center += d;
      return s;
    }

    // Distance from p to the shape's outline (0 inside a box; circles measure to the centre).
    public float BoxDistance(Vector2 p) {
      float dx = Math.Max(Math.Max(min.x - p.x, 0), p.x - max.x);
      float dy = Math.Max(Math.Max(min.y - p.y, 0), p.y - max.y);
      return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    // Shared area deeper than eps.
    public bool Overlaps(Shape o, float eps) {
      if (circle && o.circle) return Vector2.Distance(center, o.center) < radius + o.radius - eps;
      if (circle) return o.BoxDistance(center) < radius - eps;
      if (o.circle) return BoxDistance(o.center) < o.radius - eps;
      return Math.Min(max.x, o.max.x) - Math.Max(min.x, o.min.x) > eps &&
             Math.Min(max.y, o.max.y) - Math.Max(min.y, o.min.y) > eps;
    }

    // Strictly inside, deeper than eps.
    public bool Inside(Vector2 p, float eps) {
      if (circle) return Vector2.Distance(center, p) < radius - eps;
      return p.x > min.x + eps && p.x < max.x - eps && p.y > min.y + eps && p.y < max.y - eps;
    }

    // Overlapping, or a gap of at most eps on one axis while overlapping on the other.
    public bool Touches(Shape o, float eps) {
      if (circle && o.circle) return Vector2.Distance(center, o.center) <= radius + o.radius + eps;
      if (circle) return o.BoxDistance(center) <= radius + eps;
      if (o.circle) return BoxDistance(o.center) <= o.radius + eps;
      float gx = Math.Max(min.x - o.max.x, o.min.x - max.x);
      float gy = Math.Max(min.y - o.max.y, o.min.y - max.y);
      return Math.Max(gx, gy) <= eps && Math.Min(gx, gy) < -eps;
    }
  }

  public class Collider2D : Behaviour {
    public bool isTrigger { get; set; }
    public bool usedByEffector { get; set; }
    public Vector2 offset { get; set; }

    // The Rigidbody2D on this object or the nearest one above it.
    public Rigidbody2D attachedRigidbody {
      get {
        for (Transform t = transform; t is not null; t = t.m_parent) {
          Rigidbody2D rb = t.m_gameObject.GetComponent<Rigidbody2D>();
          if (rb is not null) return rb;
        }
        return null;
      }
    }

    public Bounds bounds {
      get {
        Shape s = GetShape();
        return new Bounds(new Vector3(s.center.x, s.center.y, 0), new Vector3(s.max.x - s.min.x, s.max.y - s.min.y, 0));
      }
    }

    internal bool Counts => !destroyed && enabled && m_gameObject.activeInHierarchy;

    internal virtual Shape GetShape() => Shape.Box(transform.position, transform.position);
  }

  public class BoxCollider2D : Collider2D {
    public Vector2 size { get; set; } = Vector2.one;

    // The world-space axis-aligned box around the turned, scaled corners.
    internal override Shape GetShape() {
      Affine m = transform.WorldMatrix;
      Vector2 h = size * 0.5f;
      Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
      for (int i = 0; i < 4; i++) {
        Vector3 p = m.Point(new Vector3(offset.x + ((i & 1) == 0 ? -h.x : h.x), offset.y + ((i & 2) == 0 ? -h.y : h.y), 0));
        min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
        max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
      }
      return Shape.Box(min, max);
    }
  }

  public class CircleCollider2D : Collider2D {
    public float radius { get; set; } = 0.5f;

    internal override Shape GetShape() {
      Affine m = transform.WorldMatrix;
      Vector3 s = m.ColumnLengths;
      return Shape.Circle(m.Point(offset), radius * Math.Max(s.x, s.y));
    }
  }

  public class Rigidbody2D : Component {
    public Vector2 velocity { get; set; }
    public float gravityScale { get; set; } = 1f;
    public bool isKinematic { get; set; }
    public RigidbodyConstraints2D constraints { get; set; }

    public Vector2 position {
      get => transform.position;
      set => transform.position = new Vector3(value.x, value.y, transform.position.z);
    }
  }

  public abstract class Effector2D : Behaviour {
    public bool useColliderMask { get; set; } = true;
    public int colliderMask { get; set; } = -1;
  }

  // One-way platform: the collider on this object stops bodies of colliderMask layers that
  // come at it against its up direction from outside.
  public class PlatformEffector2D : Effector2D {
  }

  public class Collision2D {
    public Collider2D collider { get; internal set; }
    public GameObject gameObject => collider?.gameObject;
  }

  public struct RaycastHit2D {
    public Collider2D collider { get; internal set; }
    public float distance { get; internal set; }
    public Vector2 point { get; internal set; }
  }

  public static class Physics2D {
    const float Eps = 1e-3f;
    static readonly Vector2 defaultGravity = new Vector2(0, -9.81f);
    static readonly int[] ignored = new int[32];
    static Dictionary<(Rigidbody2D, Collider2D), bool> contacts = new Dictionary<(Rigidbody2D, Collider2D), bool>();

    public static Vector2 gravity { get; set; } = defaultGravity;
    public static bool autoSimulation { get; set; } = true;
    public static bool queriesStartInColliders { get; set; } = true;

    internal static void ResetState() {
      Array.Clear(ignored);
      gravity = defaultGravity;
      autoSimulation = true;
      queriesStartInColliders = true;
      contacts.Clear();
    }

    public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
      if (ignore) {
        ignored[layer1] |= 1 << layer2;
        ignored[layer2] |= 1 << layer1;
      } else {
        ignored[layer1] &= ~(1 << layer2);
        ignored[layer2] &= ~(1 << layer1);
      }
    }

    public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignored[layer1] & (1 << layer2)) != 0;

    static bool InMask(int layer, int mask) => (mask & (1 << layer)) != 0;

    // Nearest collider along the ray; distance 0 when the origin is inside or on the edge.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -1) {
      Vector2 d = direction.normalized;
      RaycastHit2D best = new RaycastHit2D();
      float bestT = float.PositiveInfinity;
      foreach (Collider2D c in EngineLoop.colliders) {
        if (!InMask(c.m_gameObject.layer, layerMask) || !c.Counts) continue;
        Shape s = c.GetShape();
        // With queriesStartInColliders off, a collider the ray starts inside (not on its edge) is missed.
        if (!queriesStartInColliders && s.Inside(origin, Eps)) continue;
        if (Ray(origin, d, s, out float t) && t <= distance && t < bestT) {
          bestT = t;
          best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t };
        }
      }
      return best;
    }

    static bool Ray(Vector2 o, Vector2 d, Shape s, out float t) {
      t = 0;
      if (s.circle) {
        Vector2 m = o - s.center;
        float c = m.sqrMagnitude - s.radius * s.radius;
        if (c <= 0) return true;
        float b = m.x * d.x + m.y * d.y;
        float disc = b * b - c;
        if (b > 0 || disc < 0) return false;
        t = -b - (float)Math.Sqrt(disc);
        return true;
      }
      if (o.x >= s.min.x && o.x <= s.max.x && o.y >= s.min.y && o.y <= s.max.y) return true;
      float t0 = 0, t1 = float.PositiveInfinity;
      if (!Slab(o.x, d.x, s.min.x, s.max.x, ref t0, ref t1) || !Slab(o.y, d.y, s.min.y, s.max.y, ref t0, ref t1)) {
        return false;
      }
      t = t0;
      return true;
    }

    static bool Slab(float o, float d, float min, float max, ref float t0, ref float t1) {
      if (Math.Abs(d) < 1e-12f) return o >= min && o <= max;
      float a = (min - o) / d, b = (max - o) / d;
      if (a > b) (a, b) = (b, a);
      t0 = Math.Max(t0, a);
      t1 = Math.Min(t1, b);
      return t0 <= t1;
    }

    public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = -1) {
      Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
      Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
      return Overlap(Shape.Box(min, max), layerMask);
    }

    public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
      Overlap(Shape.Circle(point, radius), layerMask);

    static Collider2D[] Overlap(Shape area, int layerMask) {
      List<Collider2D> found = new List<Collider2D>();
      foreach (Collider2D c in EngineLoop.colliders) {
        if (InMask(c.m_gameObject.layer, layerMask) && c.Counts && c.GetShape().Overlaps(area, Eps)) found.Add(c);
      }
      return found.ToArray();
    }

    // The colliders a body carries: on its object and on children without a body of their own.
    static List<Collider2D> Own(Rigidbody2D rb) {
      List<Collider2D> own = new List<Collider2D>();
      AddOwn(rb.m_gameObject, own, true);
      return own;
    }

    static void AddOwn(GameObject go, List<Collider2D> own, bool root) {
      if (!root && go.GetComponent<Rigidbody2D>() is not null) return;
      foreach (Component c in go.components) {
        if (c is Collider2D col && col.Counts) own.Add(col);
      }
      foreach (Transform child in go.transform.children) AddOwn(child.m_gameObject, own, false);
    }

    // The axis an effector's up points along, in world space.
    static Vector2 UpAxis(Effector2D e) {
      Vector3 up = e.transform.up;
      return Math.Abs(up.x) > Math.Abs(up.y) ? new Vector2(Math.Sign(up.x), 0) : new Vector2(0, Math.Sign(up.y));
    }

    static Effector2D OneWay(Collider2D c) {
      // The effector acts here whether or not the collider's usedByEffector is set; Unity applies
      // a PlatformEffector2D only to colliders with usedByEffector on.
      Effector2D e = c.m_gameObject.GetComponent<PlatformEffector2D>();
      return e is not null && e.enabled ? e : null;
    }

    // The effector stops this layer (colliderMask), or the collider is not one-way.
    static bool EffectorMeets(Effector2D e, int layer) => e is null || !e.useColliderMask || InMask(layer, e.colliderMask);

    // True when box b is fully on the up side of obstacle o (within Eps).
    static bool OnUpSide(Vector2 up, Shape b, Shape o) =>
      up.y > 0 ? b.min.y >= o.max.y - Eps : up.y < 0 ? b.max.y <= o.min.y + Eps :
      up.x > 0 ? b.min.x >= o.max.x - Eps : b.max.x <= o.min.x + Eps;

    struct Obstacle {
      public Shape shape;
      public Vector2 up;
      public bool oneWay;
    }

    // One physics step: gravity, moves stopped flush by solid colliders (x then y), then contacts.
    public static bool Simulate(float step) {
      foreach (Rigidbody2D rb in EngineLoop.bodies.ToArray()) {
        if (rb.destroyed || !rb.m_gameObject.activeInHierarchy) continue;
        Vector2 v = rb.velocity;
        if (!rb.isKinematic) v += gravity * rb.gravityScale * step;
        if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
        if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
        Vector2 move = v * step;
        if (!rb.isKinematic) {
          move = Sweep(rb, move, ref v);
        }
        rb.velocity = v;
        if (move.x != 0 || move.y != 0) {
          Vector3 p = rb.transform.position;
          rb.transform.position = new Vector3(p.x + move.x, p.y + move.y, p.z);
        }
      }
      Contacts();
      // Simulate always reports true here; Unity returns false when the step did not run, as
      // during a physics callback.
      return true;
    }

    static Vector2 Sweep(Rigidbody2D rb, Vector2 move, ref Vector2 v) {
      List<Shape> boxes = new List<Shape>();
      List<Collider2D> own = Own(rb);
      foreach (Collider2D c in own) {
        if (c.isTrigger) continue;
        Shape s = c.GetShape();
        boxes.Add(Shape.Box(s.min, s.max));
      }
      if (boxes.Count == 0) return move;
      int layer = rb.m_gameObject.layer;
      List<Obstacle> obstacles = new List<Obstacle>();
      foreach (Collider2D c in EngineLoop.colliders) {
        if (c.isTrigger || !c.Counts || GetIgnoreLayerCollision(layer, c.m_gameObject.layer) || own.Contains(c)) continue;
        Effector2D e = OneWay(c);
        if (!EffectorMeets(e, layer)) continue;
        obstacles.Add(new Obstacle { shape = c.GetShape(), oneWay = e is not null, up = e is null ? Vector2.zero : UpAxis(e) });
      }
      float dx = Axis(boxes, obstacles, move.x, true);
      if (dx != move.x) v.x = 0;
      for (int i = 0; i < boxes.Count; i++) boxes[i] = boxes[i].Moved(new Vector2(dx, 0));
      float dy = Axis(boxes, obstacles, move.y, false);
      if (dy != move.y) v.y = 0;
      return new Vector2(dx, dy);
    }

    // The move along one axis, cut short at the first solid face ahead.
    static float Axis(List<Shape> boxes, List<Obstacle> obstacles, float d, bool x) {
      if (d == 0) return 0;
      float result = d;
      foreach (Obstacle o in obstacles) {
        Shape s = o.shape;
        if (o.oneWay && (x ? o.up.x : o.up.y) * d >= 0) continue;
        foreach (Shape b in boxes) {
          float side = x ? Math.Min(b.max.y, s.max.y) - Math.Max(b.min.y, s.min.y)
                         : Math.Min(b.max.x, s.max.x) - Math.Max(b.min.x, s.min.x);
          if (side <= Eps) continue;
          float bMin = x ? b.min.x : b.min.y, bMax = x ? b.max.x : b.max.y;
          float sMin = x ? s.min.x : s.min.y, sMax = x ? s.max.x : s.max.y;
          if (d > 0 && bMax <= sMin + Eps) result = Math.Min(result, sMin - bMax);
          else if (d < 0 && bMin >= sMax - Eps) result = Math.Max(result, sMax - bMin);
        }
      }
      return d > 0 ? (result < d ? result : d) : (result > d ? result : d);
    }

    // Trigger and collision messages to each body, one per other collider that its colliders meet.
    static void Contacts() {
      List<(Collider2D col, Shape shape, Rigidbody2D body)> all = new List<(Collider2D, Shape, Rigidbody2D)>();
      foreach (Collider2D c in EngineLoop.colliders) {
        if (c.Counts) all.Add((c, c.GetShape(), c.attachedRigidbody));
      }
      Dictionary<(Rigidbody2D, Collider2D), bool> now = new Dictionary<(Rigidbody2D, Collider2D), bool>();
      List<(GameObject, string, object)> messages = new List<(GameObject, string, object)>();
      foreach (Rigidbody2D rb in EngineLoop.bodies.ToArray()) {
        if (rb.destroyed || !rb.m_gameObject.activeInHierarchy) continue;
        List<Collider2D> own = Own(rb);
        foreach (Collider2D mine in own) {
          Shape ms = mine.GetShape();
          int ml = mine.m_gameObject.layer;
          foreach ((Collider2D other, Shape os, Rigidbody2D ob) in all) {
            if (own.Contains(other) || now.ContainsKey((rb, other)) || GetIgnoreLayerCollision(ml, other.m_gameObject.layer)) continue;
            bool trigger = mine.isTrigger || other.isTrigger;
            if (trigger) {
              if (!ms.Overlaps(os, Eps)) continue;
            } else {
              if (rb.isKinematic && (ob is null || ob.isKinematic)) continue;
              Effector2D e = OneWay(other);
              if (e is not null && (!EffectorMeets(e, rb.m_gameObject.layer) || !OnUpSide(UpAxis(e), ms, os))) continue;
              if (!ms.Touches(os, Eps)) continue;
            }
            var key = (rb, other);
            now[key] = trigger;
            bool was = contacts.ContainsKey(key);
            if (trigger) {
              messages.Add((rb.m_gameObject, was ? "OnTriggerStay2D" : "OnTriggerEnter2D", other));
            } else if (!was) {
              messages.Add((rb.m_gameObject, "OnCollisionEnter2D", new Collision2D { collider = other }));
            }
          }
        }
      }
      List<(GameObject, string, object)> exits = new List<(GameObject, string, object)>();
      foreach (KeyValuePair<(Rigidbody2D, Collider2D), bool> kv in contacts) {
        Rigidbody2D rb = kv.Key.Item1;
        if (kv.Value && !now.ContainsKey(kv.Key) && !rb.destroyed && rb.m_gameObject.activeInHierarchy) {
          exits.Add((rb.m_gameObject, "OnTriggerExit2D", kv.Key.Item2));
        }
      }
      contacts = now;
      foreach ((GameObject go, string name, object arg) in exits) EngineLoop.SendToObject(go, name, arg);
      foreach ((GameObject go, string name, object arg) in messages) EngineLoop.SendToObject(go, name, arg);
    }
  }
}
