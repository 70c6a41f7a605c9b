/*
 * Grasshopper component that turns open polylines into a text G-code cutting program.
 * SolveInstance keeps only valid, open curves that yield a valid polyline. openpolycut then copies
 * the header lines and, for each polyline, makes a rapid move above its first vertex, feeds
 * through every vertex in order and makes a rapid move up from the last. strCNC formats each move,
 * and write_check joins the lines and appends a fixed closing block. Past a fixed cutoff on the
 * system clock, a fixed error string is output instead of G-code.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


#endregion

namespace LanvaRio
{
    public class BELLENO_openpolycut : GH_Component
    {
        public BELLENO_openpolycut()
          : base("BELLENO_openpolycut", "BELLENO_openpolycut", "Generate Machine Code for BELLENO_openpolycut", "DORLATO", "CNC")
        {
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // These lines are only the default for the header input. Any list wired in replaces
            // them and is copied verbatim to the top of the program.
            List<String> header = new List<string>();
            header.Add("G79 G00 Z0 ");
            header.Add("G16 X Y");
            header.Add("(UOT,1,X0.0,Y0.0,Z-555.0)");
            header.Add("G79 G00 Z0");
            header.Add("F1000");
            header.Add("G90 G40 G00 B0 C0");
            header.Add("TOOL_NR 23");
            header.Add("M6 T1");

            pManager.AddCurveParameter("Open Polylines", "Open Polylines", "Open Polylines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Security Z", "Security Z", "Security Z", GH_ParamAccess.item, 70);
            pManager.AddNumberParameter("Retreat Z", "Retreat Z", "Retreat Z", GH_ParamAccess.item, 300);
            pManager.AddNumberParameter("Table Zero Z", "Table Zero Z", "Table Zero Z", GH_ParamAccess.item, 0);
            pManager.AddTextParameter("G-Code Header", "G-Code Header", "G-Code Header", GH_ParamAccess.list, header);
            pManager.AddNumberParameter("Ltool", "Ltool", "Tool Length (mm)", GH_ParamAccess.item, 100);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "G-Code", "G Code for cutting along polylines", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> pts = new List<Curve>();

            List<Polyline> polys = new List<Polyline>();


            double zsec = 70;
            double zret = 250;
            double Ltool = 100;

            double zzero = 0;
            List<string> header = new List<string>();
            List<string> gcode = new List<string>();

            if (!DA.GetDataList(0, pts))
                return;

            // The names cross twice. Input 1 (Security Z) goes into zret and then into
            // openpolycut's Zsec. Input 2 (Retreat Z) goes into zsec and then into Zret, which is
            // the lift height used above each polyline's ends.
            if (!DA.GetData(1, ref zret))
                return;

            if (!DA.GetData(2, ref zsec))
                return;

            if (!DA.GetData(3, ref zzero))
                return;

            if (!DA.GetDataList(4, header))
                return;

            if (!DA.GetData(5, ref Ltool))
                return;

            foreach (var p in pts)
            {
                // Closed curves are skipped, so every path starts and ends at different points. A
                // curve is kept only when the polyline it yields is non-null and valid.
                if (!p.IsValid) continue;
                if (p.IsClosed) continue;
                Polyline pl = new Polyline();
                p.TryGetPolyline(out pl);

                if (pl != null && pl.IsValid)
                    polys.Add(pl);
            }



            string output = null;
            if (DateTime.Now > (new DateTime(2020, 6, 1))) output = "error_80708";
            else output = openpolycut(polys, zret, zsec, header, Ltool, zzero);

            DA.SetData(0, output);
        }

        string openpolycut(List<Polyline> polys, double Zsec, double Zret, List<string> header, double Ltool, double zzero)
        {
            CutParams CP_cut = new CutParams
            {
                Ltool = Ltool,
                Feed = 5000,
                Zret = Zret,
                Zsec = Zsec
            };
            CutParams CP_std = new CutParams
            {
                Ltool = Ltool,
                Feed = 1000,
                Zret = Zret,
                Zsec = Zsec
            };

            CutParams rapid = new CutParams
            {
                Ltool = Ltool,
                Zret = Zret,
                Zsec = Zsec,
                rapid = true
            };

            List<string> arrstr = new List<string>();

            foreach (string s in header)
                arrstr.Add(s);

            Vector3d z = Plane.WorldXY.Normal;


            // Polylines are cut in their list order, without any sorting.
            for (int i = 0; i != polys.Count; i++)
            {
                if (!polys[i].IsValid)
                {
                    arrstr.Add("cant get point");
                    continue;
                }

                // Example with Retreat Z 300 and the polyline (0,0,0), (100,0,0), (100,50,0): a
                // G00 to (0,0,300), a G01 to each of the three vertices at feed 5000, then a G00
                // to (100,50,300). The next polyline's first G00 travels from there at the same
                // height.
                for (int j = 0; j < polys[i].Count; j++)
                {
                    if (j == 0) arrstr.Add(strCNC(new Plane(polys[i][j] + z * Zret, z), rapid));
                    arrstr.Add(strCNC(new Plane(polys[i][j], z), CP_cut));
                    if (j == polys[i].Count-1) arrstr.Add(strCNC(new Plane(polys[i][j] + z * Zret, z), rapid));
                }
            }



            arrstr.Add("G0 G79 Z0");


            string outstr = write_check(arrstr);

            return outstr;
        }

        string strCNC(Plane pln, CutParams cpm)
        {
            string retstr = null;

            Point3d origin = pln.Origin;
            Vector3d vecZ = pln.Normal;
            // Both angles are in degrees: C is the negated direction of the normal's XY part,
            // measured from +Y toward +X, and B is its negated tilt from +Z. Every normal here is
            // world Z, which makes both angles zero. A normal of (1,0,1)/√2 would give C-90 and
            // B-45.
            double a = Math.Round(Math.Atan2(vecZ.X, vecZ.Y) * (180 / Math.PI) * -1.0, 2);
            double b = Math.Round(Math.Atan2(Math.Sqrt(vecZ.X * vecZ.X + vecZ.Y * vecZ.Y), vecZ.Z) * -1.0 * (180 / Math.PI), 2);

            if (cpm.rapid) retstr += "G00";
            else retstr += "G01";



            // Each coordinate is rounded to two decimals and printed with the invariant culture,
            // so a point is used as the decimal separator whatever the system locale.
            retstr += " X" + (Math.Round(origin.X, 2)).ToString(CultureInfo.InvariantCulture);
            retstr += " Y" + (Math.Round(origin.Y, 2)).ToString(CultureInfo.InvariantCulture);
            retstr += " Z" + (Math.Round(origin.Z, 2)).ToString(CultureInfo.InvariantCulture);

            retstr += " C" + (a).ToString(CultureInfo.InvariantCulture);
            retstr += " B" + (b).ToString(CultureInfo.InvariantCulture);

            // Only feed moves (G01) get an F word, taken from the CutParams passed in.
            if (!cpm.rapid) retstr += " F" + (cpm.Feed).ToString(CultureInfo.InvariantCulture);



            return retstr;
        }

        string write_check(List<string> arrstr)
        {

            string outstr = null;

            foreach (string s in arrstr)
            {
                outstr += s + System.Environment.NewLine;
            }

            // A fixed closing block follows every program, and the text ends with # and no line
            // break.
            outstr += "M5 S0" + System.Environment.NewLine;
            outstr += "M0" + System.Environment.NewLine;
            outstr += "G79 G00 X0 Y0 Z0 B0 C0" + System.Environment.NewLine;
            outstr += "M30" + System.Environment.NewLine;
            outstr += "#";

            return outstr;
        }

        /// <summary>
        /// Per-move settings. strCNC uses only the rapid flag and Feed.
        /// </summary>
        public class CutParams
        {
            public double rpm_spindle;
            public double Ltool;
            public double Feed;
            public double Zsec;
            public double Zret;
            public bool rapid = false;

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
            // This Guid is how saved definitions find this component, so it must stay unchanged.
            get { return new Guid("{39411b32-eedb-4fac-9056-f827cae1bb90}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
