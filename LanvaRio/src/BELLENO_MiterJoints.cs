using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino;
using Rhino.DocObjects;
using static LanvaRio.PlateTools;

namespace LanvaRio
{
    public class BELLENO_MiterJoints : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BELLENO_MiterJoints class.
        /// </summary>
        public BELLENO_MiterJoints()
          : base("BELLENO_MiterJoints", "BELLENO_MiterJoints",
              "Generate Miter-Jointed Plates",
              "DORLATO", "Joints")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Input mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Plate thickness", "PlateThickness", "Thickness of plates", GH_ParamAccess.item, 21);
            pManager.AddNumberParameter("Chamfer size", "ChamferBot", "vertex holes chamfer size", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Chamfer size", "ChamferTop", "vertex holes chamfer size", GH_ParamAccess.item, 21);
            pManager.AddBooleanParameter("Create flat contours","Flatten","Create flat contours", GH_ParamAccess.item, false);
    
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Plate polylines", "Pl", "Joint Polylines", GH_ParamAccess.list);
            pManager.AddMeshParameter("Plate meshes", "Pm", "Plate output as meshes", GH_ParamAccess.list);
            
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = null;
            List<Mesh> outPms = new List<Mesh>();
            double PlateThickness = 21.0;
            double chamferBot = 25;
            double chamferTop = 25;
            List<double> mFaceLength = new List<double>();
            double distX = 0.0;
            double distY = 0.0;
            int spacingcounter = 0;

            bool pflat = true;

            if (!DA.GetData<Mesh>(0, ref mesh)) { return; };
            if (!DA.GetData<double>(1, ref PlateThickness)) { return; };
            if (!DA.GetData<double>(2, ref chamferBot)) { return; };
            if (!DA.GetData<double>(3, ref chamferTop)) { return; };
            if (!DA.GetData<bool>(4, ref pflat)) { return; };


            MeshVertexList v = mesh.Vertices;
            MeshFaceList f = mesh.Faces;
            MeshVertexNormalList n = mesh.Normals;
            MeshTopologyEdgeList to = mesh.TopologyEdges;
            MeshTopologyVertexList tv = mesh.TopologyVertices;
            MeshFaceNormalList fn = mesh.FaceNormals;
            fn.ComputeFaceNormals();
            tv.SortEdges();

            if(PlateThickness < 0.01)
            {
                PlateThickness = 0.01;
            }
            if (chamferBot < 0)
            {
                chamferBot = 0;
            }
            if (chamferTop < 0)
            {
                chamferTop = 0;
            }


            List<Curve> contours = new List<Curve>();
            List<MFaceModule> mfaces = new List<MFaceModule>();

            //Make individual MPolysBuilt
            for (int i = 0; i < f.Count; i++)
            {
                MFaceModule mf = new MFaceModule();

                mf.A = v[f[i].A];
                mf.B = v[f[i].B];
                mf.C = v[f[i].C];
                if (f[i].IsQuad)
                {
                    mf.D = v[f[i].D];
                    mf.isQuad = true;
                }
                mf.fID_a = i;
                mf.SetBasePlane(mesh);
                mf.ProjectToPlane();
                mf.SetEdgeIndices(mesh);
                mf.SetEdgeNormals(mesh);
                mfaces.Add(mf);
            }

            //make plates
            List<Plate> plates = new List<Plate>();
            foreach (MFaceModule mf in mfaces)
            {

                Polyline[] plateContours = mf.CreatePlateContours(0, (PlateThickness * -1) * 2);

                Line[] segs = plateContours[0].GetSegments();
                foreach (Line s in segs)
                {
                    mFaceLength.Add(s.Length);
                }


                Polyline outtop = PlChamfer(plateContours[0], mf.isQuad, chamferBot);
                Polyline outbot = PlChamfer(plateContours[1], mf.isQuad, chamferTop);

                Curve outtopcrv = outtop.ToNurbsCurve();
                Curve outbotcrv = outbot.ToNurbsCurve();

                contours.Add(outtopcrv);
                contours.Add(outbotcrv);

                Plate plate = new Plate() { joinedcrvT = outtopcrv, joinedcrvB = outbotcrv, ID = mf.fID_a, Base = mf.plane };
                outPms.Add(plate.CreateMeshPlate());
                plates.Add(plate);
            }


            mFaceLength.Sort();
            double median = mFaceLength[mFaceLength.Count / 2];

            double spacing = mFaceLength[mFaceLength.Count - 1];

                foreach (Plate p in plates)
                {

                    if (pflat == true)
                    {

                        Plane origin = new Plane(new Point3d(distX, distY, 0.0), Plane.WorldXY.Normal);
                        distX = distX + (spacing * 1.2);
                        if (spacingcounter == 9)
                        {
                            distY = distY + (spacing * 1.2);
                            distX = 0.0;
                            spacingcounter = 0;
                        }
                        else
                        {
                            spacingcounter++;
                        }
                        TextEntity text = new TextEntity();
                        text.Plane = origin;
                        text.TextHeight = median / 10;
                        text.Text = p.ID.ToString();
                        Curve[] txtcrvs = text.Explode();

                        foreach (Curve c in txtcrvs)
                        {
                            contours.Add(c);
                        }


                    Plate flatPlate = p.Flatten(origin,new ObjectAttributes());
                    contours.Add(flatPlate.joinedcrvB);
                    contours.Add(flatPlate.joinedcrvT);
                    outPms.Add(flatPlate.CreateMeshPlate());

                }
                }
            DA.SetDataList(0, contours);
            DA.SetDataList(1, outPms);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{1D2FA4EE-77F2-4377-9594-255011CDB620}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                #if DEBUG
                return GH_Exposure.primary;
                #endif
                return GH_Exposure.hidden;
            }
        }

    }
}
