// Stand-in for Rhino's RhinoCommon mesh, written for these plug-ins: Mesh (single precision vertices,
// faces, n-gons; weld, append, unify normals, transform, bounding box, triangulation of a closed
// polyline), the MeshFace value and MeshNgon.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }

        public MeshFace(int a, int b, int c) : this(a, b, c, c)
        {
        }

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public bool IsQuad => C != D;

        internal int[] Corners() => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
        internal MeshFace Flip() => IsQuad ? new MeshFace(A, D, C, B) : new MeshFace(A, C, B);
    }

    public class MeshNgon
    {
        internal readonly uint[] Vertices, Faces;

        internal MeshNgon(IEnumerable<int> vertices, IEnumerable<int> faces)
        {
            Vertices = vertices.Select(i => (uint)i).ToArray();
            Faces = faces.Select(i => (uint)i).ToArray();
        }

        public static MeshNgon Create(IList<int> vertexIndexList, IList<int> faceIndexList)
        {
            return new MeshNgon(vertexIndexList, faceIndexList);
        }

        public uint[] BoundaryVertexIndexList() => (uint[])Vertices.Clone();
        public uint[] FaceIndexList() => (uint[])Faces.Clone();
    }

    public class Mesh
    {
        internal List<Point3f> V = new List<Point3f>();
        internal readonly List<MeshFace> F = new List<MeshFace>();
        internal readonly List<MeshNgon> N = new List<MeshNgon>();
        private MeshTopology topology;
        private Vector3f[] faceNormals;

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList();
            FaceNormals = new MeshFaceNormalList(this);
            TopologyVertices = new MeshTopologyVertexList(this);
            TopologyEdges = new MeshTopologyEdgeList(this);
            Ngons = new MeshNgonList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshTopologyVertexList TopologyVertices { get; }
        public MeshTopologyEdgeList TopologyEdges { get; }
        public MeshNgonList Ngons { get; }

        // Topology and face normals are worked out when first read after a change.
        internal MeshTopology Topology => topology ?? (topology = new MeshTopology(this));
        internal Vector3f[] FaceNormalArray => faceNormals ?? (faceNormals = Enumerable.Range(0, F.Count).Select(FaceNormal).ToArray());

        internal void Changed()
        {
            topology = null;
            faceNormals = null;
        }

        internal static Point3f ToFloat(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);

        // Position key; -0 counts as 0.
        internal static (float, float, float) Key(Point3f p) => (p.X == 0 ? 0f : p.X, p.Y == 0 ? 0f : p.Y, p.Z == 0 ? 0f : p.Z);

        // Triangle (B-A)x(C-A), quad (C-A)x(D-B), unitized (zero when the face has no area).
        private Vector3f FaceNormal(int i)
        {
            MeshFace f = F[i];
            Point3d a = V[f.A], b = V[f.B], c = V[f.C], d = V[f.D];
            Vector3d n = f.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
            if (!n.Unitize()) n = new Vector3d(0, 0, 0);
            return new Vector3f((float)n.X, (float)n.Y, (float)n.Z);
        }

        // Vertices at the same position become one and unused vertices go; the angle is not used,
        // so no crease is kept. Face order and n-gons stay, with renumbered vertex indices.
        public bool Weld(double angleToleranceRadians)
        {
            bool[] used = new bool[V.Count];
            foreach (MeshFace f in F)
                foreach (int c in f.Corners())
                    used[c] = true;
            foreach (MeshNgon ng in N)
                foreach (uint v in ng.Vertices)
                    used[v] = true;
            int[] map = new int[V.Count];
            List<Point3f> kept = new List<Point3f>();
            Dictionary<(float, float, float), int> byPosition = new Dictionary<(float, float, float), int>();
            for (int i = 0; i < V.Count; i++)
            {
                if (!used[i]) continue;
                if (!byPosition.TryGetValue(Key(V[i]), out map[i]))
                {
                    map[i] = kept.Count;
                    byPosition.Add(Key(V[i]), kept.Count);
                    kept.Add(V[i]);
                }
            }
            V = kept;
            for (int i = 0; i < F.Count; i++)
                F[i] = new MeshFace(map[F[i].A], map[F[i].B], map[F[i].C], map[F[i].D]);
            for (int i = 0; i < N.Count; i++)
                N[i] = new MeshNgon(N[i].Vertices.Select(v => map[v]), N[i].Faces.Select(f => (int)f));
            Changed();
            return true;
        }

        // Adds the other mesh's vertices, faces and n-gons, their indices shifted past this mesh's.
        public void Append(Mesh other)
        {
            int nv = V.Count, nf = F.Count;
            List<MeshFace> faces = other.F.ToList();
            List<MeshNgon> ngons = other.N.ToList();
            V.AddRange(other.V.ToList());
            foreach (MeshFace f in faces)
                F.Add(new MeshFace(f.A + nv, f.B + nv, f.C + nv, f.D + nv));
            foreach (MeshNgon ng in ngons)
                N.Add(new MeshNgon(ng.Vertices.Select(v => (int)v + nv), ng.Faces.Select(f => (int)f + nf)));
            Changed();
        }

        // Walks each edge-connected group of faces from its first face and flips the faces that run
        // a shared edge in the same direction as the face reached from; returns how many flipped.
        public int UnifyNormals()
        {
            MeshTopology t = Topology;
            bool[] seen = new bool[F.Count];
            int flipped = 0;
            for (int s = 0; s < F.Count; s++)
            {
                if (seen[s]) continue;
                seen[s] = true;
                Queue<int> queue = new Queue<int>();
                queue.Enqueue(s);
                while (queue.Count > 0)
                {
                    int[] c = F[queue.Dequeue()].Corners();
                    for (int k = 0; k < c.Length; k++)
                    {
                        int a = t.VertexTopo[c[k]], b = t.VertexTopo[c[(k + 1) % c.Length]];
                        int e = t.EdgeIndex(a, b);
                        if (e < 0) continue;
                        foreach (int g in t.EdgeFaces[e])
                        {
                            if (seen[g]) continue;
                            seen[g] = true;
                            int[] d = F[g].Corners();
                            bool same = false;
                            for (int j = 0; j < d.Length; j++)
                                same |= t.VertexTopo[d[j]] == a && t.VertexTopo[d[(j + 1) % d.Length]] == b;
                            if (same)
                            {
                                F[g] = F[g].Flip();
                                flipped++;
                            }
                            queue.Enqueue(g);
                        }
                    }
                }
            }
            if (flipped > 0) Changed();
            return flipped;
        }

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < V.Count; i++)
            {
                Point3d p = V[i];
                p.Transform(xform);
                V[i] = ToFloat(p);
            }
            Changed();
            return true;
        }

        // An empty mesh gives a box from Unset to Unset.
        public BoundingBox GetBoundingBox(bool accurate)
        {
            if (V.Count == 0) return new BoundingBox(Point3d.Unset, Point3d.Unset);
            return new BoundingBox(new Point3d(V.Min(p => p.X), V.Min(p => p.Y), V.Min(p => p.Z)),
                new Point3d(V.Max(p => p.X), V.Max(p => p.Y), V.Max(p => p.Z)));
        }

        // Walking the faces in order: each n-gon when its first face is met, and each face in no
        // n-gon as a one-face n-gon whose outline is its corners.
        public IEnumerable<MeshNgon> GetNgonAndFacesEnumerable()
        {
            int[] ngonOf = Ngons.FaceNgons();
            bool[] given = new bool[N.Count];
            List<MeshNgon> list = new List<MeshNgon>();
            for (int f = 0; f < F.Count; f++)
            {
                int k = ngonOf[f];
                if (k < 0)
                    list.Add(new MeshNgon(F[f].Corners(), new[] { f }));
                else if (!given[k])
                {
                    given[k] = true;
                    list.Add(N[k]);
                }
            }
            return list;
        }

        // The outline (repeated and closing points dropped) cut into triangles by ear clipping in
        // its fitted plane; the triangles run the way the outline does. Null when that fails.
        public static Mesh CreateFromClosedPolyline(Polyline polyline)
        {
            if (polyline == null || !polyline.IsClosed) return null;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < polyline.Count - 1; i++)
                if (pts.Count == 0 || polyline[i] != pts[pts.Count - 1])
                    pts.Add(polyline[i]);
            while (pts.Count > 1 && pts[pts.Count - 1] == pts[0])
                pts.RemoveAt(pts.Count - 1);
            Plane plane;
            if (pts.Count < 3 || Plane.FitPlaneToPoints(pts, out plane) != PlaneFitResult.Success) return null;
            int n = pts.Count;
            double[] x = pts.Select(p => Vector3d.Multiply(p - plane.Origin, plane.XAxis)).ToArray();
            double[] y = pts.Select(p => Vector3d.Multiply(p - plane.Origin, plane.YAxis)).ToArray();
            Func<int, int, int, double> cross = (a, b, c) => (x[b] - x[a]) * (y[c] - y[a]) - (y[b] - y[a]) * (x[c] - x[a]);
            double area = 0;
            for (int i = 1; i < n - 1; i++)
                area += cross(0, i, i + 1);
            if (area == 0) return null;
            double sign = Math.Sign(area), eps = Math.Abs(area) * 1e-10;

            Mesh mesh = new Mesh();
            mesh.Vertices.AddVertices(pts);
            List<int> left = Enumerable.Range(0, n).ToList();
            // Corners where the outline turns back on itself (zero-width spikes, near-repeated
            // points) are dropped first.
            for (int k = 0; left.Count >= 3 && k < left.Count; k++)
            {
                int m = left.Count, a = left[(k + m - 1) % m], b = left[k], c = left[(k + 1) % m];
                if (Math.Abs(cross(a, b, c)) <= eps && (x[b] - x[a]) * (x[c] - x[b]) + (y[b] - y[a]) * (y[c] - y[b]) <= eps)
                {
                    left.RemoveAt(k);
                    k = -1;
                }
            }
            while (left.Count >= 3)
            {
                int m = left.Count, ear = -1, flat = -1, smallest = -1;
                for (int k = 0; k < m && ear < 0; k++)
                {
                    int a = left[(k + m - 1) % m], b = left[k], c = left[(k + 1) % m];
                    double turn = sign * cross(a, b, c);
                    if (Math.Abs(turn) <= eps && flat < 0) flat = k;
                    if (turn <= eps) continue;
                    if (smallest < 0 || turn < sign * cross(left[(smallest + m - 1) % m], left[smallest], left[(smallest + 1) % m])) smallest = k;
                    bool blocked = false;
                    foreach (int j in left)
                    {
                        if (pts[j] == pts[a] || pts[j] == pts[b] || pts[j] == pts[c]) continue;
                        blocked |= sign * cross(a, b, j) >= -eps && sign * cross(b, c, j) >= -eps && sign * cross(c, a, j) >= -eps;
                    }
                    if (!blocked) ear = k;
                }
                // With no ear left (an outline that crosses itself), a corner where the outline
                // runs straight on goes without a triangle, else the smallest convex corner is cut;
                // a remainder with no convex corner runs the wrong way and is left out.
                if (ear < 0 && flat >= 0)
                {
                    left.RemoveAt(flat);
                    continue;
                }
                if (ear < 0) ear = smallest;
                if (ear < 0) break;
                mesh.Faces.AddFace(left[(ear + m - 1) % m], left[ear], left[(ear + 1) % m]);
                left.RemoveAt(ear);
            }
            return mesh.F.Count > 0 ? mesh : null;
        }
    }
}
