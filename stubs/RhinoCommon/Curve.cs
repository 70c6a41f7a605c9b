// Stand-in for Rhino's RhinoCommon, written for these plug-ins: Curve and its kinds PolylineCurve, LineCurve and
// NurbsCurve (degree 1), each held as the polyline it passes through.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
    public enum CurveOrientation
    {
        Undefined = 0,
        Clockwise = -1,
        CounterClockwise = 1
    }

    public abstract class Curve
    {
        internal readonly Polyline Points;

        protected Curve(IEnumerable<Point3d> points)
        {
            Points = new Polyline(points);
        }

        public bool IsValid => Points.IsValid;
        public bool IsClosed => Points.IsClosed;
        public Point3d PointAtStart => Points.Count > 0 ? Points[0] : Point3d.Unset;

        /// <summary>
        /// Every curve here is stored as points, so any curve with two or more points gives a
        /// polyline; RhinoCommon returns false for curves that are not polylines, such as arcs or
        /// smooth NURBS curves.
        /// </summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = Points.Count < 2 ? null : Points.Duplicate();
            return polyline != null;
        }

        public abstract Curve DuplicateCurve();

        public bool Transform(Transform xform) => Points.Transform(xform);

        // The closest pair of points between the two curves, segment by segment.
        public bool ClosestPoints(Curve other, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            pointOnThisCurve = Point3d.Unset;
            pointOnOtherCurve = Point3d.Unset;
            double best = double.MaxValue;
            foreach (Line a in Segments(Points))
            {
                foreach (Line b in Segments(other.Points))
                {
                    Point3d pa, pb;
                    ClosestPointsOfSegments(a, b, out pa, out pb);
                    if (pa.DistanceTo(pb) < best)
                    {
                        best = pa.DistanceTo(pb);
                        pointOnThisCurve = pa;
                        pointOnOtherCurve = pb;
                    }
                }
            }
            return best < double.MaxValue;
        }

        // Segments of a polyline; a single point counts as a segment of no length.
        private static Line[] Segments(Polyline points)
        {
            return points.Count == 1 ? new[] { new Line(points[0], points[0]) } : points.GetSegments();
        }

        // Either both points are inside their segments (the closest points of the infinite lines), or one is an end.
        private static void ClosestPointsOfSegments(Line a, Line b, out Point3d pa, out Point3d pb)
        {
            double ta, tb;
            if (Intersection.LineLine(a, b, out ta, out tb) && ta >= 0 && ta <= 1 && tb >= 0 && tb <= 1)
            {
                pa = a.PointAt(ta);
                pb = b.PointAt(tb);
                return;
            }
            var pairs = new[]
            {
                Tuple.Create(a.From, b.ClosestPoint(a.From, true)),
                Tuple.Create(a.To, b.ClosestPoint(a.To, true)),
                Tuple.Create(a.ClosestPoint(b.From, true), b.From),
                Tuple.Create(a.ClosestPoint(b.To, true), b.To)
            };
            var best = pairs.OrderBy(p => p.Item1.DistanceTo(p.Item2)).First();
            pa = best.Item1;
            pb = best.Item2;
        }

        // The sign of the area enclosed in the plane's frame; Undefined for an open curve.
        public CurveOrientation ClosedCurveOrientation(Plane plane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            double area = 0;
            for (int i = 0; i + 1 < Points.Count; i++)
            {
                Vector3d a = Points[i] - plane.Origin, b = Points[i + 1] - plane.Origin;
                double ax = Vector3d.Multiply(a, plane.XAxis), ay = Vector3d.Multiply(a, plane.YAxis);
                double bx = Vector3d.Multiply(b, plane.XAxis), by = Vector3d.Multiply(b, plane.YAxis);
                area += ax * by - bx * ay;
            }
            return area > 0 ? CurveOrientation.CounterClockwise : area < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
        }

        // Chains curves whose ends meet within the document's absolute tolerance, reversing where needed.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<List<Point3d>> left = inputCurves.Where(c => c != null && c.Points.Count > 0).Select(c => c.Points.ToList()).ToList();
            List<Curve> joined = new List<Curve>();
            while (left.Count > 0)
            {
                List<Point3d> chain = left[0];
                left.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol))
                {
                    grown = false;
                    for (int i = 0; i < left.Count && !grown; i++)
                    {
                        List<Point3d> c = left[i];
                        Point3d start = chain[0], end = chain[chain.Count - 1];
                        grown = true;
                        if (c.Count > 2 && c[0].DistanceTo(c[c.Count - 1]) <= tol) grown = false;
                        else if (end.DistanceTo(c[0]) <= tol) chain.AddRange(c.Skip(1));
                        else if (end.DistanceTo(c[c.Count - 1]) <= tol) chain.AddRange(Enumerable.Reverse(c).Skip(1));
                        else if (start.DistanceTo(c[c.Count - 1]) <= tol) chain.InsertRange(0, c.Take(c.Count - 1));
                        else if (start.DistanceTo(c[0]) <= tol) chain.InsertRange(0, Enumerable.Reverse(c).Take(c.Count - 1));
                        else grown = false;
                        if (grown) left.RemoveAt(i);
                    }
                }
                if (chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol) chain[chain.Count - 1] = chain[0];
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        public override Curve DuplicateCurve() => new PolylineCurve(Points);
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to })
        {
        }

        public override Curve DuplicateCurve() => new LineCurve(Points[0], Points[1]);
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points)
        {
        }

        public override Curve DuplicateCurve() => new NurbsCurve(Points);
    }
}
