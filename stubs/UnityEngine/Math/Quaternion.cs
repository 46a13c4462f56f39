// Stand-in for the Unity engine (not Unity's code): real rotation math with Unity's conventions
// (left-handed, y up, degrees; Euler angles apply Z, then X, then Y).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>, IFormattable
    {
        public const float kEpsilon = 1e-6f;
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new IndexOutOfRangeException("Invalid Quaternion index!") };
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    case 3: w = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
                }
            }
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public void Set(float newX, float newY, float newZ, float newW) { x = newX; y = newY; z = newZ; w = newW; }
        public Quaternion normalized => Normalize(this);
        public void Normalize() => this = Normalize(this);
        public static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(Dot(q, q));
            return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        // Each angle in 0..360.
        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w, n = qx * qx + qy * qy + qz * qz + qw * qw;
                if (n == 0) return Vector3.zero;
                double s = 2 / n;
                // Rotation matrix R = Ry * Rx * Rz: m12 = -sin(ex), (m02, m22) = cos(ex) (sin(ey), cos(ey)).
                double m02 = s * (qx * qz + qw * qy), m22 = 1 - s * (qx * qx + qy * qy), cosX = Math.Sqrt(m02 * m02 + m22 * m22);
                double ex = Math.Atan2(-s * (qy * qz - qw * qx), cosX), ey, ez;
                if (cosX > 5e-4)
                {
                    ey = Math.Atan2(m02, m22);
                    ez = Math.Atan2(s * (qx * qy + qw * qz), 1 - s * (qx * qx + qz * qz));
                }
                else
                {
                    // Gimbal lock (x at +-90): z is folded into y.
                    ey = Math.Atan2(-s * (qx * qz - qw * qy), 1 - s * (qy * qy + qz * qz));
                    ez = 0;
                }
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
            set => this = Euler(value);
        }
        static float Wrap(double radians)
        {
            float d = (float)(radians * (180.0 / Math.PI) % 360.0);
            if (d < 0f) d += 360f;
            return d >= 360f ? 0f : d;
        }

        // Rotates z degrees around z, then x degrees around x, then y degrees around y (world axes).
        public static Quaternion Euler(float x, float y, float z)
        {
            double h = Math.PI / 360.0;
            double sx = Math.Sin(x * h), cx = Math.Cos(x * h), sy = Math.Sin(y * h), cy = Math.Cos(y * h);
            double sz = Math.Sin(z * h), cz = Math.Cos(z * h);
            return new Quaternion((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
        }
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float m = axis.magnitude;
            if (m < 1e-6f) return identity;
            double h = angle * (Math.PI / 360.0);
            float s = (float)(Math.Sin(h) / m);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
        }
        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            Quaternion q = Math.Abs(w) > 1f ? normalized : this;
            angle = (float)(2.0 * Math.Acos(q.w) * (180.0 / Math.PI));
            float s = (float)Math.Sqrt(1.0 - (double)q.w * q.w);
            axis = s < 1e-6f ? Vector3.right : new Vector3(q.x / s, q.y / s, q.z / s);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
        // Turns +z onto forward and +y as near upwards as it can; identity for a zero forward.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float fm = forward.magnitude;
            // A zero forward gives identity silently here, while Unity also logs a "Look rotation
            // viewing vector is zero" message to the console.
            if (fm < Vector3.kEpsilon) return identity;
            Vector3 f = forward / fm;
            Vector3 r = Vector3.Cross(upwards, f);
            float rm = r.magnitude;
            if (rm < 1e-6f) return FromToRotation(Vector3.forward, f);
            r /= rm;
            Vector3 u = Vector3.Cross(f, r);
            return FromMatrix(r.x, u.x, f.x, r.y, u.y, f.y, r.z, u.z, f.z);
        }
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            float la = fromDirection.magnitude, lb = toDirection.magnitude;
            if (la < Vector3.kEpsilon || lb < Vector3.kEpsilon) return identity;
            Vector3 a = fromDirection / la, b = toDirection / lb;
            float d = Vector3.Dot(a, b);
            if (d < -0.999999f) return AngleAxis(180f, Vector3.Orthogonal(a));
            Vector3 c = Vector3.Cross(a, b);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
        }
        // Rotation with the given 3x3 matrix (mRowColumn), which must be orthonormal.
        internal static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            double t = m00 + m11 + m22, s;
            if (t > 0)
            {
                s = Math.Sqrt(t + 1) * 2;
                return Normalize(new Quaternion((float)((m21 - m12) / s), (float)((m02 - m20) / s), (float)((m10 - m01) / s), (float)(s / 4)));
            }
            if (m00 > m11 && m00 > m22)
            {
                s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                return Normalize(new Quaternion((float)(s / 4), (float)((m01 + m10) / s), (float)((m02 + m20) / s), (float)((m21 - m12) / s)));
            }
            if (m11 > m22)
            {
                s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                return Normalize(new Quaternion((float)((m01 + m10) / s), (float)(s / 4), (float)((m12 + m21) / s), (float)((m02 - m20) / s)));
            }
            s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
            return Normalize(new Quaternion((float)((m02 + m20) / s), (float)((m12 + m21) / s), (float)(s / 4), (float)((m10 - m01) / s)));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        // Angle in degrees (0..180) of the rotation that takes a to b.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return d > 1f - kEpsilon ? 0f : (float)(2.0 * Math.Acos(d) * (180.0 / Math.PI));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        // Normalized linear blend along the shorter way round.
        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float sb = Dot(a, b) < 0f ? -t : t, sa = 1f - t;
            return Normalize(new Quaternion(a.x * sa + b.x * sb, a.y * sa + b.y * sb, a.z * sa + b.z * sb, a.w * sa + b.w * sb));
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            double d = Dot(a, b), sign = 1;
            if (d < 0) { d = -d; sign = -1; }
            double ka, kb;
            if (d > 0.9995)
            {
                ka = 1 - t;
                kb = t;
            }
            else
            {
                double th = Math.Acos(d), s = Math.Sin(th);
                ka = Math.Sin((1 - t) * th) / s;
                kb = Math.Sin(t * th) / s;
            }
            kb *= sign;
            return Normalize(new Quaternion((float)(ka * a.x + kb * b.x), (float)(ka * a.y + kb * b.y), (float)(ka * a.z + kb * b.z), (float)(ka * a.w + kb * b.w)));
        }
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            return angle == 0f ? to : SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }

        // lhs * rhs applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y), ty = 2f * (q.z * v.x - q.x * v.z), tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(v.x + q.w * tx + q.y * tz - q.z * ty, v.y + q.w * ty + q.z * tx - q.x * tz, v.z + q.w * tz + q.x * ty - q.y * tx);
        }
        // Approximate, as in Unity: equal when the dot product is within 1e-6 of 1.
        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1f - kEpsilon;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider) => "(" + Mathf.Join(format, formatProvider, "F5", x, y, z, w) + ")";
    }
}
