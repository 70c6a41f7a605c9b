// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the Circle value and its least-squares fit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Circle
    {
        public Plane Plane { get; }
        public double Radius { get; }
        public Point3d Center => Plane.Origin;

        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        public Point3d PointAt(double t) => Center + Plane.XAxis * (Radius * Math.Cos(t)) + Plane.YAxis * (Radius * Math.Sin(t));

        // The angle of p about the centre in the circle's plane, in [0, 2pi).
        public bool ClosestParameter(Point3d testPoint, out double t)
        {
            Vector3d d = testPoint - Center;
            t = Math.Atan2(Vector3d.Multiply(d, Plane.YAxis), Vector3d.Multiply(d, Plane.XAxis));
            if (t < 0) t += 2 * Math.PI;
            return Plane.IsValid;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            double t;
            ClosestParameter(testPoint, out t);
            return PointAt(t);
        }

        // Fits a plane, then the circle minimizing sum (u^2 + v^2 + D u + E v + F)^2 in it.
        public static bool TryFitCircleToPoints(IEnumerable<Point3d> points, out Circle circle)
        {
            circle = new Circle();
            List<Point3d> pts = points.ToList();
            Plane plane;
            if (Plane.FitPlaneToPoints(pts, out plane) != PlaneFitResult.Success) return false;
            double[,] m = new double[3, 4];
            foreach (Point3d p in pts)
            {
                Vector3d d = p - plane.Origin;
                double u = Vector3d.Multiply(d, plane.XAxis), v = Vector3d.Multiply(d, plane.YAxis);
                double[] row = { u, v, 1, -(u * u + v * v) };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 4; j++)
                        m[i, j] += row[i] * row[j];
            }
            double det = Det(m, -1);
            if (Math.Abs(det) < 1e-300) return false;
            double cD = Det(m, 0) / det, cE = Det(m, 1) / det, cF = Det(m, 2) / det;
            double r2 = (cD * cD + cE * cE) / 4 - cF;
            if (!(r2 > 0)) return false;
            plane.Origin = plane.PointAt(-cD / 2, -cE / 2);
            circle = new Circle(plane, Math.Sqrt(r2));
            return true;
        }

        // Determinant of the left 3x3 of m with column col replaced by column 3 (Cramer's rule); col -1: none replaced.
        private static double Det(double[,] m, int col)
        {
            Func<int, int, double> a = (r, c) => c == col ? m[r, 3] : m[r, c];
            return a(0, 0) * (a(1, 1) * a(2, 2) - a(1, 2) * a(2, 1))
                - a(0, 1) * (a(1, 0) * a(2, 2) - a(1, 2) * a(2, 0))
                + a(0, 2) * (a(1, 0) * a(2, 1) - a(1, 1) * a(2, 0));
        }
    }
}
