// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the Line value.
using System;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Point3d From { get; }
        public Point3d To { get; }

        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Vector3d Direction => To - From;
        public double Length => From.DistanceTo(To);
        public bool IsValid => From.IsValid && To.IsValid && From != To;

        public Point3d PointAt(double t) => From + (To - From) * t;

        // The point nearest to p on the infinite line, or on the segment; From when the line has no length.
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            Vector3d d = Direction;
            double dd = Vector3d.Multiply(d, d);
            double t = dd == 0 ? 0 : Vector3d.Multiply(p - From, d) / dd;
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }
    }
}
