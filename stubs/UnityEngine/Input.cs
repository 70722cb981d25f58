// Stand-in for the Unity engine, not the engine: input the host or a test sets.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public enum KeyCode {
    None = 0, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275,
    LeftArrow = 276, Joystick1Button4 = 354, Joystick1Button5 = 355, Joystick1Button6 = 356,
    Joystick1Button7 = 357
  }

  public static class Input {
    static HashSet<KeyCode> held = new HashSet<KeyCode>();
    static Vector3 mouse;
    static bool mouseDown;

    // What is held from now on (replaces the held set).
    public static void SetHeld(params KeyCode[] keys) => held = new HashSet<KeyCode>(keys);

    public static void SetMouse(Vector3 position, bool down) {
      mouse = position;
      mouseDown = down;
    }

    public static Vector3 mousePosition => mouse;

    public static bool GetKey(KeyCode key) => held.Contains(key);

    /// <summary>
    /// Only the arrow keys feed these axes here; Unity's default axes also read A/D, W/S and
    /// joysticks.
    /// </summary>
    public static float GetAxisRaw(string axisName) {
      switch (axisName) {
        case "Horizontal": return (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0);
        case "Vertical": return (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0);
        default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
      }
    }

    public static bool GetMouseButton(int button) => button == 0 && mouseDown;

    internal static void Reset() {
      held = new HashSet<KeyCode>();
      mouse = Vector3.zero;
      mouseDown = false;
    }
  }
}
