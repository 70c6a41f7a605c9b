// Stand-in for Rhino's RhinoCommon, written for these plug-ins: the document's objects, their attributes and layers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>
    /// With only this member, a new ObjectAttributes here has ColorFromObject as its color source,
    /// while in Rhino a new one starts with ColorFromLayer.
    /// </summary>
    public enum ObjectColorSource
    {
        ColorFromObject
    }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public Color ObjectColor { get; set; }
        public ObjectColorSource ColorSource { get; set; }
    }

    public class RhinoObject
    {
        public Guid Id { get; } = Guid.NewGuid();
        public object Geometry { get; }
        public ObjectAttributes Attributes { get; }

        internal RhinoObject(object geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }
    }

    // The objects added to the document, in the order added.
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) => Add(brep, attributes);
        public Guid AddSurface(Surface surface, ObjectAttributes attributes = null) => Add(surface, attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes = null) => Add(curve, attributes);
        public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes = null) => Add(new Polyline(points), attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => Add(mesh, attributes);

        private Guid Add(object geometry, ObjectAttributes attributes)
        {
            RhinoObject o = new RhinoObject(geometry, attributes);
            objects.Add(o);
            return o.Id;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Layers by name; an index is the position in the table.
    public class LayerTable
    {
        private readonly List<string> names = new List<string>();

        public int Find(string layerName, bool ignoreDeletedLayers) => names.IndexOf(layerName);

        /// <summary>
        /// The color is not stored here, unlike Rhino, which keeps it as the new layer's color.
        /// </summary>
        public int Add(string layerName, Color layerColor)
        {
            names.Add(layerName);
            return names.Count - 1;
        }
    }
}
