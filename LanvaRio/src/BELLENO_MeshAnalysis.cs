/*
 * Grasshopper component that measures the fold angle along the interior edges of a mesh and lists
 * the face centres. It walks the topology edges. For each edge with two or more faces, it builds
 * one vector in each of the first two faces, both perpendicular to the edge, and reports the angle
 * between them in degrees. Edges that come out flat are dropped. A second pass outputs the centre
 * and index of every face. The edge lists stay index-aligned with each other, and so do the face
 * lists.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;

namespace LanvaRio
{
    public class BELLENO_MeshAnalysis : GH_Component
    {
        public BELLENO_MeshAnalysis()
          : base("BELLENO_MeshAnalysis", "BELLENO_MeshAnalysis", "Analyze mesh for folded surface structures", "DORLATO", "Analysis")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Input Mesh", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Edge Points", "Ep", "Edge mid points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Edge IDs", "Ei", "Edge ID numbers", GH_ParamAccess.list);
            pManager.AddNumberParameter ("Dihedral Angle", "Da", "Dihedral angle per edge", GH_ParamAccess.list);

            pManager.AddPointParameter("Face Points", "Fp", "Face center points", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Face IDs", "Fi", "Face ID numbers", GH_ParamAccess.list);

            // Only the two point outputs are hidden from the viewport preview.
            pManager.HideParameter(0);
            pManager.HideParameter(3);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh))
                return;

            MeshVertexList vl = mesh.Vertices;
            MeshFaceList fl = mesh.Faces;
            MeshVertexNormalList nl = mesh.Normals;

            MeshTopologyEdgeList edgelist = mesh.TopologyEdges;
            MeshTopologyVertexList topologyvl = mesh.TopologyVertices;
            MeshFaceNormalList FaceNormalsList = mesh.FaceNormals;
            // The face normals are computed before the edge loop reads them by face index.
            FaceNormalsList.ComputeFaceNormals();
            topologyvl.SortEdges();

            List<int> edgeID = new List<int>();
            List<double> dihedral = new List<double>();
            List<Point3d> edgePt = new List<Point3d>();

            for (int i = 0; i < edgelist.Count; i++)
            {
                int[] connectedfaces = edgelist.GetConnectedFaces(i);  // two faces either side of the edge
                Line edge = edgelist.EdgeLine(i);   // the edge
                Point3d edgestart = edge.PointAt(0);   // start pt of edge
                Point3d edgeend = edge.PointAt(1); // end pt of edge
                Point3d edgepoint = edge.PointAt(0.5); // mid pt of edge

                // A naked edge, with a single face, has no fold and is skipped. An edge shared by
                // more than two faces uses only its first two.
                if (connectedfaces.Length != 1)
                {
                    Vector3d FaceNormalA = FaceNormalsList[connectedfaces[0]];   // normal of one of the faces
                    Vector3d FaceNormalB = FaceNormalsList[connectedfaces[1]];   // normal of the other face

                    // Each cross product lies in its face and is perpendicular to the edge, and
                    // the second one uses the reversed edge. The angle between them is therefore
                    // 180° minus the angle between the normals. Example: normals (0,0,1) and
                    // (1,0,0) with the edge along +Y give v2 = (-1,0,0) and v1 = (0,0,-1), an
                    // angle of 90.
                    Vector3d v2 = Vector3d.CrossProduct(FaceNormalA, edgeend - edgestart);   // create 2 vectors
                    Vector3d v1 = Vector3d.CrossProduct(FaceNormalB, edgestart - edgeend);    // create 2 vectors
                    v2.Unitize();
                    v1.Unitize();

                    double angle = Math.Round(PlateTools.RadToDeg(Vector3d.VectorAngle(v2, v1)), 1);  // the angle in degrees
                    double dihedral_angle = Math.Round(Math.Abs(angle), 2);

                    
                    // Coplanar faces give v1 = -v2 and so exactly 180. Because the angle was
                    // already rounded to one decimal, edges within 0.05° of flat are dropped as
                    // well. The dropped edges leave gaps in the emitted edge IDs.
                    if (dihedral_angle != 180) // skip flat edges
                    {
                        edgePt.Add(edgepoint);
                        edgeID.Add(i);
                        dihedral.Add(dihedral_angle);
                    }


                }

            }

            List<int> faceID = new List<int>();
            List<Point3d> facePt = new List<Point3d>();

            // Every face is listed, in face index order, with the centre GetFaceCenter returns.
            for (int i = 0; i < fl.Count; i++)
            {
                Point3d p = fl.GetFaceCenter(i);
                facePt.Add(p);
                faceID.Add(i);
            }

            DA.SetDataList(0, edgePt);
            DA.SetDataList(1, edgeID);
            DA.SetDataList(2, dihedral);

            DA.SetDataList(3, facePt);
            DA.SetDataList(4, faceID);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{BCB1B007-FB68-4232-A6FD-721B2D97DD36}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
