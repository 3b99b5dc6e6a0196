// Stand-in for the Unity engine's value types and maths (Vector2, Vector3, Quaternion, Mathf, Random).
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    /// <summary>Kept as Euler angles; only the table's own rotations pass through it.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
        /// <summary>
        /// Lerp here blends the stored Euler angles one by one, with t clamped, unlike Unity, which
        /// interpolates the quaternion's four components.
        /// </summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion { eulerAngles = Vector3.Lerp(a.eulerAngles, b.eulerAngles, t) };
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed makes draws repeat from run to run even without InitState, whereas Unity
        /// seeds its generator itself at startup.
        /// </summary>
        static System.Random generator = new System.Random(0);
        public static void InitState(int seed) => generator = new System.Random(seed);
        /// <summary>The upper bound is excluded, as in the engine; an empty range gives min.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);
    }
}
