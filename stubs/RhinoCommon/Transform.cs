// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the 4x4 Transform value.
using System;

namespace Rhino.Geometry
{
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        /// <summary>
        /// Set only here; RhinoCommon's Transform indexer also reads an entry.
        /// </summary>
        public double this[int row, int column]
        {
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; case 15: M33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        // Maps origin + u*X + v*Y + w*Z of plane a to the same u, v, w in plane b.
        public static Transform PlaneToPlane(Plane a, Plane b)
        {
            Vector3d[] fa = { a.XAxis, a.YAxis, a.ZAxis };
            Vector3d[] fb = { b.XAxis, b.YAxis, b.ZAxis };
            Transform t = new Transform();
            for (int r = 0; r < 3; r++)
            {
                double move = b.Origin[r];
                for (int c = 0; c < 3; c++)
                {
                    double m = 0;
                    for (int i = 0; i < 3; i++) m += fb[i][r] * fa[i][c];
                    t[r, c] = m;
                    move -= m * a.Origin[c];
                }
                t[r, 3] = move;
            }
            t.M33 = 1;
            return t;
        }
    }
}
