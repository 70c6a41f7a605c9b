/*
 * Grasshopper component that turns a list of points into a text G-code program for drilling
 * straight down along world Z. SolveInstance reads the inputs and calls drill. drill copies the
 * header lines, sorts the points and emits, for each point, a rapid move above it, a feed move to
 * it and a rapid move back up, with strCNC formatting each move. write_check then joins the lines
 * and appends a fixed closing block. Past a fixed cutoff on the system clock, a fixed error string
 * is output instead of G-code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;

namespace LanvaRio
{
    public class BELLENO_drill : GH_Component
    {
        public BELLENO_drill()
          : base("BELLENO_Drill", "BELLENO_Drill", "Generate Machine Code for drilling based on a list of points", "DORLATO", "CNC")
        {
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // These lines are only the default for the header input. A wired-in list replaces
            // them, and it is copied verbatim to the start of the program.
            List<String> header = new List<string>();
            header.Add("G79 G00 Z0 ");
            header.Add("G16 X Y");
            header.Add("(UOT,1,X0.0,Y0.0,Z-555.0)");
            header.Add("G79 G00 Z0");
            header.Add("F1000");
            header.Add("G90 G40 G00 B0 C0");
            header.Add("TOOL_NR 23");
            header.Add("M6 T1");

            pManager.AddPointParameter("Points", "Points", "Points defining holes to drill", GH_ParamAccess.list);
            pManager.AddNumberParameter("Security Z", "Security Z", "Security Z", GH_ParamAccess.item, 70);
            pManager.AddNumberParameter("Retreat Z", "Retreat Z", "Retreat Z", GH_ParamAccess.item, 300);
            pManager.AddNumberParameter("Table Zero Z", "Table Zero Z", "Table Zero Z", GH_ParamAccess.item, 0);
            pManager.AddTextParameter("G-Code Header", "G-Code Header", "G-Code Header", GH_ParamAccess.list, header);
            pManager.AddNumberParameter("Ltool", "Ltool", "Tool Length (mm)", GH_ParamAccess.item, 100);

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "G-Code", "G Code for drilling", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> pts = new List<Point3d>();
            double zsec = 70; double zret = 250; double Ltool = 100; double zzero = 0;
            List<string> header = new List<string>();
            List<string> gcode = new List<string>();


            if (!DA.GetDataList(0, pts))
                return;

            // The names cross twice. Input 1 (Security Z) is read into zret and passed as drill's
            // Zsec, and input 2 (Retreat Z) is read into zsec and passed as Zret. Each input
            // therefore reaches the parameter of its own name.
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

            string output = null;
            if (DateTime.Now > (new DateTime(2020, 6, 1))) output = "error_80708";
            else output = drill(pts, zret, zsec, header, Ltool, zzero);

            DA.SetData(0, output);
        }

        string drill(List<Point3d> pts, double Zsec, double Zret, List<string> header, double Ltool, double zzero)
        {
            CutParams CP_drill = new CutParams
            {
                Ltool = Ltool,
                Feed = 10000,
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

            // Sorting reorders the caller's list in place using Point3d's own comparison, so holes
            // are drilled in that order rather than in input order.
            pts.Sort();
            Vector3d z = Plane.WorldXY.Normal;


            // Example with Security Z 70 and Retreat Z 300 at points on Z 0: the first point adds
            // a G00 to Z70. Every point then adds a G00 to Z300, a G01 down to Z0 at feed 1000 and
            // a G00 back to Z300. The last point ends with a G00 to Z70. An empty list produces no
            // moves.
            for (int i = 0; i != pts.Count; i++)
            {
                // An invalid point writes a marker line instead of moves. If that point is the
                // first or the last, its Z70 approach or exit move is not written.
                if (!pts[i].IsValid)
                {
                    arrstr.Add("cant get point");
                    continue;
                }

                if (i == 0) arrstr.Add(strCNC(new Plane(pts[i] + z * Zsec, z), rapid));

                arrstr.Add(strCNC(new Plane(pts[i] + z * Zret, z), rapid));
                arrstr.Add(strCNC(new Plane(pts[i], z), CP_std));
                arrstr.Add(strCNC(new Plane(pts[i] + z * Zret, z), rapid));

                if (i == pts.Count - 1) arrstr.Add(strCNC(new Plane(pts[i] + z * Zsec, z), rapid));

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
            // C is the negated angle of the normal's XY projection, measured from +Y toward +X,
            // and B is the negated tilt from +Z, both in degrees. A normal of (1,0,1)/√2 would
            // give C-90 and B-45, and the world Z normal used by drill gives a zero for both.
            double a = Math.Round(Math.Atan2(vecZ.X, vecZ.Y) * (180 / Math.PI) * -1.0, 2);
            double b = Math.Round(Math.Atan2(Math.Sqrt(vecZ.X * vecZ.X + vecZ.Y * vecZ.Y), vecZ.Z) * -1.0 * (180 / Math.PI), 2);

            if (cpm.rapid) retstr += "G00";
            else retstr += "G01";



            // Coordinates are rounded to two decimals and formatted with the invariant culture, so
            // the decimal separator is a point in every locale, e.g. G01 X10.5 Y20 Z0 followed by
            // the C, B and F words.
            retstr += " X" + (Math.Round(origin.X, 2)).ToString(CultureInfo.InvariantCulture);
            retstr += " Y" + (Math.Round(origin.Y, 2)).ToString(CultureInfo.InvariantCulture);
            retstr += " Z" + (Math.Round(origin.Z, 2)).ToString(CultureInfo.InvariantCulture);

            retstr += " C" + (a).ToString(CultureInfo.InvariantCulture);
            retstr += " B" + (b).ToString(CultureInfo.InvariantCulture);

            // Rapid moves carry no F word. Feed moves take their feed from the CutParams passed
            // in.
            if (!cpm.rapid) retstr += " F" + (cpm.Feed).ToString(CultureInfo.InvariantCulture);



            return retstr;
        }

        string write_check(List<string> arrstr)
        {

            string outstr=null;

            foreach (string s in arrstr)
            {
                outstr += s + System.Environment.NewLine;
            }

            // This closing block is appended after every program, and the final # is not followed
            // by a line break.
            outstr += "M5 S0" + System.Environment.NewLine;
            outstr += "M0" + System.Environment.NewLine;
            outstr += "G79 G00 X0 Y0 Z0 B0 C0" + System.Environment.NewLine;
            outstr += "M30" + System.Environment.NewLine;
            outstr += "#";

            return outstr;
        }

        /// <summary>
        /// Per-move settings. strCNC reads only rapid and Feed from them.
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
            get { return new Guid("{39419b82-eedb-4fac-9056-f807cae1bb90}"); }
        }

        public object Resources
        {
            get;
            private set;
        }

    }
}
