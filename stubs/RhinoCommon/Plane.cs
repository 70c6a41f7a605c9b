// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the Plane value and its least-squares fit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Only Success and Failure here; RhinoCommon's PlaneFitResult also has Inconclusive.
    /// </summary>
    public enum PlaneFitResult
    {
        Success,
        Failure
    }

    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));

        // Z = unit normal, X = a unit vector perpendicular to it (world X for a normal along world Z), Y = Z x X.
        public Plane(Point3d origin, Vector3d normal) : this()
        {
            Origin = origin;
            if (!normal.Unitize()) return;
            Vector3d x = new Vector3d(normal.Z, 0, -normal.X);
            if (x.Length < 1e-8) x = new Vector3d(1, 0, 0);
            x.Unitize();
            XAxis = x;
            ZAxis = normal;
            YAxis = Vector3d.CrossProduct(normal, x);
        }

        // X = unit xDirection, Y = the part of yDirection perpendicular to X, unitized, Z = X x Y.
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) : this()
        {
            Origin = origin;
            if (!xDirection.Unitize()) return;
            Vector3d y = yDirection - xDirection * Vector3d.Multiply(yDirection, xDirection);
            if (!y.Unitize()) return;
            XAxis = xDirection;
            YAxis = y;
            ZAxis = Vector3d.CrossProduct(xDirection, y);
        }

        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin)
        {
        }

        public bool IsValid
        {
            get
            {
                const double tol = 1e-9;
                return Origin.IsValid
                    && Math.Abs(XAxis.Length - 1) < tol && Math.Abs(YAxis.Length - 1) < tol && Math.Abs(ZAxis.Length - 1) < tol
                    && Math.Abs(Vector3d.Multiply(XAxis, YAxis)) < tol && Math.Abs(Vector3d.Multiply(YAxis, ZAxis)) < tol
                    && Math.Abs(Vector3d.Multiply(ZAxis, XAxis)) < tol;
            }
        }

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;

        // Turns the axes about axis (through Origin, right hand, radians).
        public bool Rotate(double angle, Vector3d axis)
        {
            Vector3d x = XAxis, y = YAxis, z = ZAxis;
            if (!x.Rotate(angle, axis) || !y.Rotate(angle, axis) || !z.Rotate(angle, axis)) return false;
            XAxis = x;
            YAxis = y;
            ZAxis = z;
            return true;
        }

        public bool Transform(Transform xform)
        {
            Point3d o = Origin, px = Origin + XAxis, py = Origin + YAxis;
            o.Transform(xform);
            px.Transform(xform);
            py.Transform(xform);
            Plane p = new Plane(o, px - o, py - o);
            if (!p.IsValid) return false;
            this = p;
            return true;
        }

        public Plane Clone() => this;

        // Least-squares plane through the centroid; the normal is the direction of least spread, turned to
        // agree with the points' winding (Newell normal) when they have one.
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            plane = new Plane();
            List<Point3d> pts = points.ToList();
            if (pts.Count < 3) return PlaneFitResult.Failure;
            Point3d c = new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));
            double[,] m = new double[3, 3];
            foreach (Point3d p in pts)
            {
                Vector3d d = p - c;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        m[i, j] += d[i] * d[j];
            }
            double[] values;
            Vector3d[] vectors;
            SymmetricEigen(m, out values, out vectors);
            int small = 0, large = 0;
            for (int i = 1; i < 3; i++)
            {
                if (values[i] < values[small]) small = i;
                if (values[i] > values[large]) large = i;
            }
            double middle = values[0] + values[1] + values[2] - values[small] - values[large];
            if (values[large] <= 0 || middle <= 1e-12 * values[large]) return PlaneFitResult.Failure;
            Vector3d normal = vectors[small];
            Vector3d newell = new Vector3d();
            for (int i = 0; i < pts.Count; i++)
                newell += Vector3d.CrossProduct(pts[i] - c, pts[(i + 1) % pts.Count] - c);
            if (Vector3d.Multiply(newell, normal) < 0) normal = -normal;
            plane = new Plane(c, normal);
            return PlaneFitResult.Success;
        }

        // Jacobi rotations on a symmetric 3x3 matrix: eigenvalues and unit eigenvectors.
        private static void SymmetricEigen(double[,] a, out double[] values, out Vector3d[] vectors)
        {
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-300) break;
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0) continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0) t = 1;
                        double cos = 1 / Math.Sqrt(t * t + 1), sin = t * cos;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cos * akp - sin * akq;
                            a[k, q] = sin * akp + cos * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cos * apk - sin * aqk;
                            a[q, k] = sin * apk + cos * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cos * vkp - sin * vkq;
                            v[k, q] = sin * vkp + cos * vkq;
                        }
                    }
                }
            }
            values = new[] { a[0, 0], a[1, 1], a[2, 2] };
            vectors = new Vector3d[3];
            for (int i = 0; i < 3; i++) vectors[i] = new Vector3d(v[0, i], v[1, i], v[2, i]);
        }
    }
}
