// Stand-in for the Unity engine's math types: vectors, quaternions, matrices, bounds, rects and
// Mathf. Own code written to Unity's conventions (left-handed axes, column vectors, Z-X-Y Euler
// order); System.Numerics does some of the arithmetic.
using System;
using System.Globalization;

namespace UnityEngine
{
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        /// <summary>
        /// Exact comparison of each component, unlike Unity, whose == treats vectors less than
        /// about 1e-5 apart as equal; two results that differ only by float rounding compare
        /// unequal here.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>
        /// Up to three decimals with trailing zeros dropped, so (1, 0.5, 0), unlike Unity, which
        /// prints a fixed number of decimals for every component.
        /// </summary>
        public override string ToString()
        {
            return "(" + Format(x) + ", " + Format(y) + ", " + Format(z) + ")";
        }

        /// Tiny negatives round to "-0" in .NET; print them as "0" so output does not flicker.
        private static string Format(float value)
        {
            string text = value.ToString("0.###", CultureInfo.InvariantCulture);
            return text == "-0" ? "0" : text;
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector3(Vector4 v)
        {
            return new Vector3(v.x, v.y, v.z);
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

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float length = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = MathF.Sin(half) / length;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
        }

        /// Unity's order: Z first, then X, then Y, so the product reads right to left.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float norm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (norm < 1e-30f)
            {
                return identity;
            }
            return new Quaternion(-q.x / norm, -q.y / norm, -q.z / norm, q.w / norm);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// q v q^-1 for a unit q, expanded: v + w t + u x t with t = 2 (u x v).
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        public Vector3 eulerAngles
        {
            get
            {
                float norm = MathF.Sqrt(x * x + y * y + z * z + w * w);
                if (norm < 1e-20f)
                {
                    return Vector3.zero;
                }
                float qx = x / norm;
                float qy = y / norm;
                float qz = z / norm;
                float qw = w / norm;

                // Only the matrix entries the Z-X-Y decomposition needs (R = Ry * Rx * Rz).
                float m00 = 1f - 2f * (qy * qy + qz * qz);
                float m01 = 2f * (qx * qy - qz * qw);
                float m02 = 2f * (qx * qz + qy * qw);
                float m10 = 2f * (qx * qy + qz * qw);
                float m11 = 1f - 2f * (qx * qx + qz * qz);
                float m12 = 2f * (qy * qz - qx * qw);
                float m20 = 2f * (qx * qz - qy * qw);
                float m22 = 1f - 2f * (qx * qx + qy * qy);

                // cos(x) from the column sum is better conditioned near +-90 than asin alone.
                float cosX = MathF.Sqrt(m02 * m02 + m22 * m22);
                float ex = MathF.Atan2(-m12, cosX);
                float ey;
                float ez;
                if (cosX > 1e-4f)
                {
                    ey = MathF.Atan2(m02, m22);
                    ez = MathF.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock: only y -/+ z is defined, so put all of it into y.
                    ey = MathF.Atan2(-m20, m00);
                    ez = 0f;
                }
                return new Vector3(
                    WrapDegrees(ex * Mathf.Rad2Deg),
                    WrapDegrees(ey * Mathf.Rad2Deg),
                    WrapDegrees(ez * Mathf.Rad2Deg));
            }
        }

        /// Adding 360 to a tiny negative rounds to exactly 360 in float, hence the second check.
        private static float WrapDegrees(float degrees)
        {
            float wrapped = degrees % 360f;
            if (wrapped < 0f)
            {
                wrapped += 360f;
            }
            if (wrapped >= 360f)
            {
                wrapped -= 360f;
            }
            return wrapped;
        }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity
        {
            get
            {
                Matrix4x4 m = default;
                m.m00 = 1f;
                m.m11 = 1f;
                m.m22 = 1f;
                m.m33 = 1f;
                return m;
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            // Element-wise copies keep the product a plain matrix product, whatever
            // vector convention System.Numerics uses.
            return FromNumerics(System.Numerics.Matrix4x4.Multiply(a.ToNumerics(), b.ToNumerics()));
        }

        public static Matrix4x4 Scale(Vector3 s)
        {
            Matrix4x4 m = default;
            m.m00 = s.x;
            m.m11 = s.y;
            m.m22 = s.z;
            m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            Matrix4x4 m;
            m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
            m.m10 = 2f * (x * y + z * w) * s.x;
            m.m20 = 2f * (x * z - y * w) * s.x;
            m.m30 = 0f;
            m.m01 = 2f * (x * y - z * w) * s.y;
            m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
            m.m21 = 2f * (y * z + x * w) * s.y;
            m.m31 = 0f;
            m.m02 = 2f * (x * z + y * w) * s.z;
            m.m12 = 2f * (y * z - x * w) * s.z;
            m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
            m.m32 = 0f;
            m.m03 = pos.x;
            m.m13 = pos.y;
            m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        /// A singular matrix has no inverse; like Unity, give back the zero matrix then.
        public Matrix4x4 inverse
        {
            get
            {
                if (System.Numerics.Matrix4x4.Invert(ToNumerics(), out System.Numerics.Matrix4x4 result))
                {
                    return FromNumerics(result);
                }
                return default;
            }
        }

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index " + index);
            }
        }

        public Vector3 lossyScale => new Vector3(
            ColumnLength(m00, m10, m20),
            ColumnLength(m01, m11, m21),
            ColumnLength(m02, m12, m22));

        public Quaternion rotation
        {
            get
            {
                Vector3 scale = lossyScale;
                float sx = scale.x > 0f ? 1f / scale.x : 0f;
                float sy = scale.y > 0f ? 1f / scale.y : 0f;
                float sz = scale.z > 0f ? 1f / scale.z : 0f;
                float r00 = m00 * sx, r01 = m01 * sy, r02 = m02 * sz;
                float r10 = m10 * sx, r11 = m11 * sy, r12 = m12 * sz;
                float r20 = m20 * sx, r21 = m21 * sy, r22 = m22 * sz;

                // Build from the largest of w, x, y, z so the square root never nears zero.
                Quaternion q;
                float trace = r00 + r11 + r22;
                if (trace > 0f)
                {
                    float s = MathF.Sqrt(trace + 1f) * 2f;
                    q = new Quaternion((r21 - r12) / s, (r02 - r20) / s, (r10 - r01) / s, 0.25f * s);
                }
                else if (r00 > r11 && r00 > r22)
                {
                    float s = MathF.Sqrt(1f + r00 - r11 - r22) * 2f;
                    q = new Quaternion(0.25f * s, (r01 + r10) / s, (r02 + r20) / s, (r21 - r12) / s);
                }
                else if (r11 > r22)
                {
                    float s = MathF.Sqrt(1f + r11 - r00 - r22) * 2f;
                    q = new Quaternion((r01 + r10) / s, 0.25f * s, (r12 + r21) / s, (r02 - r20) / s);
                }
                else
                {
                    float s = MathF.Sqrt(1f + r22 - r00 - r11) * 2f;
                    q = new Quaternion((r02 + r20) / s, (r12 + r21) / s, 0.25f * s, (r10 - r01) / s);
                }

                float norm = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                if (!(norm > 0f))
                {
                    return Quaternion.identity;
                }
                return new Quaternion(q.x / norm, q.y / norm, q.z / norm, q.w / norm);
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        private static float ColumnLength(float a, float b, float c)
        {
            return MathF.Sqrt(a * a + b * b + c * c);
        }

        private System.Numerics.Matrix4x4 ToNumerics()
        {
            return new System.Numerics.Matrix4x4(
                m00, m01, m02, m03,
                m10, m11, m12, m13,
                m20, m21, m22, m23,
                m30, m31, m32, m33);
        }

        private static Matrix4x4 FromNumerics(System.Numerics.Matrix4x4 n)
        {
            Matrix4x4 m;
            m.m00 = n.M11; m.m01 = n.M12; m.m02 = n.M13; m.m03 = n.M14;
            m.m10 = n.M21; m.m11 = n.M22; m.m12 = n.M23; m.m13 = n.M24;
            m.m20 = n.M31; m.m21 = n.M32; m.m22 = n.M33; m.m23 = n.M34;
            m.m30 = n.M41; m.m31 = n.M42; m.m32 = n.M43; m.m33 = n.M44;
            return m;
        }
    }

    public struct Bounds
    {
        private Vector3 m_center;
        private Vector3 m_size;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_size = size;
        }

        public Vector3 center
        {
            get { return m_center; }
            set { m_center = value; }
        }

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public Vector3 extents => m_size * 0.5f;

        public Vector3 min => m_center - extents;

        public Vector3 max => m_center + extents;

        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            lo = new Vector3(MathF.Min(lo.x, point.x), MathF.Min(lo.y, point.y), MathF.Min(lo.z, point.z));
            hi = new Vector3(MathF.Max(hi.x, point.x), MathF.Max(hi.y, point.y), MathF.Max(hi.z, point.z));
            m_center = (lo + hi) * 0.5f;
            m_size = hi - lo;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int CeilToInt(float f)
        {
            return (int)MathF.Ceiling(f);
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
    }
}
