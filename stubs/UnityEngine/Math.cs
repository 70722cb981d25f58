// Stand-in for the Unity engine, not the engine: the maths types the game's scripts use.
using System;
using System.Globalization;

namespace UnityEngine {
  public struct Vector2 : IEquatable<Vector2> {
    public float x;
    public float y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new Vector2(0, 0);
    public static Vector2 one => new Vector2(1, 1);
    public static Vector2 up => new Vector2(0, 1);
    public static Vector2 down => new Vector2(0, -1);
    public static Vector2 left => new Vector2(-1, 0);
    public static Vector2 right => new Vector2(1, 0);

    public float sqrMagnitude => x * x + y * y;
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public Vector2 normalized {
      get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
    }

    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    // Unity's rule: equal when closer than 1e-5.
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public bool Equals(Vector2 o) => x.Equals(o.x) && y.Equals(o.y);
    public override bool Equals(object o) => o is Vector2 v && Equals(v);
    public override int GetHashCode() => HashCode.Combine(x, y);
    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
  }

  public struct Vector3 : IEquatable<Vector3> {
    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 left => new Vector3(-1, 0, 0);
    public static Vector3 right => new Vector3(1, 0, 0);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized {
      get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
    }

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
      Vector3 d = target - current;
      float m = d.magnitude;
      if (m <= maxDistanceDelta || m == 0f) {
        return target;
      }
      return current + d / m * maxDistanceDelta;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
    public override bool Equals(object o) => o is Vector3 v && Equals(v);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
  }

  // Unity's convention: Euler(x, y, z) turns about z, then x, then y (rotation = Ry * Rx * Rz).
  public struct Quaternion {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion Euler(float x, float y, float z) {
      Quaternion qx = Axis(x, 1, 0, 0), qy = Axis(y, 0, 1, 0), qz = Axis(z, 0, 0, 1);
      return qy * qx * qz;
    }

    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    static Quaternion Axis(float deg, float ax, float ay, float az) {
      double h = deg * Math.PI / 360.0;
      float s = (float)Math.Sin(h);
      return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    public Vector3 eulerAngles {
      get {
        double xx = x * x, yy = y * y, zz = z * z;
        double r00 = 1 - 2 * (yy + zz), r01 = 2 * (x * y - z * w), r02 = 2 * (x * z + y * w);
        double r10 = 2 * (x * y + z * w), r11 = 1 - 2 * (xx + zz), r12 = 2 * (y * z - x * w);
        double r22 = 1 - 2 * (xx + yy);
        double ca = Math.Sqrt(r02 * r02 + r22 * r22), sa = -r12;
        double a = Math.Atan2(sa, ca), b, c;
        if (ca > 1e-6) {
          b = Math.Atan2(r02, r22);
          c = Math.Atan2(r10, r11);
        } else {
          c = 0;
          b = sa > 0 ? Math.Atan2(r01, r00) : Math.Atan2(-r01, r00);
        }
        return new Vector3(Deg(a), Deg(b), Deg(c));
      }
      set { this = Euler(value); }
    }

    // Radians to degrees in [0, 360).
    static float Deg(double r) {
      double d = r * 180.0 / Math.PI % 360.0;
      if (d < 0) d += 360.0;
      if (d > 359.9999) d = 0;
      // Angles are rounded to four decimals here, and values within 0.0001 of 360 become 0, unlike
      // Unity, which returns the float unrounded.
      return (float)Math.Round(d, 4);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      float x2 = q.x * 2, y2 = q.y * 2, z2 = q.z * 2;
      float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
      float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
      float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
      return new Vector3(
        (1 - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
        (xy + wz) * v.x + (1 - (xx + zz)) * v.y + (yz - wx) * v.z,
        (xz - wy) * v.x + (yz + wx) * v.y + (1 - (xx + yy)) * v.z);
    }

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
  }

  public static class Mathf {

    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int i) => Math.Abs(i);
    // Like Unity, rounding goes through Math.Round (halves to even).
    public static float Round(float f) => (float)Math.Round(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
  }

  public struct Rect {
    public float x;
    public float y;
    public float width;
    public float height;

    public Rect(float x, float y, float width, float height) {
      this.x = x; this.y = y; this.width = width; this.height = height;
    }

    /// <summary>
    /// Size is read-only in this stub, unlike Unity, where setting it changes width and height.
    /// </summary>
    public Vector2 size => new Vector2(width, height);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
  }

  public struct Color {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }

    public static Color white => new Color(1, 1, 1, 1);
    public static Color green => new Color(0, 1, 0, 1);

    public override string ToString() =>
      string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
  }

