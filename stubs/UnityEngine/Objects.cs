// Stand-in for the Unity engine, not the engine: objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine {
  /// <summary>
  /// Imitates Unity objects, GameObjects, components and transforms: destroyed objects compare
  /// equal to null, each GameObject keeps its components in a list with its Transform in it from
  /// construction, and transforms cache a world matrix that is marked dirty down the hierarchy.
  /// Instantiate deep-copies a hierarchy by reflection and registers the copies with EngineLoop.
  /// </summary>
  public class Object {
    internal string m_name = "";
    internal bool destroyed;

    public virtual string name {
      get => m_name;
      set => m_name = value;
    }

    public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original);

    // Queued: the object goes at the end of the frame.
    public static void Destroy(Object obj) => EngineLoop.QueueDestroy(obj);

    // Like Unity, a destroyed object compares equal to null.
    static bool IsNull(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) {
      bool an = IsNull(a), bn = IsNull(b);
      if (an || bn) return an && bn;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    /// <summary>
    /// Equals here is plain reference identity, so a destroyed object does not equal null through
    /// Equals even though == says it does; Unity's Equals treats a destroyed object as equal to
    /// null.
    /// </summary>
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => base.GetHashCode();
    public override string ToString() => name + " (" + GetType().FullName + ")";
  }

  public sealed class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool m_active = true;
    public int layer;

    public Transform transform { get; private set; }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) {
      m_name = name;
      transform = new Transform();
      transform.m_gameObject = this;
      components.Add(transform);
    }

    public bool activeSelf => m_active;

    public bool activeInHierarchy {
      get {
        for (Transform t = transform; t is not null; t = t.m_parent) {
          if (!t.m_gameObject.m_active) return false;
        }
        return true;
      }
    }

    public void SetActive(bool value) {
      if (m_active == value) return;
      m_active = value;
      if (value) EngineLoop.Wake(this);
    }

    public T GetComponent<T>() {
      foreach (Component c in components) {
        if (c is T t) return t;
      }
      return default;
    }

    public T[] GetComponents<T>() {
      List<T> list = new List<T>();
      foreach (Component c in components) {
        if (c is T t) list.Add(t);
      }
      return list.ToArray();
    }

    // Self first, then the children depth first; only objects active in the hierarchy.
    public T GetComponentInChildren<T>() {
      if (!activeInHierarchy) return default;
      T found = GetComponent<T>();
      if (found != null) return found;
      foreach (Transform child in transform.children) {
        found = child.m_gameObject.GetComponentInChildren<T>();
        if (found != null) return found;
      }
      return default;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type) {
      if (typeof(Transform).IsAssignableFrom(type)) {
        if (type == typeof(RectTransform)) UseRectTransform();
        return transform;
      }
      Component c = (Component)Activator.CreateInstance(type, true);
      Attach(c);
      if (c is Image) UseRectTransform();
      EngineLoop.Register(c);
      if (c is MonoBehaviour b && activeInHierarchy) EngineLoop.Awake(b);
      return c;
    }

    internal void Attach(Component c) {
      c.m_gameObject = this;
      components.Add(c);
    }

    // UI objects carry a RectTransform in place of the plain Transform.
    internal void UseRectTransform() {
      if (transform is RectTransform) return;
      Transform old = transform;
      RectTransform rt = new RectTransform();
      rt.m_gameObject = this;
      rt.localPosition = old.localPosition;
      rt.localRotation = old.localRotation;
      rt.localScale = old.localScale;
      rt.m_parent = old.m_parent;
      if (old.m_parent is not null) {
        List<Transform> siblings = old.m_parent.children;
        siblings[siblings.IndexOf(old)] = rt;
      }
      rt.children.AddRange(old.children);
      foreach (Transform child in rt.children) child.m_parent = rt;
      rt.Invalidate();
      components[components.IndexOf(old)] = rt;
      transform = rt;
      old.destroyed = true;
    }
  }

  public class Component : Object {
    internal GameObject m_gameObject;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject.transform;

    public override string name {
      get => m_gameObject.name;
      set => m_gameObject.name = value;
    }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
  }

  public class Behaviour : Component {
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken;
    internal bool started;
  }

  public class Transform : Component {
    internal Transform m_parent;
    internal readonly List<Transform> children = new List<Transform>();

    Vector3 m_localPosition = Vector3.zero;
    Quaternion m_localRotation = Quaternion.identity;
    Vector3 m_localScale = Vector3.one;
    // The world matrix is kept until this transform or one above it changes.
    Affine world;
    bool dirty = true;

    public Vector3 localPosition {
      get => m_localPosition;
      set { m_localPosition = value; Dirty(); }
    }
    public Quaternion localRotation {
      get => m_localRotation;
      set { m_localRotation = value; Dirty(); }
    }
    public Vector3 localScale {
      get => m_localScale;
      set { m_localScale = value; Dirty(); }
    }

    // Marks this and everything below it, even when already dirty.
    internal void Invalidate() {
      dirty = false;
      Dirty();
    }

    // A dirty transform has only dirty transforms below it.
    void Dirty() {
      if (dirty) return;
      dirty = true;
      foreach (Transform child in children) child.Dirty();
    }

    internal Affine WorldMatrix {
      get {
        if (dirty) {
          Affine local = Affine.TRS(m_localPosition, m_localRotation, m_localScale);
          world = m_parent is null ? local : m_parent.WorldMatrix * local;
          dirty = false;
        }
        return world;
      }
    }

    public Vector3 position {
      get => m_parent is null ? localPosition : m_parent.WorldMatrix.Point(localPosition);
      set => localPosition = m_parent is null ? value : m_parent.WorldMatrix.Inverse().Point(value);
    }

    public Quaternion rotation {
      get => m_parent is null ? localRotation : m_parent.rotation * localRotation;
      set => localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }

    public Vector3 up => rotation * Vector3.up;

    // Setting the parent keeps the world position, rotation and scale, as in Unity.
    public Transform parent {
      get => m_parent;
      set => SetParent(value, true);
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform p, bool worldPositionStays = true) {
      if (p is not null && p.destroyed) p = null;
      if (ReferenceEquals(p, m_parent)) return;
      Affine world = WorldMatrix;
      Quaternion worldRot = rotation;
      m_parent?.children.Remove(this);
      m_parent = p;
      p?.children.Add(this);
      Dirty();
      if (worldPositionStays) {
        Affine local = p is null ? world : p.WorldMatrix.Inverse() * world;
        localPosition = local.t;
        localRotation = p is null ? worldRot : Quaternion.Inverse(p.rotation) * worldRot;
        Affine unturned = Affine.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one) * local;
        localScale = new Vector3(Snap(unturned.m00), Snap(unturned.m11), Snap(unturned.m22));
      }
      EngineLoop.Wake(m_gameObject);
    }

    static float Snap(float f) {
      float r = (float)Math.Round(f);
      return Math.Abs(f - r) < 1e-5f ? r : f;
    }
  }

  // Instantiate: a deep copy of a GameObject with its children and components.
  internal static class Cloner {
    public static T Clone<T>(T original) where T : Object {
      if (original is GameObject go) {
        return (T)(Object)CloneObject(go, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
      }
      if (original is Component c) {
        Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        CloneObject(c.m_gameObject, map);
        return (T)map[c];
      }
      // Only GameObjects and components can be cloned in this stub; Unity's Instantiate also
      // copies other objects, such as ScriptableObject assets.
      throw new NotSupportedException("Instantiate of " + original?.GetType().Name);
    }

    static GameObject CloneObject(GameObject root, Dictionary<Object, Object> map) {
      List<(Component, Component)> pairs = new List<(Component, Component)>();
      GameObject copy = Copy(root, null, map, pairs);
      copy.m_name = root.m_name + "(Clone)";
      foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
      foreach ((Component from, Component to) in pairs) EngineLoop.Register(to);
      EngineLoop.Wake(copy);
      return copy;
    }

    static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
      GameObject go = new GameObject(src.m_name);
      go.layer = src.layer;
      go.m_active = src.m_active;
      if (src.transform is RectTransform srcRect) {
        go.UseRectTransform();
        ((RectTransform)go.transform).sizeDelta = srcRect.sizeDelta;
      }
      Transform t = go.transform;
      t.localPosition = src.transform.localPosition;
      t.localRotation = src.transform.localRotation;
      t.localScale = src.transform.localScale;
      if (parent is not null) {
        t.m_parent = parent;
        parent.children.Add(t);
      }
      map[src] = go;
      map[src.transform] = t;
      foreach (Component c in src.components) {
        if (c is Transform || c.destroyed) continue;
        Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
        go.Attach(cc);
        map[c] = cc;
        pairs.Add((c, cc));
      }
      foreach (Transform child in src.transform.children) {
        Copy(child.m_gameObject, t, map, pairs);
      }
      return go;
    }

    // Every instance field below the stand-in's own bookkeeping (Object, Component, MonoBehaviour).
    static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
      const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic |
        System.Reflection.BindingFlags.DeclaredOnly;
      for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
        if (t == typeof(MonoBehaviour)) continue;
        foreach (System.Reflection.FieldInfo f in t.GetFields(flags)) {
          f.SetValue(to, Remap(f.GetValue(from), map));
        }
      }
    }

    // References into the copied hierarchy point at the copy, also inside arrays and lists.
    static object Remap(object v, Dictionary<Object, Object> map) {
      if (v is Object o) {
        return map.TryGetValue(o, out Object m) ? m : o;
      }
      if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType())) {
        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
        for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
        return copy;
      }
      if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)
          && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0])) {
        IList copy = (IList)Activator.CreateInstance(v.GetType());
        foreach (object e in list) copy.Add(Remap(e, map));
        return copy;
      }
      // Other reference values are shared with the original here, including plain class instances
      // and arrays or lists of non-Object elements, while Unity gives the clone its own copies of
      // serialized ones.
      return v;
    }
  }
}
