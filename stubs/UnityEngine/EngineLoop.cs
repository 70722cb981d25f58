// Stand-in for the Unity engine, not the engine: the frame loop a host drives, and Time.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
  public static class Time {
    /// <summary>
    /// This is a fixed 1/60 here, unlike Unity, where it is the measured length of the last frame.
    /// </summary>
    public static float deltaTime => 1f / 60f;
    public static float fixedDeltaTime => 1f / 60f;
    public static int frameCount { get; internal set; }
  }

  public static class EngineLoop {
    internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
    internal static readonly List<Collider2D> colliders = new List<Collider2D>();
    internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
    internal static readonly List<Camera> cameras = new List<Camera>();
    internal static readonly List<AudioSource> sources = new List<AudioSource>();
    static readonly List<Object> pending = new List<Object>();
    static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
    internal static bool quit;

    // One frame: Start, FixedUpdate, physics and contacts, Update, LateUpdate, queued destroys.
    // Objects made during the frame join from the next one. False once Application.Quit was called.
    public static bool Step() {
      if (quit) return false;
      MonoBehaviour[] snap = behaviours.ToArray();
      foreach (MonoBehaviour b in snap) {
        if (b.awoken && !b.started && Live(b)) {
          b.started = true;
          Send(b, "Start", null);
        }
      }
      // In this stub FixedUpdate runs exactly once per Step, unlike Unity, which runs it zero or
      // more times a frame depending on elapsed time.
      Run(snap, "FixedUpdate");
      if (Physics2D.autoSimulation) Physics2D.Simulate(Time.fixedDeltaTime);
      Run(snap, "Update");
      Run(snap, "LateUpdate");
      foreach (AudioSource s in sources.ToArray()) s.Advance(Time.deltaTime);
      ProcessDestroys();
      Time.frameCount++;
      return !quit;
    }

    // Forgets every object and all engine state except the layer-name table.
    public static void Reset() {
      behaviours.Clear();
      colliders.Clear();
      bodies.Clear();
      cameras.Clear();
      sources.Clear();
      pending.Clear();
      quit = false;
      Time.frameCount = 0;
      Input.Reset();
      Physics2D.ResetState();
    }

    static void Run(MonoBehaviour[] snap, string message) {
      foreach (MonoBehaviour b in snap) {
        if (b.started && Live(b)) Send(b, message, null);
      }
    }

    internal static bool Live(MonoBehaviour b) =>
      !b.destroyed && b.enabled && b.m_gameObject.activeInHierarchy;

    internal static void Register(Component c) {
      switch (c) {
        case MonoBehaviour b: behaviours.Add(b); break;
        case Collider2D col: colliders.Add(col); break;
        case Rigidbody2D rb: bodies.Add(rb); break;
        case Camera cam: cameras.Add(cam); break;
        case AudioSource s: sources.Add(s); break;
      }
    }

    static void Unregister(Component c) {
      switch (c) {
        case MonoBehaviour b: behaviours.Remove(b); break;
        case Collider2D col: colliders.Remove(col); break;
        case Rigidbody2D rb: bodies.Remove(rb); break;
        case Camera cam: cameras.Remove(cam); break;
        case AudioSource s: sources.Remove(s); break;
      }
    }

    internal static void Awake(MonoBehaviour b) {
      if (b.awoken || b.destroyed) return;
      b.awoken = true;
      Send(b, "Awake", null);
    }

    // Awake for behaviours that have become active in the hierarchy.
    internal static void Wake(GameObject go) {
      if (!go.activeInHierarchy) return;
      foreach (Component c in go.components.ToArray()) {
        if (c is MonoBehaviour b) Awake(b);
      }
      foreach (Transform child in go.transform.children.ToArray()) {
        Wake(child.m_gameObject);
      }
    }

    // A message to every live MonoBehaviour on the object.
    internal static void SendToObject(GameObject go, string message, object arg) {
      foreach (Component c in go.components.ToArray()) {
        if (c is MonoBehaviour b && Live(b)) Send(b, message, arg);
      }
    }

    static void Send(MonoBehaviour b, string message, object arg) {
      MethodInfo m = Find(b.GetType(), message);
      if (m == null) return;
      try {
        m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
      } catch (TargetInvocationException e) when (e.InnerException != null) {
        // An exception thrown by a message leaves Step here, unlike Unity, which logs it and goes
        // on with the frame.
        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    // Messages are found by name, private ones too, down the class chain.
    static MethodInfo Find(Type type, string name) {
      if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
        foreach (MethodInfo m in t.GetMethods(flags)) {
          if (m.Name == name && m.GetParameters().Length <= 1) {
            found = m;
            break;
          }
        }
      }
      messages[(type, name)] = found;
      return found;
    }

    internal static void QueueDestroy(Object o) {
      if (o is null || o.destroyed || pending.Contains(o)) return;
      pending.Add(o);
    }

    static void ProcessDestroys() {
      Object[] list = pending.ToArray();
      pending.Clear();
      // Objects are destroyed here without sending OnDisable or OnDestroy, unlike Unity, which
      // calls those messages.
      foreach (Object o in list) {
        if (o.destroyed) continue;
        if (o is GameObject go) {
          go.transform.m_parent?.children.Remove(go.transform);
          go.transform.m_parent = null;
          go.transform.Invalidate();
          DestroyTree(go);
        } else if (o is Component c) {
          // Destroying a Transform is skipped silently in this stub, where Unity logs an error.
          if (c is Transform) continue;
          c.destroyed = true;
          c.m_gameObject?.components.Remove(c);
          Unregister(c);
        } else {
          o.destroyed = true;
        }
      }
    }

    static void DestroyTree(GameObject go) {
      go.destroyed = true;
      foreach (Component c in go.components) {
        c.destroyed = true;
        Unregister(c);
      }
      foreach (Transform child in go.transform.children.ToArray()) {
        DestroyTree(child.m_gameObject);
      }
    }
  }
}
