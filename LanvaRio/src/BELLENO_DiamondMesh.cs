/*
 * Grasshopper component that reads a surface and two integer division counts, passes them to
 * PlateTools.DiamondMeshFromSrf and sends the mesh it returns to its single output.
 */
using System;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace LanvaRio
{
    public class BELLENO_DiamondMesh : GH_Component
    {
        /// <summary>
        /// The last two base arguments set the ribbon tab (DORLATO) and the panel (Base Meshes) in
        /// which the component appears.
        /// </summary>
        public BELLENO_DiamondMesh()
          : base("BELLENO_DiamondMesh", "BELLENO_DiamondMesh", "Generate base meshes for folded surface structures", "DORLATO", "Base Meshes")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "Input surface", GH_ParamAccess.item);
            // The defaults 8 and 4 are used when the U and V inputs are left unconnected, so the
            // GetData calls below still succeed for them.
            pManager.AddIntegerParameter("U division", "U", "U division as integer", GH_ParamAccess.item, 8);
            pManager.AddIntegerParameter("V division", "V", "V division as integer", GH_ParamAccess.item, 4);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Output mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Surface srf = null;
            int u_div = 8;
            int v_div = 4;

            // Any input that yields no data ends the solve early, and the output stays empty for
            // this iteration.
            if (!DA.GetData(0, ref srf))
                return;

            if (!DA.GetData(1, ref u_div))
                return;

            if (!DA.GetData(2, ref v_div))
                return;

            Mesh m = PlateTools.DiamondMeshFromSrf(srf, u_div, v_div);
  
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

        /// <summary>
        /// Grasshopper matches saved definitions to this component by this Guid, so the value must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{a1aae38e-6b28-4a61-bfdd-4ce11cae8b95}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
