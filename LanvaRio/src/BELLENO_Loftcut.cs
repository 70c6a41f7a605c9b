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
    public class BELLENO_Loftcut : GH_Component
    {
        public BELLENO_Loftcut()
          : base("BELLENO_Loftcut", "BELLENO_Loftcut",
              "Generate Machine Code for 3D cutting based on two profile polygon curves",
              "DORLATO", "CNC")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            //variables for default function
            var rotaxes_def = new List<string>();
            rotaxes_def.Add("A");
            rotaxes_def.Add("B");

            var Header_def = new List<string>();
            Header_def.Add("Add your CNC header here");

            pManager.AddCurveParameter("Curves","Curves","Pairs of Polylines defining loft surface to cut", GH_ParamAccess.list);
            pManager.AddNumberParameter("Zret", "Zret", "Height of the XY Plane for tool retreat", GH_ParamAccess.item,70);
            pManager.AddNumberParameter("Zsec", "Zsec", "Height of the XY Safety Plane", GH_ParamAccess.item, 300);
            pManager.AddTextParameter("Header", "Header", "G-Code Header", GH_ParamAccess.list,Header_def);
            pManager.AddNumberParameter("Tool R", "Tool R", "Tool Radius (float)", GH_ParamAccess.item, 10);
            pManager.AddIntegerParameter("Infeed", "Infeed", "Number of vertical infeeds", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("XYfeed", "XYfeed", "velocity of horizontal cutting in mm/min", GH_ParamAccess.item, 5000);
            pManager.AddNumberParameter("Zfeed", "Zfeed", "velocity of vertical cutting in mm/min", GH_ParamAccess.item, 2000); //recomended = 1/2 XYfeed (Machine optimum)
            pManager.AddBooleanParameter("Notch", "Notch", "Cut notches on concave corners", GH_ParamAccess.item, true);
            pManager.AddTextParameter("RotAxes", "RotAxes", "Rotational Axis Notations", GH_ParamAccess.list, rotaxes_def);


        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code","G-Code","G Code for cutting", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pairs = new List<Curve>();

            var Zret = 70.0;
            var Zsec = 250.0;
            var XYfeed = 5000.0;
            var Zfeed = 2000.0;
            var toolr = 10.0;
            var infeeds = 2;
            var header = new List<string>();
            var rotaxes = new List<string>();
            var makenotch = true;

            //get inputs
            if (!DA.GetDataList(0, pairs)) { return; };
            if (!DA.GetData(1, ref Zret)) { return; };
            if (!DA.GetData(2, ref Zsec)) { return; };
            if (!DA.GetDataList(3, header)) { return; };
            if (!DA.GetData(4, ref toolr)) { return; };
            if (!DA.GetData(5, ref infeeds)) { return; };
            if (!DA.GetData(6, ref XYfeed)) { return; };
            if (!DA.GetData(7, ref Zfeed)) { return; };
            if (!DA.GetData(8, ref makenotch)) { return; };
            if (!DA.GetDataList(9, rotaxes)) { return; };


            string gcode = loftcut(pairs, Zret, Zsec, header, toolr, infeeds, XYfeed, Zfeed, makenotch, rotaxes);

            DA.SetData(0, gcode);


        }

        private int ensureLayer(string lay)
        {
            //this functions checks for a named layer and adds it if doesnt exist
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            int ind = doc.Layers.Find(lay, true);
            if (ind < 0)
            {
                return doc.Layers.Add(lay, System.Drawing.Color.Black);
            }

            else
            {
                return ind;
            }
        }


        string loftcut(List<Curve> crvs, double Zret, double Zsec, List<string> header, double toolr, int infeed, double XYfeed, double Zfeed, bool Notch,List <string> rotaxes)
        {
            Polyline[] pls = new Polyline[crvs.Count];
            Point3d[][] pts = new Point3d[crvs.Count][];

            //add header to string
            List<string> arrstr = new List<string>();
            foreach (string h in header)
            {
                arrstr.Add(h);
            }

            arrstr.Add("G0 X0 Y0 Z" + Zsec.ToString(CultureInfo.InvariantCulture) + " (startpos)");

            var pairs = find_pairs(crvs);

            for (int i = 0; i != pairs.Count;i++)
            {
                string orientation = pairs[i][0].ClosedCurveOrientation(Plane.WorldXY).ToString();
                arrstr.Add(" (start " + orientation + " pair no" + i.ToString() + ")");
                pairs[i][0].TryGetPolyline(out pls[0]);
                pairs[i][1].TryGetPolyline(out pls[1]);

                if (pls[0] != null && pls[1] != null && pls[0].IsValid && pls[1].IsValid) {

                    pts[0] = pls[0].ToArray();
                    pts[1] = pls[1].ToArray();

                    for (int z = infeed; z >= 1; z--) {
                        arrstr.Add(" (start infeed no" + z.ToString() + ")");
                        for (int t = 0; t != pts[0].Length - 1; t++)
                        {
                            var X0 = pts[0][t];
                            var X1 = pts[1][t];
                            var X1n = new Point3d();
                            var Xpp = new Point3d();
                            var X00 = new Point3d();
                            var X2 = new Point3d();
                            var X2n = new Point3d();

                            if (t == 0)
                            {
                                X1n = pts[0][pts[0].Length - 3];
                                Xpp = pts[0][pts[0].Length - 2];
                                X00 = pts[0][t + 1];
                                X2 = pts[0][t + 2];
                                X2n = pts[1][t + 1];
                            }
                            else if (t == 1)
                            {
                                X1n = pts[0][pts[0].Length - 2];
                                Xpp = pts[0][t - 1];
                                X00 = pts[0][t + 1];
                                X2 = pts[0][t + 2];
                                X2n = pts[1][t + 1];
                            }
                            else if (t == pts[0].Length - 2)
                            {
                                X1n = pts[0][t - 2];
                                Xpp = pts[0][t - 1];
                                X00 = pts[0][0];
                                X2 = pts[0][1];
                                X2n = pts[1][0];
                            }
                            else if (t == pts[0].Length - 3)
                            {
                                X1n = pts[0][t - 2];
                                Xpp = pts[0][t - 1];
                                X00 = pts[0][t + 1];
                                X2 = pts[0][0];
                                X2n = pts[1][t + 1];
                            }
                            else
                            {
                                X1n = pts[0][t - 2];
                                Xpp = pts[0][t - 1];
                                X00 = pts[0][t + 1];
                                X2 = pts[0][t + 2];
                                X2n = pts[1][t + 1];
                            }

                            var v1n = Vector3d.CrossProduct(Xpp - X0, X1 - X0); //primary prev. to secondary
                            var v00 = Vector3d.CrossProduct(X0 - X00, X1 - X0); //primary prev. to ndx plus1 - cross

                            var v01 = Vector3d.CrossProduct(X2 - X00, X2n - X00);

                            //unitize the bitangents - generate points x units away
                            v1n.Unitize();
                            v1n = v1n * toolr * -1;
                            v00.Unitize();
                            v00 = v00 * toolr;
                            v01.Unitize();
                            v01 = v01 * toolr;

                            var pl0 = new Plane(X0, ((v1n + v00) / 2));
                            var pl1 = new Plane(X00, ((v00 + v01) / 2));

                            var ln01 = new Line(X0 + v00 * -1, X00 + v00 * -1);

                            double par0 = 0;
                            Intersection.LinePlane(ln01, pl0, out par0);
                            double par1 = 0;

                            Intersection.LinePlane(ln01, pl1, out par1);

                            var Xlast = ln01.PointAt(par0);

                            var Xpos = ln01.PointAt(par1);

                            var Xangl = new Point3d();
                            var notchCorner = false;

                            //notch guide line: parallel to the secondary edge, one tool radius off it
                            var ln100 = new Line(X00, X2n);
                            var Xclose = ln100.ClosestPoint(Xpos, false);
                            double ndist = Xclose.DistanceTo(Xpos) - toolr;
                            var ndir = Xclose - Xpos;
                            ndir.Unitize();
                            var Nstart = Xpos + ndir * ndist;
                            var Nend = Nstart + (X2n - X00);
                            var notch_line = new Line(Nstart, Nend);

                            //find concave corners from the turning of the neighbouring edges
                            var vprev0 = X1n - Xpp;
                            var vprev1 = X0 - Xpp;
                            var vcur0 = Xpp - X0;
                            var vcur1 = X00 - X0;
                            var vnext0 = X0 - X00;
                            var vnext1 = X2 - X00;
                            vprev0.Unitize();
                            vprev1.Unitize();
                            vcur0.Unitize();
                            vcur1.Unitize();
                            vnext0.Unitize();
                            vnext1.Unitize();
                            var turnprev = Vector3d.CrossProduct(vprev0, vprev1);
                            var turncur = Vector3d.CrossProduct(vcur0, vcur1);
                            var turnnext = Vector3d.CrossProduct(vnext0, vnext1);

                            if (orientation == "CounterClockwise")
                            {
                                if (turnprev.Z < 0 && turncur.Z < 0 && turnnext.Z > 0)
                                    notchCorner = true;
                                else if (turnprev.Z < 0 && turncur.Z > 0 && turnnext.Z > 0)
                                    notchCorner = true;
                                else if (turnprev.Z > 0 && turncur.Z < 0 && turnnext.Z > 0)
                                    notchCorner = true;
                            }
                            else if (orientation == "Clockwise")
                            {
                                if (turnnext.Z > 0)
                                    notchCorner = true;
                            }


                            var pts0 = new Point3d[] { Xlast, Xpos, Xpos + (X2n - X00), Xlast + (X1 - X0) };

                            var offsetAB = (pts0[3] - pts0[0]) / infeed;
                            var offsetDC = (pts0[2] - pts0[1]) / infeed;

                            var Xdd = pts0[1] + offsetDC * (z-1);
                            var Xcc = pts0[0] + offsetAB * (z-1);

                            //notch position on concave corners
                            if (Notch)
                            {
                                if (z == 1)
                                {
                                    double npar = 0;
                                    Intersection.LinePlane(notch_line, Plane.WorldXY, out npar);
                                    var Xbase = notch_line.PointAt(npar);
                                    double notchdepth = 3.5;
                                    var nback = X00 - X2n;
                                    nback.Unitize();
                                    Xangl = Xbase + nback * notchdepth;
                                }
                                else
                                {
                                    double npar = 0;
                                    var nplane = new Plane(new Point3d(0, 0, Xdd.Z), new Vector3d(0, 0, 1));
                                    Intersection.LinePlane(notch_line, nplane, out npar);
                                    Xangl = notch_line.PointAt(npar);
                                }
                            }



                            int meshdivs = 3;

                            if((Math.Abs(pts0[0].DistanceTo(pts0[1])) <= Math.Abs(pts0[3].DistanceTo(pts0[2])) +0.5) && Math.Abs(pts0[0].DistanceTo(pts0[1])) >= Math.Abs(pts0[3].DistanceTo(pts0[2])) - 0.5) 
                            {
                                meshdivs = 1;
                            }

                            var translns = divpts(pts0[0], pts0[1], meshdivs);
                            var translnXX = divpts(Xcc, Xdd, meshdivs);
                            var translnsXY = divpts(pts0[3], pts0[2], meshdivs);

                            Point3d ptsDn0 = new Point3d();
                            Point3d ptsDn1 = new Point3d();
                            Point3d ptsDn2 = new Point3d();

                            var ptsAB = new List<double> { 999, 999 };

                                Point3d ptsCB1 =new Point3d();
                                Point3d ptsCB = new Point3d();
                                List<double> ptsAB1 = new List<double>();

                            string ab1 = null;
                            for (int r = 0; r != translns.Count; r++)
                            {
                                if (z == 0)
                                {
                                    ptsCB = translns[r];
                                }
                                else
                                {
                                    ptsCB = translnXX[r];
                                }
                                Point3d ptsDC = translnsXY[r];

                                Vector3d vione = ptsDC - ptsCB;
                                vione.Unitize();
                                ptsAB1 = AB180(vione);
                                ptsDn0 = VecPlnInt(ptsCB, vione, Zret);
                                ptsDn1 = VecPlnInt(ptsCB, vione, Zsec);



                                ab1 = " " + rotaxes[0] + ptsAB1[0].ToString(CultureInfo.InvariantCulture) + " " + rotaxes[1] + ptsAB1[1].ToString(CultureInfo.InvariantCulture);




                                if (r == 0 && t == 0 && z == infeed)
                                {
                                    arrstr.Add("G0" + pt2nc(ptsDn1) + ab1 + " (first security)");
                                }

                                else
                                {
                                    if (ptsAB[0] != 999)
                                    {
                                        //compare with last iteration to see if turntable needs to rotate more than 80 degrees
                                        if (ptsAB1[0] > ptsAB[0] + 80 || ptsAB1[0] < ptsAB[0] - 80)
                                        {
                                            arrstr.Add("( ********************** turn ************************* )");
                                            arrstr.Add("G0" + pt2nc(ptsCB1) + " ( retreat )");
                                            arrstr.Add("G0" + ab1 + " ( new ab )");
                                            arrstr.Add("G1" + pt2nc(ptsDn2) + ab1 + " F" + Zfeed.ToString(CultureInfo.InvariantCulture) + " ( return )");
                                            arrstr.Add("( ******************** end turn ********************** )");
                                        }
                                    }
                                }



                                if (r == 0 && t == 0)
                                    arrstr.Add("G1" + pt2nc(ptsCB) + ab1 + " F" + Zfeed.ToString(CultureInfo.InvariantCulture) + " (dive)");
                                else
                                    arrstr.Add("G1" + pt2nc(ptsCB) + ab1 + " F" + XYfeed.ToString(CultureInfo.InvariantCulture));

                                ptsDn2 = ptsCB;
                                ptsCB1 = ptsDn0;
                                ptsAB = ptsAB1;
                            }
                            if (Notch)
                            {
                                if (notchCorner)
                                {

                                    arrstr.Add("G1" + pt2nc(Xangl) + ab1 + " F" + XYfeed.ToString(CultureInfo.InvariantCulture) + " (notch 1)");

                                    if (t == pts[0].Length - 2)
                                        arrstr.Add("G1" + pt2nc(ptsCB) + ab1 + " F" + XYfeed.ToString(CultureInfo.InvariantCulture) + " (notch on extraction pt, ret to tcp)");

                                }
                            }

                            if (t == pts[0].Length - 2 && z == 1)
                            {
                                arrstr.Add("G0" + pt2nc(ptsDn1) + " (last security)");
                            }
                        }
                    }
                }
                
            }

         
            arrstr.Add("G0 X0 Y0 Z" + Zsec.ToString(CultureInfo.InvariantCulture) + " (endpos)");

            var writestr = write_check(arrstr);
            return writestr;
        }

        private Point3d VecPlnInt(Point3d p, Vector3d n, double Zval)
        {

            var ln = new Line(p, p + n);
            var pln = new Plane(new Point3d(0, 0, Zval), Plane.WorldXY.Normal);
            double par0 = 0;
            Intersection.LinePlane(ln, pln, out par0);
            var pdr0 = ln.PointAt(par0);

            return pdr0;
        }
        

        private List<double> AB180(Vector3d n)
        {

            var drns = new List<double>();

            var drnyA180 = -1 *( Math.Atan2(n[0], n[1]) * (180 / Math.PI) );
            var drnzB180 = -1 * (Math.Atan2(Math.Sqrt((n[0] * n[0]) + (n[1] * n[1])), n[2]) * (180 / Math.PI));

            drnyA180 = Math.Round(drnyA180, 2);
            drnzB180 = Math.Round(drnzB180, 2);

            drns.Add(drnyA180);
            drns.Add(drnzB180);

            return drns;
        }
        

        private List<Point3d> divpts(Point3d p1, Point3d p2, int df)
        { //add division
            Vector3d vec = p2 - p1;
            var ln = p2 - p1;
            double length = ln.Length;
            double dst = length / df;
            vec.Unitize();
            Vector3d vec2 = vec * dst;


            var p3s = new List<Point3d>();

            for (int i = 0; i != df + 1; i++)
            {
                p3s.Add(p1 + vec2 * i);
            }
            return p3s;
        }
        public List<List<Curve>> find_pairs(List<Curve> crvs)
        {
            var pair_curves = new List<List<Curve>>();

            //find closed curves - toolpaths
            var closedcrvs0 = new List<Curve>();
            foreach (var curvez in crvs)
            {
                if (curvez != null)
                {
                    if (curvez.IsValid)
                    {
                        if (curvez.IsClosed)
                        {
                            closedcrvs0.Add(curvez);
                        }
                    }
                }
            }

            var pllns0 = new List<Curve>();
            var perpclosedcrvs0 = new List<Curve>();

            if (closedcrvs0 != null)
            {
                foreach (Curve cc in closedcrvs0)
                {
                    var startpt = cc.PointAtStart;
                    if(startpt.Z >= -0.1 && startpt.Z <= 0.1)
                    {
                        pllns0.Add(cc);
                    }
                    else
                    {
                        perpclosedcrvs0.Add(cc);
                    }

                }



                foreach (Curve cc1 in pllns0)
                {
                    var ptorig1 = cc1.PointAtStart;
                    var dists = new List<double>();
                    

                    foreach (Curve cc0 in perpclosedcrvs0)
                    {
                        var ptorig0 = cc0.PointAtStart;
                        var dist = ptorig0.DistanceTo(ptorig1);
                        dists.Add(dist);
                    }
                    if (dists.Count == 0) continue; // no curve above to pair with

                    var shortestdist = 1000.0;
                    var assignedcrv = 0;

                    for (int i = 0; i != dists.Count; i++)
                    {
                        if (dists[i] > 0 && dists[i] < shortestdist)
                        {
                            shortestdist = dists[i];
                            assignedcrv = i;
                        }
                    }

                    var pairs = new List<Curve>();
                    pairs.Add(cc1);
                    pairs.Add(perpclosedcrvs0[assignedcrv]);
                    pair_curves.Add(pairs);
                    
                }

                
            }

            return pair_curves;

        }

        private string write_check(List<string> arrstr)
        {
            //write header code check
            string arr = null;
            int cnt = 10;
            foreach (string st in arrstr)
            {
                arr = arr + "N" + cnt.ToString() + " " + st + Environment.NewLine;
                cnt = cnt + 10;
            }

            return arr;
        }

        private string pt2nc(Point3d pt)
        {
            string ptstr = " X" + Math.Round(pt[0], 2).ToString(CultureInfo.InvariantCulture) + " Y" + Math.Round(pt[1], 2).ToString(CultureInfo.InvariantCulture) + " Z" + Math.Round(pt[2], 2).ToString(CultureInfo.InvariantCulture);
            return ptstr;
        }
        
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
            get { return new Guid("{a41fb3c1-109c-42c7-99c6-37adf7a43418}"); }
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
