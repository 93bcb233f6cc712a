// Stand-in for XNA 3.1 (headless): math and value types of Microsoft.Xna.Framework, computed for real.
using System;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public enum ContainmentType { Disjoint, Contains, Intersects }

    public enum CurveLoopType { Constant, Cycle, CycleOffset, Oscillate, Linear }

    public enum CurveTangent { Flat, Linear, Smooth }

    public class CurveKey
    {
        public CurveKey(float position, float value)
        {
            Position = position;
            Value = value;
        }

        public float Position { get; private set; }
        public float Value { get; set; }
    }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);

        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }
        public static float ToDegrees(float radians) { return radians * (180f / Pi); }
        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
        public static float Clamp(float value, float min, float max) { return value > max ? max : value < min ? min : value; }
        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }
        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }
    }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float value) { X = value; Y = value; }

        public static Vector2 Zero { get { return new Vector2(); } }
        public static Vector2 One { get { return new Vector2(1f); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public float LengthSquared() { return X * X + Y * Y; }
        public void Normalize() { this = this / Length(); }

        public static Vector2 Normalize(Vector2 value) { value.Normalize(); return value; }
        public static float Distance(Vector2 value1, Vector2 value2) { return (value1 - value2).Length(); }
        public static float Dot(Vector2 value1, Vector2 value2) { return value1.X * value2.X + value1.Y * value2.Y; }
        public static Vector2 Lerp(Vector2 value1, Vector2 value2, float amount) { return value1 + (value2 - value1) * amount; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.X, -a.Y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator *(float s, Vector2 a) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.X / d, a.Y / d); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(Vector2 value, float z) { X = value.X; Y = value.Y; Z = z; }
        public Vector3(float value) { X = value; Y = value; Z = value; }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1f); } }

        public float Length() { return (float)Math.Sqrt(LengthSquared()); }
        public float LengthSquared() { return X * X + Y * Y + Z * Z; }

        public static Vector3 Normalize(Vector3 value) { return value / value.Length(); }
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount) { return value1 + (value2 - value1) * amount; }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return new Vector3(
                position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41,
                position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42,
                position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43);
        }

        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result) { result = Transform(position, matrix); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.X / d, a.Y / d, a.Z / d); }

        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 value, float w) { X = value.X; Y = value.Y; Z = value.Z; W = w; }

        public static Vector4 Zero { get { return new Vector4(); } }
    }

    public struct Point
    {
        public int X, Y;

        public Point(int x, int y) { X = x; Y = y; }

        public static Point Zero { get { return new Point(); } }

        public bool Equals(Point other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object obj) { return obj is Point && Equals((Point)obj); }
        public override int GetHashCode() { return X ^ (Y << 16); }
        public static bool operator ==(Point a, Point b) { return a.Equals(b); }
        public static bool operator !=(Point a, Point b) { return !a.Equals(b); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }

        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
                      float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }

        public static Matrix CreateTranslation(Vector3 position) { return CreateTranslation(position.X, position.Y, position.Z); }
        public static Matrix CreateTranslation(float x, float y, float z) { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1); }
        public static Matrix CreateScale(float scale) { return CreateScale(scale, scale, scale); }
        public static Matrix CreateScale(float x, float y, float z) { return new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1); }

        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(cameraPosition - cameraTarget);
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1);
        }

        /// <summary>
        /// The arguments are not checked here. XNA throws ArgumentOutOfRangeException for a field
        /// of view outside (0, Pi), for a near or far distance of zero or less, and for near not
        /// below far. This stub just computes the matrix, which can hold infinities or NaN.
        /// </summary>
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            float yScale = 1f / (float)Math.Tan(fieldOfView / 2f);
            float depth = nearPlaneDistance - farPlaneDistance;
            return new Matrix(yScale / aspectRatio, 0, 0, 0, 0, yScale, 0, 0, 0, 0, farPlaneDistance / depth, -1,
                0, 0, nearPlaneDistance * farPlaneDistance / depth, 0);
        }

        public static Matrix Invert(Matrix matrix)
        {
            float[] m = matrix.ToArray(), r = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                    if (Math.Abs(m[row * 4 + col]) > Math.Abs(m[pivot * 4 + col])) pivot = row;
                for (int k = 0; k < 4; k++)
                {
                    Swap(m, col * 4 + k, pivot * 4 + k);
                    Swap(r, col * 4 + k, pivot * 4 + k);
                }
                float d = m[col * 4 + col];
                for (int k = 0; k < 4; k++) { m[col * 4 + k] /= d; r[col * 4 + k] /= d; }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    float f = m[row * 4 + col];
                    for (int k = 0; k < 4; k++) { m[row * 4 + k] -= f * m[col * 4 + k]; r[row * 4 + k] -= f * r[col * 4 + k]; }
                }
            }
            return FromArray(r);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
            return FromArray(r);
        }

        private static void Swap(float[] a, int i, int j) { float t = a[i]; a[i] = a[j]; a[j] = t; }
        private float[] ToArray() { return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 }; }
        private static Matrix FromArray(float[] m)
        {
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public BoundingSphere Transform(Matrix matrix)
        {
            float sx = matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12 + matrix.M13 * matrix.M13;
            float sy = matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22 + matrix.M23 * matrix.M23;
            float sz = matrix.M31 * matrix.M31 + matrix.M32 * matrix.M32 + matrix.M33 * matrix.M33;
            return new BoundingSphere(Vector3.Transform(Center, matrix), Radius * (float)Math.Sqrt(Math.Max(sx, Math.Max(sy, sz))));
        }

        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius) return original;
            if (distance + original.Radius <= additional.Radius) return additional;
            float radius = (distance + original.Radius + additional.Radius) / 2f;
            return new BoundingSphere(original.Center + offset * ((radius - original.Radius) / distance), radius);
        }
    }

    public struct BoundingBox
    {
        public Vector3 Min, Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public ContainmentType Contains(Vector3 point)
        {
            ContainmentType result;
            Contains(ref point, out result);
            return result;
        }

        public void Contains(ref Vector3 point, out ContainmentType result)
        {
            bool inside = point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
            result = inside ? ContainmentType.Contains : ContainmentType.Disjoint;
        }
    }

    public class BoundingFrustum
    {
        private Matrix matrix;
        private readonly Vector4[] planes = new Vector4[6];

        public BoundingFrustum(Matrix value) { Matrix = value; }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                Vector4 c1 = new Vector4(m.M11, m.M21, m.M31, m.M41), c2 = new Vector4(m.M12, m.M22, m.M32, m.M42);
                Vector4 c3 = new Vector4(m.M13, m.M23, m.M33, m.M43), c4 = new Vector4(m.M14, m.M24, m.M34, m.M44);
                planes[0] = Add(c4, c1, 1); planes[1] = Add(c4, c1, -1);
                planes[2] = Add(c4, c2, 1); planes[3] = Add(c4, c2, -1);
                planes[4] = c3; planes[5] = Add(c4, c3, -1);
            }
        }

        public ContainmentType Contains(BoundingBox box)
        {
            bool intersects = false;
            foreach (Vector4 p in planes)
            {
                Vector3 far = new Vector3(p.X >= 0 ? box.Max.X : box.Min.X, p.Y >= 0 ? box.Max.Y : box.Min.Y, p.Z >= 0 ? box.Max.Z : box.Min.Z);
                Vector3 near = new Vector3(p.X >= 0 ? box.Min.X : box.Max.X, p.Y >= 0 ? box.Min.Y : box.Max.Y, p.Z >= 0 ? box.Min.Z : box.Max.Z);
                if (Distance(p, far) < 0) return ContainmentType.Disjoint;
                if (Distance(p, near) < 0) intersects = true;
            }
            return intersects ? ContainmentType.Intersects : ContainmentType.Contains;
        }

        /// <summary>
        /// A null array gives a NullReferenceException here, and one shorter than 8 gives an
        /// IndexOutOfRangeException partway through. XNA checks first and throws
        /// ArgumentNullException or ArgumentOutOfRangeException.
        /// </summary>
        public void GetCorners(Vector3[] corners)
        {
            Matrix inv = Matrix.Invert(matrix);
            float[,] ndc = { { -1, 1, 0 }, { 1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 }, { -1, 1, 1 }, { 1, 1, 1 }, { 1, -1, 1 }, { -1, -1, 1 } };
            for (int i = 0; i < 8; i++)
            {
                float x = ndc[i, 0], y = ndc[i, 1], z = ndc[i, 2];
                float w = x * inv.M14 + y * inv.M24 + z * inv.M34 + inv.M44;
                corners[i] = Vector3.Transform(new Vector3(x, y, z), inv) / w;
            }
        }

        private static Vector4 Add(Vector4 a, Vector4 b, float sign) { return new Vector4(a.X + sign * b.X, a.Y + sign * b.Y, a.Z + sign * b.Z, a.W + sign * b.W); }
        private static float Distance(Vector4 p, Vector3 v) { return p.X * v.X + p.Y * v.Y + p.Z * v.Z + p.W; }
    }
}
