// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the value types Interval and BoundingBox.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Interval
    {
        /// <summary>
        /// Read-only in this stub, unlike RhinoCommon, where T0 and T1 can be set.
        /// </summary>
        public double T0 { get; }
        public double T1 { get; }

        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double this[int index] => index == 0 ? T0 : index == 1 ? T1 : throw new IndexOutOfRangeException();
    }

    public struct BoundingBox
    {
        /// <summary>
        /// Read-only in this stub, unlike RhinoCommon, where Min and Max can be set.
        /// </summary>
        public Point3d Min { get; }
        public Point3d Max { get; }

        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        // The box around the points; an empty set gives Unset corners.
        public BoundingBox(IEnumerable<Point3d> points)
        {
            Min = Point3d.Unset;
            Max = Point3d.Unset;
            bool first = true;
            foreach (Point3d p in points)
            {
                if (first)
                {
                    Min = p;
                    Max = p;
                    first = false;
                    continue;
                }
                Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
                Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
            }
        }
    }
}
