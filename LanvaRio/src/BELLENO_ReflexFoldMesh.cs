/*
 * Grasshopper component that reads a cross-section curve and a profile curve as polylines, hands
 * both to PlateTools.ReflexFoldMesh and outputs the mesh it builds.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace LanvaRio
{
    public class BELLENO_ReflexFoldMesh : GH_Component
    {
        public BELLENO_ReflexFoldMesh()
          : base("BELLENO_ReflexFoldMesh", "BELLENO_ReflexFoldMesh", "Generate base meshes for folded surface structures", "DORLATO", "Base Meshes")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Both inputs accept any curve, but only curves that TryGetPolyline can read as
            // polylines lead to geometry.
            pManager.AddCurveParameter("Cross Section", "C", "Input Cross Section Poylline", GH_ParamAccess.item);
            pManager.AddCurveParameter("Profile", "P", "Input Profile Polyline", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Output mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve C = null;
            Curve P = null;

            Polyline poly_C = new Polyline();
            Polyline poly_P = new Polyline();

            // The mesh starts empty, so an empty mesh is still sent to the output when either
            // curve fails to convert.
            Mesh m = new Mesh();

            if (!DA.GetData(0, ref C))
                return;

            if (!DA.GetData(1, ref P))
                return;

            bool C_state = C.TryGetPolyline(out poly_C);
            bool P_state = P.TryGetPolyline(out poly_P);

            // The mesh builder runs only when both conversions succeeded. Both conversions are
            // attempted before this check.
            if (C_state && P_state) m = PlateTools.ReflexFoldMesh(poly_C, poly_P);

            DA.SetData(0, m);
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
            // This Guid identifies the component in saved definitions and must not match any other
            // component's.
            get { return new Guid("{a1aae38e-6b38-4a81-bfdd-0ce11cae8b35}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
