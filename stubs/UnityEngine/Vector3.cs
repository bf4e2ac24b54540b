// Part of the Unity engine stand-in (stubs/UnityEngine): a 3D vector, with System.Numerics underneath.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>Unity's vector: left-handed axes (x right, y up, z forward).</summary>
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public const float kEpsilon = 0.00001f;

        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        internal System.Numerics.Vector3 ToNumerics()
        {
            return new System.Numerics.Vector3(x, y, z);
        }

        internal static Vector3 FromNumerics(System.Numerics.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public float magnitude { get { return ToNumerics().Length(); } }
        public float sqrMagnitude { get { return ToNumerics().LengthSquared(); } }
        public Vector3 normalized { get { return Normalize(this); } }

        /// <summary>A zero vector for lengths under 1e-5, as Unity does.</summary>
        public static Vector3 Normalize(Vector3 value)
        {
            float mag = value.magnitude;
            return mag > kEpsilon ? value / mag : zero;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return FromNumerics(a.ToNumerics() * b.ToNumerics());
        }

        public static float Dot(Vector3 lhs, Vector3 rhs)
        {
            return System.Numerics.Vector3.Dot(lhs.ToNumerics(), rhs.ToNumerics());
        }

        public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
        {
            return FromNumerics(System.Numerics.Vector3.Cross(lhs.ToNumerics(), rhs.ToNumerics()));
        }

        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public bool Equals(Vector3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object other)
        {
            return other is Vector3 v && Equals(v);
        }

        public override int GetHashCode()
        {
            // Built with HashCode.Combine, whose per-process seed makes these hash codes change
            // from run to run, unlike Unity, whose Vector3 hash is a fixed mix of the component
            // hashes.
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return ToString("F2");
        }

        public string ToString(string format)
        {
            return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture) + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ")";
        }
    }
}
