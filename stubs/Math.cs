// Stand-in for the Unity engine (see README.md): the value types and maths that src/ calls.
using System;

namespace UnityEngine {

  public struct Vector2 {
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero { get { return new Vector2(0, 0); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
    /// <summary>
    /// Exact component comparison in this stub, unlike Unity, whose == treats vectors that differ
    /// only by a tiny rounding error as equal.
    /// </summary>
    public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

    public override bool Equals(object other) { return other is Vector2 && this == (Vector2)other; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
    public override string ToString() { return "(" + Mathf.Format(x) + ", " + Mathf.Format(y) + ")"; }
  }

  public struct Vector3 {
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) { this.x = x; this.y = y; this.z = 0; }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
      t = Mathf.Clamp01(t);
      return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    /// <summary>
    /// Exact comparison here too, unlike Unity's approximate ==, so vectors built by different
    /// float arithmetic may compare unequal.
    /// </summary>
    public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

    public override bool Equals(object other) { return other is Vector3 && this == (Vector3)other; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    public override string ToString() { return "(" + Mathf.Format(x) + ", " + Mathf.Format(y) + ", " + Mathf.Format(z) + ")"; }
  }

  public struct Quaternion {
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      float m = axis.magnitude;
      if (m == 0) {
        return identity;
      }
      double half = angle * Math.PI / 360.0;
      float s = (float)Math.Sin(half) / m;
      return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    // The angle about the z axis in degrees, 0 to 360 (the only axis the game turns about).
    public override string ToString() {
      // Unity's Quaternion.ToString prints the four components, while this stub prints only the z
      // angle.
      float angle = (float)(2 * Math.Atan2(z, w) * 180 / Math.PI);
      angle = (float)Math.Round(angle, 2) % 360;
      return Mathf.Format(angle < 0 ? angle + 360 : angle);
    }
  }

  public struct Rect {
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height) {
      this.x = x; this.y = y; this.width = width; this.height = height;
    }

    public float xMin { get { return x; } }
    public float yMin { get { return y; } }
    public float xMax { get { return x + width; } }
    public float yMax { get { return y + height; } }
  }

  public struct Color {
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

    public static Color white { get { return new Color(1, 1, 1, 1); } }

    public override string ToString() {
      return "(" + Mathf.Format(r) + ", " + Mathf.Format(g) + ", " + Mathf.Format(b) + ", " + Mathf.Format(a) + ")";
    }
  }

  public static class Mathf {
    public const float PI = (float)Math.PI;

    public static float Abs(float f) { return Math.Abs(f); }
    public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
    public static float Clamp01(float value) { return Clamp(value, 0, 1); }
    public static float Floor(float f) { return (float)Math.Floor(f); }
    public static float Ceil(float f) { return (float)Math.Ceiling(f); }
    public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
    public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }

    internal static string Format(float f) {
      return Math.Round(f, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
  }

  public static class Random {
    static System.Random random = new System.Random();

    public static void InitState(int seed) {
      random = new System.Random(seed);
    }

    // max excluded
    public static int Range(int min, int max) {
      return max <= min ? min : random.Next(min, max);
    }

    // max included
    public static float Range(float min, float max) {
      return min + (float)random.NextDouble() * (max - min);
    }
  }
}
