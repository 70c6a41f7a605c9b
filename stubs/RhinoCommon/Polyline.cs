// Stand-in for Rhino's RhinoCommon, written for these plug-ins: Point3dList and Polyline, lists of points.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class Point3dList : List<Point3d>
    {
        public Point3dList()
        {
        }

        public Point3dList(IEnumerable<Point3d> points) : base(points)
        {
        }

        // The point of the list nearest to p (the first of equals); Unset for an empty list.
        public static Point3d ClosestPointInList(IEnumerable<Point3d> points, Point3d p)
        {
            Point3d best = Point3d.Unset;
            double bestDistance = double.MaxValue;
            foreach (Point3d q in points)
            {
                double d = q.DistanceTo(p);
                if (d < bestDistance)
                {
                    best = q;
                    bestDistance = d;
                }
            }
            return best;
        }
    }
}

namespace Rhino.Geometry
{
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline()
        {
        }

        public Polyline(IEnumerable<Point3d> points) : base(points)
        {
        }

        // At least 2 points, all valid, and no segment of zero length.
        public bool IsValid
        {
            get
            {
                if (Count < 2 || this.Any(p => !p.IsValid)) return false;
                for (int i = 1; i < Count; i++)
                    if (this[i] == this[i - 1]) return false;
                return true;
            }
        }

        // The first point repeated at the end, with at least 3 distinct points.
        public bool IsClosed => Count >= 4 && this[0] == this[Count - 1] && this.Distinct().Count() >= 3;

        public Line[] GetSegments()
        {
            Line[] lines = new Line[Math.Max(0, Count - 1)];
            for (int i = 0; i < lines.Length; i++) lines[i] = new Line(this[i], this[i + 1]);
            return lines;
        }

        public Polyline Duplicate() => new Polyline(this);

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++)
            {
                Point3d p = this[i];
                p.Transform(xform);
                this[i] = p;
            }
            return true;
        }

        // Segment midpoints averaged by segment length (the plain average when there is no length).
        public Point3d CenterPoint()
        {
            if (Count == 0) return Point3d.Unset;
            Point3d sum = Point3d.Origin;
            double total = 0;
            foreach (Line s in GetSegments())
            {
                sum += s.PointAt(0.5) * s.Length;
                total += s.Length;
            }
            if (total > 0) return sum / total;
            return new Point3d(this.Average(p => p.X), this.Average(p => p.Y), this.Average(p => p.Z));
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    }
}
