// Stand-in for the Unity engine: vectors, angles, random numbers, layers and the script attributes.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public Vector2 normalized { get { Vector2 v = this; v.Normalize(); return v; } }

        public void Normalize()
        {
            float m = magnitude;
            this = m > 1e-5f ? this / m : zero;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        // Approximate, as in the engine.
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).magnitude < 1e-5f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

        // Degrees from one vector to the other, counter-clockwise positive, in [-180, 180].
        public static float SignedAngle(Vector2 from, Vector2 to)
        {
            return (float)(Math.Atan2(from.x * to.y - from.y * to.x, Dot(from, to)) * 180 / Math.PI);
        }

        public override bool Equals(object other) { return other is Vector2 v && v.x.Equals(x) && v.y.Equals(y); }
        public override int GetHashCode() { return HashCode.Combine(x, y); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// Prints only x and y, unlike Unity, whose Vector3 shows all three components.
        /// </summary>
        public override string ToString() { return ((Vector2)this).ToString(); }
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        // For vectors in the plane: a turn about z by the counter-clockwise angle, in [0, 360).
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float angle = Vector2.SignedAngle(fromDirection, toDirection);
            return new Quaternion { eulerAngles = new Vector3(0, 0, angle < 0 ? angle + 360 : angle) };
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        /// <summary>
        /// min and max leave z at 0, unlike Unity, whose Bounds also offsets z by half the z size.
        /// </summary>
        public Vector3 min { get { return new Vector3(center.x - size.x / 2, center.y - size.y / 2); } }
        public Vector3 max { get { return new Vector3(center.x + size.x / 2, center.y + size.y / 2); } }
    }

    public static class Mathf
    {
        /// <summary>
        /// With min above max this gives max, while Unity's Clamp gives min: Clamp(5, 10, 0) is 0
        /// here and 10 in Unity.
        /// </summary>
        public static float Clamp(float value, float min, float max) { return Math.Min(Math.Max(value, min), max); }
        public static int Clamp(int value, int min, int max) { return Math.Min(Math.Max(value, min), max); }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        public static int Range(int min, int max) { return generator.Next(min, max); }
    }

    public static class LayerMask
    {
        // Layer 8 is "Walls", as in the project's settings.
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            // Any other layer name adds no bit here, unlike Unity, which maps each layer defined
            // in the project.
            foreach (string layer in layerNames) mask |= layer == "Walls" ? 1 << 8 : 0;
            return mask;
        }
    }

    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
