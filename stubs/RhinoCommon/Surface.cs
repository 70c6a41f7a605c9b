// Stand-in for Rhino's RhinoCommon, written for these plug-ins: Surface and its kind PlaneSurface.
using System;

namespace Rhino.Geometry
{
    public abstract class Surface
    {
        public abstract Interval Domain(int direction);
        public abstract Point3d PointAt(double u, double v);
        public abstract Vector3d NormalAt(double u, double v);
    }

    public class PlaneSurface : Surface
    {
        private readonly Plane plane;
        private readonly Interval x, y;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            this.plane = plane;
            x = xExtents;
            y = yExtents;
        }

        public override Interval Domain(int direction) => direction == 0 ? x : y;

        // Also outside the extents.
        public override Point3d PointAt(double u, double v) => plane.PointAt(u, v);

        public override Vector3d NormalAt(double u, double v) => plane.Normal;
    }
}
