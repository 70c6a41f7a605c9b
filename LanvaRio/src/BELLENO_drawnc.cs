using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using System.Drawing;
using Rhino.Collections;
using Rhino.Geometry.Intersect;

namespace LanvaRio

{
    public class BELLENO_drawnc : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BELLENO_drawnc class.
        /// </summary>
        public BELLENO_drawnc()
          : base("BELLENO Draw G-Code", "BELLENO Draw G-Code",
              "Generate Machine Code for 3D cutting",
              "DORLATO", "CNC")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
           
            pManager.AddTextParameter("G-Code", "G-Code", "G-Code", GH_ParamAccess.item, "0");
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Toolpath", "Toolpath", "Toolpath", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string gcode = null;

            if(!DA.GetData(0, ref gcode)) { return; };

            var tpa = toolpath(gcode);


            if(tpa != null)
            {
                DA.SetData(0, tpa);

            }

        }

        private Polyline toolpath(string gcode) //make polyline linear toolpath
        {
            var pl = new Polyline();

            Point3d prev = new Point3d();

            if (gcode != null)
            {
                var linesplit = gcode.Split('\n');

                for (int l = 0; l != linesplit.Length; l++)
                {
                    bool valx = false;
                    bool valy = false;
                    bool valz = false;

                    double X = 0;
                    double Y = 0;
                    double Z = 0;

                    var strs = linesplit[l].Split(' ');

                    foreach (string str in strs)
                    {
                        if(str.Length> 1) { 
                            if(str[0] == 'X')
                            {
                                string xt = str.Remove(0, 1);
                                if(Double.TryParse(xt, NumberStyles.Float, CultureInfo.InvariantCulture, out X))
                                {
                                    valx = true;
                                }

                            }
                            if(str[0] =='Y')
                            {
                                string xt = str.Remove(0, 1);
                                if (Double.TryParse(xt, NumberStyles.Float, CultureInfo.InvariantCulture, out Y)) valy = true;

                            }
                            if (str[0] == 'Z')
                            {
                                string xt = str.Remove(0, 1);
                                if (Double.TryParse(xt, NumberStyles.Float, CultureInfo.InvariantCulture, out Z)) valz = true;

                            }
                        }
                    }

                    if (valx && valy && valz)
                    {

                        var pt = new Point3d(X, Y, Z);

                        if (pt.IsValid)
                        {
                            if (pl.Count == 0)
                            {
                                pl.Add(pt);
                                prev = pt;
                            }
                            else
                            {
                                if (pt != prev)
                                {
                                    pl.Add(pt);
                                    prev = pt;
                                }
                            }
                        }
                    }
                }
            };

            if (pl.IsValid)
                return pl;
            else
            {
                RhinoApp.WriteLine("failed making valid toolpath polyline");
                return pl;
            }
            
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
            get { return new Guid("{531de011-d9b1-411c-8870-d14dd5124960}"); }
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

        public object Resources { get; private set; }
    }
}
