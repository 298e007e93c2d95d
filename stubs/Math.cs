// A plain stand-in for the Unity engine: vectors, colours, Mathf and Random, with only the
// members that the game's scripts and the example host call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);

        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    // Holds Euler angles only.
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color clear => new Color(0, 0, 0, 0);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public override string ToString() => $"({r:0.##}, {g:0.##}, {b:0.##}, {a:0.###})";
    }

    public static class Mathf
    {
        /// <summary>
        /// For a negative t the remainder stays negative, so the result can fall below 0. Unity's
        /// PingPong first wraps t into the range 0 to 2·length.
        /// </summary>
        public static float PingPong(float t, float length) => length - Math.Abs(t % (2 * length) - length);
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        // max is excluded; a range with max <= min gives min.
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        // Both ends can come out.
        public static float Range(float min, float max) => min + (max - min) * (rng.Next(16777217) / 16777216f);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            // The hue is scaled to the range 0 to 6, the usual six sectors of an HSV-to-RGB
            // conversion.
            float h = Range(hueMin, hueMax) * 6, s = Range(saturationMin, saturationMax), v = Range(valueMin, valueMax);
            float Channel(float n)
            {
                float k = (n + h) % 6;
                return v - v * s * Math.Clamp(Math.Min(k, 4 - k), 0, 1);
            }
            return new Color(Channel(5), Channel(3), Channel(1));
        }
    }
}
