// Stand-in for Rhino's RhinoCommon, written for these plug-ins: Intersection of lines and planes.
using System;

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        // t on the infinite line; parallel: false and t = NaN.
        public static bool LinePlane(Line line, Plane plane, out double lineParameter)
        {
            Vector3d d = line.Direction;
            double denominator = Vector3d.Multiply(d, plane.Normal);
            if (Math.Abs(denominator) <= RhinoMath.ZeroTolerance * d.Length)
            {
                lineParameter = double.NaN;
                return false;
            }
            lineParameter = Vector3d.Multiply(plane.Origin - line.From, plane.Normal) / denominator;
            return true;
        }

        // The line runs along a.Normal x b.Normal with unit length, from the point nearest to a's origin.
        public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
        {
            intersectionLine = new Line();
            Vector3d na = planeA.Normal, nb = planeB.Normal, u = Vector3d.CrossProduct(na, nb);
            double uu = Vector3d.Multiply(u, u);
            if (u.Length <= RhinoMath.ZeroTolerance) return false;
            double da = Vector3d.Multiply(na, (Vector3d)planeA.Origin), db = Vector3d.Multiply(nb, (Vector3d)planeB.Origin);
            Vector3d p = (Vector3d.CrossProduct(nb, u) * da + Vector3d.CrossProduct(u, na) * db) / uu;
            Point3d onLine = new Point3d(p.X, p.Y, p.Z);
            u.Unitize();
            onLine += u * Vector3d.Multiply(planeA.Origin - onLine, u);
            intersectionLine = new Line(onLine, onLine + u);
            return true;
        }

        // On failure the point is Point3d.Origin.
        public static bool PlanePlanePlane(Plane planeA, Plane planeB, Plane planeC, out Point3d intersectionPoint)
        {
            intersectionPoint = Point3d.Origin;
            Vector3d na = planeA.Normal, nb = planeB.Normal, nc = planeC.Normal;
            double det = Vector3d.Multiply(na, Vector3d.CrossProduct(nb, nc));
            if (Math.Abs(det) <= RhinoMath.ZeroTolerance) return false;
            double da = Vector3d.Multiply(na, (Vector3d)planeA.Origin);
            double db = Vector3d.Multiply(nb, (Vector3d)planeB.Origin);
            double dc = Vector3d.Multiply(nc, (Vector3d)planeC.Origin);
            Vector3d p = (Vector3d.CrossProduct(nb, nc) * da + Vector3d.CrossProduct(nc, na) * db + Vector3d.CrossProduct(na, nb) * dc) / det;
            intersectionPoint = new Point3d(p.X, p.Y, p.Z);
            return true;
        }

        // Parameters of the closest points on the infinite lines; parallel (or no length): false, both 0.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            a = 0;
            b = 0;
            Vector3d d1 = lineA.Direction, d2 = lineB.Direction, r = lineA.From - lineB.From;
            double aa = Vector3d.Multiply(d1, d1), ab = Vector3d.Multiply(d1, d2), bb = Vector3d.Multiply(d2, d2);
            double ar = Vector3d.Multiply(d1, r), br = Vector3d.Multiply(d2, r);
            double denominator = aa * bb - ab * ab;
            if (aa == 0 || bb == 0 || denominator <= RhinoMath.ZeroTolerance * aa * bb) return false;
            a = (ab * br - bb * ar) / denominator;
            b = (aa * br - ab * ar) / denominator;
            return true;
        }
    }
}
