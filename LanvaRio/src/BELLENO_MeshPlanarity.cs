/*
 * Grasshopper component that splits a mesh into one single-face mesh per face and gives each face
 * a planarity score. For a quad, the score is the shortest distance between its two diagonals,
 * which is zero when the four corners lie in one plane. Triangles always score 0. Both output
 * lists follow face index order, so entry i of each list belongs to face i.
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
    public class BELLENO_MeshPlanarity : GH_Component
    {
        public BELLENO_MeshPlanarity()
          : base("BELLENO_MeshPlanarity", "BELLENO_MeshPlanarity", "Analyze mesh planarity", "DORLATO", "Analysis")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Input Mesh", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh faces", "M", "Mesh faces", GH_ParamAccess.list);
            pManager.AddNumberParameter("Face Planarity", "Pl", "Planarity per face", GH_ParamAccess.list);

            // Only the list of face meshes is hidden from the viewport preview.
            pManager.HideParameter(0);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            if (!DA.GetData(0, ref mesh))
                return;

            MeshVertexList vl = mesh.Vertices;
            MeshFaceList fl = mesh.Faces;

            List<double> diagonal = new List<double>();

            List<Mesh> meshlist = new List<Mesh>();
            
            for (int i=0; i < fl.Count; i++)
            {
                Mesh m = new Mesh();

                List<MeshFace> newFaces = new List<MeshFace>();
                List<Point3d> newVerts = new List<Point3d>();

                Point3f p0, p1, p2, p3;

                fl.GetFaceVertices(i, out p0, out p1, out p2, out p3);

                if (fl[i].IsQuad)
                {
                    LineCurve diag1 = new LineCurve(p0, p2);
                    LineCurve diag2 = new LineCurve(p1, p3);
                    Point3d diag1t, diag2t;
                    // Example: corners (0,0,0), (1,0,0), (1,1,1) and (0,1,0) give closest points
                    // one third along the first diagonal and halfway along the second, about 0.41
                    // apart. A flat square gives 0.
                    diag1.ClosestPoints(diag2, out diag1t, out diag2t);
                    diagonal.Add(diag1t.DistanceTo(diag2t));

                    newVerts.AddRange(new Point3d[] { p0, p1, p2, p3 });
                    // The new face keeps the corner order of the source face, so its orientation
                    // matches the original.
                    newFaces.Add(new MeshFace(0, 1, 2, 3));
                }

                else
                {
                    diagonal.Add(0);
                    newVerts.AddRange(new Point3d[] { p0, p1, p2 });
                    newFaces.Add(new MeshFace(0, 1, 2));
                }

                // Each face mesh holds its own copies of its corners, so faces that share vertices
                // in the input become separate pieces.
                m.Vertices.AddVertices(newVerts);
                m.Faces.AddFaces(newFaces);
                meshlist.Add(m);
            }

            DA.SetDataList(0, meshlist);
            DA.SetDataList(1, diagonal);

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
            get { return new Guid("{2EADD914-BDAE-449B-8564-E01B5CA13D2B}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
