/*
 * Grasshopper component that converts a cross-section curve and a profile curve to polylines and
 * sends the mesh PlateTools.TranslationShellMesh builds from them to its output.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace LanvaRio
{
    public class BELLENO_TranslationShellMesh : GH_Component
    {
        public BELLENO_TranslationShellMesh()
          : base("BELLENO_TranslationShellMesh", "BELLENO_TranslationShellMesh", "Generate base meshes for translation shell surface structures", "DORLATO", "Base Meshes")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Each input takes any curve, but a curve that is not exactly a polyline produces no
            // geometry.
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

            // An empty mesh is the fallback result, and it is output unchanged if either curve
            // cannot be read as a polyline.
            Mesh m = new Mesh();

            if (!DA.GetData(0, ref C))
                return;

            if (!DA.GetData(1, ref P))
                return;

            bool C_state = C.TryGetPolyline(out poly_C);
            bool P_state = P.TryGetPolyline(out poly_P);

            // Both TryGetPolyline calls run before this test, and the builder is called only when
            // both return true.
            if (C_state && P_state) m = PlateTools.TranslationShellMesh(poly_C, poly_P);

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
            // Saved definitions find this component by this Guid, so changing it breaks existing
            // files.
            get { return new Guid("{a1aae52e-6b38-4a81-bfdd-4ce31cae8b55}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
