// Stand-in for Rhino's RhinoCommon, written for these plug-ins: Brep as a list of planar faces (each a closed
// Polyline), the Box and Cylinder values that make them, and LoftType.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum LoftType
    {
        Normal
    }

    public class Brep
    {
        public List<Polyline> Faces { get; } = new List<Polyline>();

        public Brep DuplicateBrep()
        {
            Brep b = new Brep();
            b.Faces.AddRange(Faces.Select(f => f.Duplicate()));
            return b;
        }

        public bool Transform(Transform xform)
        {
            foreach (Polyline f in Faces) f.Transform(xform);
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Faces.SelectMany(f => f));

        // One face per closed curve whose points lie in one plane within the document's tolerance; a curve that lies
        // inside another curve of the same plane is not a face but that face's hole.
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Polyline> loops = new List<Polyline>();
            List<Plane> planes = new List<Plane>();
            foreach (Curve c in inputLoops)
            {
                Plane plane;
                if (c == null || !c.IsClosed || Plane.FitPlaneToPoints(c.Points, out plane) != PlaneFitResult.Success) continue;
                if (c.Points.Any(p => Math.Abs(Vector3d.Multiply(p - plane.Origin, plane.Normal)) > tol)) continue;
                loops.Add(c.Points.Duplicate());
                planes.Add(plane);
            }
            List<Brep> breps = new List<Brep>();
            for (int i = 0; i < loops.Count; i++)
            {
                if (Enumerable.Range(0, loops.Count).Any(j => j != i && Inside(loops[i], loops[j], planes[j], tol))) continue;
                Polyline face = loops[i];
                for (int j = 0; j < loops.Count; j++)
                    if (j != i && Inside(loops[j], loops[i], planes[i], tol)) face = Bridge(face, loops[j], planes[i]);
                breps.Add(FromFaces(face));
            }
            return breps.ToArray();
        }

        // Every point of inner lies in the plane of outer and inside outer (an odd count of crossings along the plane's X).
        private static bool Inside(Polyline inner, Polyline outer, Plane plane, double tol)
        {
            Func<Point3d, double> x = p => Vector3d.Multiply(p - plane.Origin, plane.XAxis);
            Func<Point3d, double> y = p => Vector3d.Multiply(p - plane.Origin, plane.YAxis);
            foreach (Point3d p in inner)
            {
                if (Math.Abs(Vector3d.Multiply(p - plane.Origin, plane.Normal)) > tol) return false;
                int crossings = outer.GetSegments().Count(s => (y(s.From) > y(p)) != (y(s.To) > y(p))
                    && x(p) < x(s.From) + (y(p) - y(s.From)) * (x(s.To) - x(s.From)) / (y(s.To) - y(s.From)));
                if (crossings % 2 == 0) return false;
            }
            return true;
        }

        // The outline with the hole cut in: a bridge from an outer corner to the hole's nearest corner, round the hole
        // the other way, and back along the bridge.
        private static Polyline Bridge(Polyline outline, Polyline hole, Plane plane)
        {
            int i = 0, k = 0;
            for (int a = 0; a + 1 < outline.Count; a++)
                for (int b = 0; b + 1 < hole.Count; b++)
                    if (outline[a].DistanceTo(hole[b]) < outline[i].DistanceTo(hole[k])) { i = a; k = b; }
            List<Point3d> round = hole.Skip(k).Concat(hole.Skip(1).Take(k)).ToList();
            if (new PolylineCurve(hole).ClosedCurveOrientation(plane) == new PolylineCurve(outline).ClosedCurveOrientation(plane)) round.Reverse();
            return new Polyline(outline.Take(i + 1).Concat(round).Concat(outline.Skip(i)));
        }

        // One brep of quads between matching points of consecutive curves (and the last and first when closed).
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            List<Polyline> sections = curves.Select(c => c.Points).ToList();
            if (closed && sections.Count > 2) sections.Add(sections[0]);
            Brep brep = new Brep();
            for (int i = 0; i + 1 < sections.Count; i++)
            {
                Polyline a = sections[i], b = sections[i + 1];
                for (int k = 0; k + 1 < Math.Min(a.Count, b.Count); k++)
                    brep.Faces.Add(new Polyline(new[] { a[k], a[k + 1], b[k + 1], b[k], a[k] }));
            }
            return brep.Faces.Count == 0 ? new Brep[0] : new[] { brep };
        }

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            Brep brep = new Brep();
            foreach (Brep b in brepsToJoin) brep.Faces.AddRange(b.Faces.Select(f => f.Duplicate()));
            return new[] { brep };
        }

        internal static Brep FromFaces(params Polyline[] faces)
        {
            Brep b = new Brep();
            b.Faces.AddRange(faces);
            return b;
        }
    }

    public struct Box
    {
        public Plane Plane { get; }
        public Interval X { get; }
        public Interval Y { get; }
        public Interval Z { get; }

        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        // The six faces, each running counterclockwise seen from outside.
        public Brep ToBrep()
        {
            Box box = this;
            Func<int, int, int, Point3d> c = (i, j, k) => box.Plane.PointAt(box.X[i], box.Y[j], box.Z[k]);
            Func<Point3d, Point3d, Point3d, Point3d, Polyline> quad = (a, b, d, e) => new Polyline(new[] { a, b, d, e, a });
            return Brep.FromFaces(
                quad(c(0, 0, 0), c(0, 1, 0), c(1, 1, 0), c(1, 0, 0)),
                quad(c(0, 0, 1), c(1, 0, 1), c(1, 1, 1), c(0, 1, 1)),
                quad(c(0, 0, 0), c(1, 0, 0), c(1, 0, 1), c(0, 0, 1)),
                quad(c(0, 1, 0), c(0, 1, 1), c(1, 1, 1), c(1, 1, 0)),
                quad(c(0, 0, 0), c(0, 0, 1), c(0, 1, 1), c(0, 1, 0)),
                quad(c(1, 0, 0), c(1, 1, 0), c(1, 1, 1), c(1, 0, 1)));
        }
    }

    public struct Cylinder
    {
        public Circle BaseCircle { get; }
        public double Height { get; }

        public Cylinder(Circle baseCircle, double height)
        {
            BaseCircle = baseCircle;
            Height = height;
        }

        // The side faces of a 32-sided prism from the circle (first corner at t = 0) along its normal by Height,
        // and the caps asked for.
        public Brep ToBrep(bool capBottom, bool capTop)
        {
            const int sides = 32;
            Polyline bottom = new Polyline(), top = new Polyline();
            for (int k = 0; k <= sides; k++)
            {
                Point3d p = BaseCircle.PointAt(2 * Math.PI * (k % sides) / sides);
                bottom.Add(p);
                top.Add(p + BaseCircle.Plane.Normal * Height);
            }
            Brep brep = new Brep();
            for (int k = 0; k < sides; k++)
                brep.Faces.Add(new Polyline(new[] { bottom[k], bottom[k + 1], top[k + 1], top[k], bottom[k] }));
            if (capBottom) brep.Faces.Add(bottom);
            if (capTop) brep.Faces.Add(top);
            return brep;
        }
    }
}