  public struct Bounds {
    public Vector3 center;
    public Vector3 extents;

    public Bounds(Vector3 center, Vector3 size) {
      this.center = center;
      extents = size * 0.5f;
    }

    public Vector3 size {
      get => extents * 2f;
      set => extents = value * 0.5f;
    }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    // Touching counts, as in Unity.
    public bool Intersects(Bounds o) {
      Vector3 a = min, b = max, c = o.min, d = o.max;
      return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
    }

    public override string ToString() => "Center: " + center + ", Extents: " + extents;
  }

  // A 3x3 linear part plus a translation: the world matrix of a transform chain.
  internal struct Affine {
    public float m00, m01, m02, m10, m11, m12, m20, m21, m22;
    public Vector3 t;

    public static Affine TRS(Vector3 p, Quaternion q, Vector3 s) {
      Vector3 cx = q * new Vector3(s.x, 0, 0), cy = q * new Vector3(0, s.y, 0), cz = q * new Vector3(0, 0, s.z);
      return new Affine {
        m00 = cx.x, m10 = cx.y, m20 = cx.z,
        m01 = cy.x, m11 = cy.y, m21 = cy.z,
        m02 = cz.x, m12 = cz.y, m22 = cz.z,
        t = p
      };
    }

    public Vector3 Point(Vector3 v) => Vector(v) + t;

    public Vector3 Vector(Vector3 v) => new Vector3(
      m00 * v.x + m01 * v.y + m02 * v.z,
      m10 * v.x + m11 * v.y + m12 * v.z,
      m20 * v.x + m21 * v.y + m22 * v.z);

    public static Affine operator *(Affine a, Affine b) {
      Vector3 c0 = a.Vector(new Vector3(b.m00, b.m10, b.m20));
      Vector3 c1 = a.Vector(new Vector3(b.m01, b.m11, b.m21));
      Vector3 c2 = a.Vector(new Vector3(b.m02, b.m12, b.m22));
      return new Affine {
        m00 = c0.x, m10 = c0.y, m20 = c0.z,
        m01 = c1.x, m11 = c1.y, m21 = c1.z,
        m02 = c2.x, m12 = c2.y, m22 = c2.z,
        t = a.Point(b.t)
      };
    }

    public Affine Inverse() {
      float c00 = m11 * m22 - m12 * m21, c01 = m02 * m21 - m01 * m22, c02 = m01 * m12 - m02 * m11;
      float c10 = m12 * m20 - m10 * m22, c11 = m00 * m22 - m02 * m20, c12 = m02 * m10 - m00 * m12;
      float c20 = m10 * m21 - m11 * m20, c21 = m01 * m20 - m00 * m21, c22 = m00 * m11 - m01 * m10;
      float det = m00 * c00 + m01 * c10 + m02 * c20;
      float k = det == 0f ? 0f : 1f / det;
      Affine r = new Affine {
        m00 = c00 * k, m01 = c01 * k, m02 = c02 * k,
        m10 = c10 * k, m11 = c11 * k, m12 = c12 * k,
        m20 = c20 * k, m21 = c21 * k, m22 = c22 * k
      };
      r.t = -r.Vector(t);
      return r;
    }

    // Length of the x, y and z columns.
    public Vector3 ColumnLengths => new Vector3(
      (float)Math.Sqrt(m00 * m00 + m10 * m10 + m20 * m20),
      (float)Math.Sqrt(m01 * m01 + m11 * m11 + m21 * m21),
      (float)Math.Sqrt(m02 * m02 + m12 * m12 + m22 * m22));
  }
}
