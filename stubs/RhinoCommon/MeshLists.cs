// Stand-in for Rhino's RhinoCommon mesh, written for these plug-ins: the lists a Mesh hands out
// (vertices, faces, vertex and face normals, topology vertices and edges, n-gons) and the topology
// they read, worked out again after every change of the mesh.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
    // Topology vertices: one per position, numbered by their first mesh vertex. Edges: one per pair
    // of topology vertices a face side joins, numbered as met going through the faces and sides.
    internal class MeshTopology
    {
        internal readonly int[] VertexTopo;
        internal readonly List<int> FirstVertex = new List<int>();
        internal readonly List<List<int>> VertexFaces = new List<List<int>>();
        internal readonly List<int[]> Edges = new List<int[]>();
        internal readonly List<List<int>> EdgeFaces = new List<List<int>>();
        private readonly Dictionary<(int, int), int> edgeIndex = new Dictionary<(int, int), int>();

        internal MeshTopology(Mesh mesh)
        {
            VertexTopo = new int[mesh.V.Count];
            Dictionary<(float, float, float), int> byPosition = new Dictionary<(float, float, float), int>();
            for (int i = 0; i < VertexTopo.Length; i++)
            {
                if (!byPosition.TryGetValue(Mesh.Key(mesh.V[i]), out VertexTopo[i]))
                {
                    VertexTopo[i] = FirstVertex.Count;
                    byPosition.Add(Mesh.Key(mesh.V[i]), FirstVertex.Count);
                    FirstVertex.Add(i);
                    VertexFaces.Add(new List<int>());
                }
            }
            for (int f = 0; f < mesh.F.Count; f++)
            {
                int[] c = mesh.F[f].Corners();
                for (int k = 0; k < c.Length; k++)
                {
                    int a = VertexTopo[c[k]], b = VertexTopo[c[(k + 1) % c.Length]];
                    AddOnce(VertexFaces[a], f);
                    if (a == b) continue;
                    int e = EdgeIndex(a, b);
                    if (e < 0)
                    {
                        e = Edges.Count;
                        edgeIndex.Add((Math.Min(a, b), Math.Max(a, b)), e);
                        Edges.Add(new[] { a, b });
                        EdgeFaces.Add(new List<int>());
                    }
                    AddOnce(EdgeFaces[e], f);
                }
            }
        }

        // Faces come in ascending order, so a face already listed is the last one.
        private static void AddOnce(List<int> faces, int f)
        {
            if (faces.Count == 0 || faces[faces.Count - 1] != f) faces.Add(f);
        }

        internal int EdgeIndex(int a, int b) => edgeIndex.TryGetValue((Math.Min(a, b), Math.Max(a, b)), out int e) ? e : -1;
    }

    public class MeshVertexList
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.V.Count;
        public Point3f this[int index] => mesh.V[index];

        public int Add(double x, double y, double z)
        {
            mesh.V.Add(new Point3f((float)x, (float)y, (float)z));
            mesh.Changed();
            return mesh.V.Count - 1;
        }

        public void AddVertices(IEnumerable<Point3d> vertices)
        {
            mesh.V.AddRange(vertices.Select(Mesh.ToFloat).ToList());
            mesh.Changed();
        }

        public Point3d[] ToPoint3dArray() => mesh.V.Select(p => (Point3d)p).ToArray();

        // Each vertex not yet moved gathers the later ones closer than distance, and the group
        // moves to its average; returns how many vertices changed position.
        public int Align(double distance)
        {
            List<Point3f> v = mesh.V;
            bool[] done = new bool[v.Count];
            int moved = 0;
            for (int i = 0; i < v.Count; i++)
            {
                if (done[i]) continue;
                List<int> group = new List<int> { i };
                for (int j = i + 1; j < v.Count; j++)
                    if (!done[j] && v[i].DistanceTo(v[j]) < distance)
                    {
                        done[j] = true;
                        group.Add(j);
                    }
                if (group.Count < 2) continue;
                Point3f p = Mesh.ToFloat(new Point3d(group.Average(k => v[k].X), group.Average(k => v[k].Y), group.Average(k => v[k].Z)));
                foreach (int k in group)
                {
                    if (v[k].X != p.X || v[k].Y != p.Y || v[k].Z != p.Z) moved++;
                    v[k] = p;
                }
            }
            if (moved > 0) mesh.Changed();
            return moved;
        }
    }

    public class MeshFaceList
    {
        private readonly Mesh mesh;

        internal MeshFaceList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.F.Count;
        public MeshFace this[int index] => mesh.F[index];

        public int AddFace(int a, int b, int c) => AddFace(new MeshFace(a, b, c));
        public int AddFace(int a, int b, int c, int d) => AddFace(new MeshFace(a, b, c, d));

        private int AddFace(MeshFace face)
        {
            mesh.F.Add(face);
            mesh.Changed();
            return mesh.F.Count - 1;
        }

        public void AddFaces(IEnumerable<MeshFace> faces)
        {
            mesh.F.AddRange(faces.ToList());
            mesh.Changed();
        }

        // A triangle gives d = c.
        public bool GetFaceVertices(int faceIndex, out Point3f a, out Point3f b, out Point3f c, out Point3f d)
        {
            MeshFace f = mesh.F[faceIndex];
            a = mesh.V[f.A];
            b = mesh.V[f.B];
            c = mesh.V[f.C];
            d = mesh.V[f.D];
            return true;
        }

        public Point3d GetFaceCenter(int faceIndex)
        {
            int[] c = mesh.F[faceIndex].Corners();
            Point3d sum = new Point3d(0, 0, 0);
            foreach (int v in c)
                sum += (Point3d)mesh.V[v];
            return sum / c.Length;
        }

        public IEnumerator<MeshFace> GetEnumerator() => mesh.F.GetEnumerator();
    }

    // Only the list type: nothing reads vertex normals.
    public class MeshVertexNormalList
    {
        internal MeshVertexNormalList()
        {
        }
    }

    public class MeshFaceNormalList
    {
        private readonly Mesh mesh;

        internal MeshFaceNormalList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public Vector3f this[int index] => mesh.FaceNormalArray[index];

        // The normals are always those of the mesh as it is, so this only works them out now.
        public bool ComputeFaceNormals() => mesh.FaceNormalArray.Length == mesh.F.Count;
    }

    public class MeshTopologyVertexList
    {
        private readonly Mesh mesh;

        internal MeshTopologyVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Topology.FirstVertex.Count;
        public int TopologyVertexIndex(int vertexIndex) => mesh.Topology.VertexTopo[vertexIndex];
        public int[] ConnectedFaces(int topologyVertexIndex) => mesh.Topology.VertexFaces[topologyVertexIndex].ToArray();

        // The edge order around a vertex is not kept, since nothing here reads it.
        public bool SortEdges() => mesh.Topology != null;
    }

    public class MeshTopologyEdgeList
    {
        private readonly Mesh mesh;

        internal MeshTopologyEdgeList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.Topology.Edges.Count;
        public int GetEdgeIndex(int topologyVertex1, int topologyVertex2) => mesh.Topology.EdgeIndex(topologyVertex1, topologyVertex2);

        // No faces for an index that is no edge, such as the -1 of two vertices not joined.
        public int[] GetConnectedFaces(int topologyEdgeIndex)
        {
            List<List<int>> faces = mesh.Topology.EdgeFaces;
            return topologyEdgeIndex >= 0 && topologyEdgeIndex < faces.Count ? faces[topologyEdgeIndex].ToArray() : new int[0];
        }

        // From the edge's first met topology vertex to its second.
        public Line EdgeLine(int topologyEdgeIndex)
        {
            MeshTopology t = mesh.Topology;
            int[] e = t.Edges[topologyEdgeIndex];
            return new Line(mesh.V[t.FirstVertex[e[0]]], mesh.V[t.FirstVertex[e[1]]]);
        }
    }

    public class MeshNgonList
    {
        private readonly Mesh mesh;

        internal MeshNgonList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public void AddNgons(IEnumerable<MeshNgon> ngons)
        {
            mesh.N.AddRange(ngons.ToList());
        }

        public int NgonIndexFromFaceIndex(int meshFaceIndex) => mesh.N.FindIndex(ng => ng.Faces.Contains((uint)meshFaceIndex));

        // For each face, the n-gon that holds it (the first one) or -1.
        internal int[] FaceNgons()
        {
            int[] ngonOf = Enumerable.Repeat(-1, mesh.F.Count).ToArray();
            for (int k = mesh.N.Count - 1; k >= 0; k--)
                foreach (uint f in mesh.N[k].Faces)
                    if (f < ngonOf.Length) ngonOf[f] = k;
            return ngonOf;
        }

        // Grows, from each face in no n-gon, the group of edge-joined faces whose corners lie within
        // tolerance of that face's plane; a group of two or more with one outline loop becomes an
        // n-gon (faces ascending, outline in the first face's direction). Returns how many.
        public int AddPlanarNgons(double tolerance)
        {
            MeshTopology t = mesh.Topology;
            List<MeshFace> faces = mesh.F;
            bool[] taken = FaceNgons().Select(k => k >= 0).ToArray();
            int added = 0;
            for (int s = 0; s < faces.Count; s++)
            {
                if (taken[s]) continue;
                Vector3d normal = mesh.FaceNormalArray[s];
                if (normal.Length == 0) continue;
                Point3d origin = mesh.V[faces[s].A];
                List<int> group = new List<int> { s };
                taken[s] = true;
                for (int g = 0; g < group.Count; g++)
                {
                    int[] c = faces[group[g]].Corners();
                    for (int k = 0; k < c.Length; k++)
                    {
                        int e = t.EdgeIndex(t.VertexTopo[c[k]], t.VertexTopo[c[(k + 1) % c.Length]]);
                        if (e < 0) continue;
                        foreach (int f in t.EdgeFaces[e])
                            if (!taken[f] && faces[f].Corners().All(v => Math.Abs(Vector3d.Multiply(mesh.V[v] - origin, normal)) <= tolerance))
                            {
                                taken[f] = true;
                                group.Add(f);
                            }
                    }
                }
                group.Sort();
                List<int> outline = group.Count < 2 ? null : Outline(t, group);
                taken[s] = group.Count > 1;
                if (outline == null) continue;
                mesh.N.Add(new MeshNgon(outline, group));
                added++;
            }
            return added;
        }

        // The sides used by one face of the group, chained into one loop from the first one;
        // null when they do not make exactly one loop.
        private List<int> Outline(MeshTopology t, List<int> group)
        {
            List<int[]> sides = new List<int[]>();
            foreach (int f in group)
            {
                int[] c = mesh.F[f].Corners();
                for (int k = 0; k < c.Length; k++)
                {
                    int a = c[k], b = c[(k + 1) % c.Length];
                    int e = t.EdgeIndex(t.VertexTopo[a], t.VertexTopo[b]);
                    if (e >= 0 && t.EdgeFaces[e].Count(group.Contains) == 1) sides.Add(new[] { a, b });
                }
            }
            if (sides.Count < 3) return null;
            bool[] used = new bool[sides.Count];
            List<int> loop = new List<int> { sides[0][0] };
            int end = sides[0][1], count = 1;
            used[0] = true;
            while (t.VertexTopo[end] != t.VertexTopo[loop[0]])
            {
                int at = t.VertexTopo[end], next = -1, k = -1;
                for (int i = 0; i < sides.Count && next < 0; i++)
                    if (!used[i] && t.VertexTopo[sides[i][0]] == at) { k = i; next = sides[i][1]; }
                for (int i = 0; i < sides.Count && next < 0; i++)
                    if (!used[i] && t.VertexTopo[sides[i][1]] == at) { k = i; next = sides[i][0]; }
                if (next < 0) return null;
                loop.Add(end);
                used[k] = true;
                end = next;
                count++;
            }
            return count == sides.Count ? loop : null;
        }
    }
}
