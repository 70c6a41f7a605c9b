// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the vector values Vector3d and Vector3f.
using System;

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z)
        {
        }

        public Vector3d(Vector3f v) : this(v.X, v.Y, v.Z)
        {
        }

        /// <summary>
        /// Get only here; RhinoCommon's Vector3d indexer can also set a component.
        /// </summary>
        public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool Unitize()
        {
            double len = Length;
            if (len == 0 || double.IsNaN(len) || double.IsInfinity(len)) return false;
            X /= len;
            Y /= len;
            Z /= len;
            return true;
        }

        // Turns the vector about axis (right hand, radians), by Rodrigues' formula.
        public bool Rotate(double angle, Vector3d axis)
        {
            if (!axis.Unitize()) return false;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            this = this * c + CrossProduct(axis, this) * s + axis * (Multiply(axis, this) * (1 - c));
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, Multiply(a, b))));
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator *(double t, Vector3d v) => v * t;
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.X / t, v.Y / t, v.Z / t);
    }

    public struct Vector3f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }
}
