// Stand-in for UnityEngine's math types (Unity is not served here): left-handed, y up, z forward, degrees.
// Only what the scripts, the other stand-ins and the host call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

        public Vector3 normalized
        {
            get
            {
                float length = magnitude;
                return length > 1e-5f ? this / length : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        // Equal when closer than 1e-5, as in Unity.
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object other) { return other is Vector3 v && x == v.x && y == v.y && z == v.z; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
        public override string ToString() { return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")"; }

        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        // The angle between two directions in degrees, 0 to 180.
        public static float Angle(Vector3 from, Vector3 to)
        {
            // A zero vector normalizes to zero here, so the cosine is 0 and the result is 90
            // degrees, while Unity returns 0 when either vector is zero.
            float cos = Mathf.Clamp(Dot(from.normalized, to.normalized), -1, 1);
            return (float)Math.Acos(cos) * Mathf.Rad2Deg;
        }

        public static Vector3 Lerp(Vector3 from, Vector3 to, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return from + (to - from) * t;
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        // Equal when their dot product is close to 1, as in Unity (so a zero quaternion equals nothing).
        public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 0.999999f; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

        public override bool Equals(object other) { return other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w; }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        // Of length 1, against the drift of many products.
        internal Quaternion Normalized()
        {
            float length = (float)Math.Sqrt(Dot(this, this));
            return length > 0 ? new Quaternion(x / length, y / length, z / length, w / length) : this;
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float norm = Dot(q, q);
            return norm > 0 ? new Quaternion(-q.x / norm, -q.y / norm, -q.z / norm, q.w / norm) : q;
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n == Vector3.zero) return identity;
            float half = angle * Mathf.Deg2Rad / 2;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        // Rotates z degrees about z, then x about x, then y about y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        public Vector3 eulerAngles
        {
            get
            {
                float m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
                float m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
                float m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
                float pitch = (float)Math.Asin(Mathf.Clamp(-m12, -1, 1));
                float yaw, roll;
                if (Math.Abs(m12) < 0.9999f)
                {
                    yaw = (float)Math.Atan2(m02, m22);
                    roll = (float)Math.Atan2(m10, m11);
                }
                else
                {
                    yaw = (float)Math.Atan2(-m20, m00);
                    roll = 0;
                }
                return new Vector3(Degrees(pitch), Degrees(yaw), Degrees(roll));
            }
        }

        // From 0 up to 360.
        static float Degrees(float radians)
        {
            float degrees = radians * Mathf.Rad2Deg % 360;
            if (degrees < 0) degrees += 360;
            return degrees >= 360 ? 0 : degrees;
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 z = forward.normalized;
            // A zero forward gives the identity silently here, while Unity also logs that the look
            // rotation viewing vector is zero.
            if (z == Vector3.zero) return identity;
            Vector3 x = Vector3.Cross(upwards, z).normalized;
            if (x == Vector3.zero) x = Vector3.Cross(Vector3.forward, z).normalized;
            Vector3 y = Vector3.Cross(z, x);
            float trace = x.x + y.y + z.z;
            Quaternion q;
            if (trace > 0)
            {
                float s = (float)Math.Sqrt(trace + 1) * 2;
                q = new Quaternion((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, s / 4);
            }
            else if (x.x > y.y && x.x > z.z)
            {
                float s = (float)Math.Sqrt(1 + x.x - y.y - z.z) * 2;
                q = new Quaternion(s / 4, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s);
            }
            else if (y.y > z.z)
            {
                float s = (float)Math.Sqrt(1 + y.y - x.x - z.z) * 2;
                q = new Quaternion((y.x + x.y) / s, s / 4, (z.y + y.z) / s, (z.x - x.z) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1 + z.z - x.x - y.y) * 2;
                q = new Quaternion((z.x + x.z) / s, (z.y + y.z) / s, s / 4, (x.y - y.x) / s);
            }
            return q;
        }

        public void SetLookRotation(Vector3 view, Vector3 up)
        {
            this = LookRotation(view, up);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            float cos = Dot(a, b);
            if (cos < 0)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                cos = -cos;
            }
            float wa = 1 - t, wb = t;
            if (cos < 0.9995f)
            {
                float angle = (float)Math.Acos(cos), sin = (float)Math.Sin(angle);
                wa = (float)Math.Sin((1 - t) * angle) / sin;
                wb = (float)Math.Sin(t * angle) / sin;
            }
            return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb).Normalized();
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    // An axis-aligned box.
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size / 2;
        }

        public Vector3 size { get { return extents * 2; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180 / PI;
        public const float Deg2Rad = PI / 180;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Clamp(float value, float min, float max) { return Math.Max(min, Math.Min(max, value)); }
        // Halves go to the even number, as in Unity.
        public static float Round(float f) { return (float)Math.Round(f); }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static int seed
        {
            set { generator = new System.Random(value); }
        }

        // From 0 to 1.
        public static float value
        {
            // NextDouble never returns 1, so 1 is left out here, while Unity's value can be
            // exactly 1.
            get { return (float)generator.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            // Built on value, so max itself is never returned when max is above min, while Unity's
            // float Range includes max.
            return min + value * (max - min);
        }

        // The maximum is left out.
        public static int Range(int min, int max)
        {
            return max > min ? generator.Next(min, max) : min;
        }
    }
}
