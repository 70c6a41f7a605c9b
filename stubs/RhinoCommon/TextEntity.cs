// Stand-in for Rhino's RhinoCommon, written for these plug-ins: TextEntity, whose Explode draws a box per character.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public class TextEntity
    {
        public Plane Plane { get; set; }
        public double TextHeight { get; set; }
        public string Text { get; set; }

        // No font renderer: one closed rectangle, TextHeight high and 0.6 TextHeight wide, per character that is
        // not a space, side by side along the plane's X axis from its origin.
        public Curve[] Explode()
        {
            List<Curve> curves = new List<Curve>();
            double h = TextHeight, w = 0.6 * TextHeight;
            string text = Text ?? "";
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ') continue;
                double x = i * w;
                Point3d a = Plane.PointAt(x, 0);
                curves.Add(new PolylineCurve(new[] { a, Plane.PointAt(x + w, 0), Plane.PointAt(x + w, h), Plane.PointAt(x, h), a }));
            }
            return curves.ToArray();
        }
    }
}
