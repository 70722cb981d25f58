using System.Collections.Generic;
using UnityEngine;

namespace GAF.Collections {
  /// <summary>
  /// Pools of plain GameObjects: sprites, box and circle colliders, and one-way platforms (a
  /// PlatformEffector2D with its BoxCollider2D). A pooled object is inactive, at the scene root
  /// and reset.
  /// </summary>
  public static class Recycler {
    static Stack<SpriteRenderer> sprites = new Stack<SpriteRenderer>();
    static Stack<BoxCollider2D> boxes = new Stack<BoxCollider2D>();
    static Stack<CircleCollider2D> circles = new Stack<CircleCollider2D>();
    static Stack<Effector2D> effectors = new Stack<Effector2D>();
    // Every object the Recycler made, and those now in a pool.
    static HashSet<GameObject> made = new HashSet<GameObject>();
    static HashSet<GameObject> pooled = new HashSet<GameObject>();
    static int pruneAt = 1024;
    // The scene the objects belong to: a new Lib means a new scene, and the old objects are gone.
    static Lib scene;

    public static SpriteRenderer Get(Vector3 localPos, Sprite sprite, string sortingLayer, string name, Transform parent = null) {
      SpriteRenderer r = Take(sprites);
      if (r == null) {
        r = Make("sprite").AddComponent<SpriteRenderer>();
      }
      r.sprite = sprite;
      r.sortingLayerName = sortingLayer;
      Place(r.gameObject, localPos, name ?? "sprite", parent, 0);
      return r;
    }

    public static CircleCollider2D Get(Vector3 localPos, float radius, Vector2 offset, string name, Transform parent, int layer) {
      CircleCollider2D c = Take(circles);
      if (c == null) {
        c = Make("circle").AddComponent<CircleCollider2D>();
      }
      c.radius = radius;
      c.offset = offset;
      Place(c.gameObject, localPos, name ?? "circle", parent, layer);
      return c;
    }

    public static BoxCollider2D Get(Vector3 localPos, Vector2 size, Vector2 offset, string name, Transform parent, int layer) {
      BoxCollider2D c = Take(boxes);
      if (c == null) {
        c = Make("box").AddComponent<BoxCollider2D>();
      }
      c.size = size;
      c.offset = offset;
      Place(c.gameObject, localPos, name ?? "box", parent, layer);
      return c;
    }

    /// <summary>
    /// A one-way platform: its box stops the layers in colliderMask from one side only.
    /// </summary>
    public static Effector2D Get(Vector3 localPos, Vector2 size, Vector2 offset, int colliderMask, string name, Transform parent, int layer) {
      Effector2D e = Take(effectors);
      if (e == null) {
        GameObject o = Make("effector");
        BoxCollider2D box = o.AddComponent<BoxCollider2D>();
        box.usedByEffector = true;
        e = o.AddComponent<PlatformEffector2D>();
        e.useColliderMask = true;
      }
      BoxCollider2D c = e.gameObject.GetComponent<BoxCollider2D>();
      c.size = size;
      c.offset = offset;
      e.colliderMask = colliderMask;
      Place(e.gameObject, localPos, name ?? "effector", parent, layer);
      return e;
    }

    /// <summary>
    /// Back to its pool. t: the Recycler objects still under t go back too. A second Put of an
    /// object already pooled is ignored, safe or not, so no pool holds an object twice.
    /// </summary>
    public static void Put(SpriteRenderer r, Transform t = null, bool safe = false) {
      if (r != null && Release(r.gameObject)) {
        r.sprite = null;
        r.color = Color.white;
        r.flipX = false;
        r.flipY = false;
        r.sortingOrder = 0;
        r.enabled = true;
        sprites.Push(r);
      }
      if (t != null) {
        PutChildren(t);
      }
    }

    public static void Put(Collider2D c, Transform t = null, bool safe = false) {
      if (c == null) {
        return;
      }
      Effector2D e = c.gameObject.GetComponent<Effector2D>();
      if (e != null) {
        Put(e);
      } else if (Release(c.gameObject)) {
        ResetCollider(c);
        if (c is BoxCollider2D) {
          boxes.Push((BoxCollider2D)c);
        } else if (c is CircleCollider2D) {
          circles.Push((CircleCollider2D)c);
        }
      }
      if (t != null) {
        PutChildren(t);
      }
    }

    public static void Put(Effector2D e) {
      if (e == null || !Release(e.gameObject)) {
        return;
      }
      ResetCollider(e.gameObject.GetComponent<BoxCollider2D>());
      effectors.Push(e);
    }

    static GameObject Make(string name) {
      // Forget objects destroyed with their parents.
      if (made.Count >= pruneAt) {
        made.RemoveWhere(g => g == null);
        pruneAt = made.Count * 2 + 1024;
      }
      GameObject o = new GameObject(name);
      made.Add(o);
      return o;
    }

    // Pops the next pooled object that still exists.
    static T Take<T>(Stack<T> pool) where T : Component {
      if (scene != Lib.inst) {
        scene = Lib.inst;
        sprites.Clear();
        boxes.Clear();
        circles.Clear();
        effectors.Clear();
        made.Clear();
        pooled.Clear();
      }
      while (pool.Count > 0) {
        T c = pool.Pop();
        pooled.Remove(c.gameObject);
        if (c != null) {
          return c;
        }
      }
      return null;
    }

    static void Place(GameObject o, Vector3 localPos, string name, Transform parent, int layer) {
      o.name = name;
      o.layer = layer;
      o.transform.SetParent(parent, false);
      o.transform.localPosition = localPos;
      o.SetActive(true);
    }

    // Deactivates, detaches and resets the transform; false when o is not a Recycler object or is
    // already pooled.
    static bool Release(GameObject o) {
      if (!made.Contains(o) || pooled.Contains(o)) {
        return false;
      }
      pooled.Add(o);
      o.SetActive(false);
      o.transform.parent = null;
      o.transform.localPosition = Vector3.zero;
      o.transform.localRotation = Quaternion.identity;
      o.transform.localScale = Vector3.one;
      o.layer = 0;
      return true;
    }

    static void ResetCollider(Collider2D c) {
      c.enabled = true;
      c.isTrigger = false;
      c.offset = Vector2.zero;
    }

    // Pools the Recycler objects under t.
    static void PutChildren(Transform t) {
      for (int i = t.childCount - 1; i >= 0; i--) {
        GameObject o = t.GetChild(i).gameObject;
        if (!made.Contains(o)) {
          continue;
        }
        Effector2D e = o.GetComponent<Effector2D>();
        SpriteRenderer r = o.GetComponent<SpriteRenderer>();
        if (e != null) {
          Put(e);
          PutChildren(o.transform);
        } else if (r != null) {
          Put(r, o.transform);
        } else {
          Put(o.GetComponent<Collider2D>(), o.transform);
        }
      }
    }
  }
}
