/*
 * Builds solid breps for a CNC machine pose taken from a single line of G-code text. SolveInstance
 * reads the program, a position fraction, the tool radius and the tool length, and hands them to
 * cncanim. cncanim picks the line at that fraction of the program, reads its X, Y, Z and optional
 * A and B words, and stacks a fixed table, the tool cylinder and a chain of head and frame solids
 * placed from that point. Nothing is kept between solves, so each run depends only on its four
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace LanvaRio
{
    public class BELLENO_simulate : GH_Component
    {
        /// <summary>
        /// Registers the component under category DORLATO, subcategory CNC; the first three strings
        /// are its name, nickname and description.
        /// </summary>
        public BELLENO_simulate()
            : base("BELLENO_NCsimulation", "BELLENO_NCsimulation", "Simulation", "DORLATO", "CNC")
        { }

        /// <summary>
        /// Each input has a default, so GetData normally succeeds even when unconnected; the
        /// default G-code "0" holds no axis words and therefore yields an empty output.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("G-Code", "G-Code", "G-Code", GH_ParamAccess.item,"0");
            pManager.AddNumberParameter("Position", "Position","Position", GH_ParamAccess.item,0.0);
            pManager.AddNumberParameter("Rtool", "Rtool","Rtool", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Ltool", "Ltool","Ltool", GH_ParamAccess.item, 150.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("tool", "tool", "tool", GH_ParamAccess.list);
        }

        /// <summary>
        /// Any input that cannot be read ends the solve with no output set; otherwise the breps
        /// from cncanim go to the single list output in the order they were built: table first,
        /// then tool, then the head and frame parts.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string gcode=null;
            double pos=0.5;
            double Ltool= 150.0;
            double Rtool= 10.0;

            if (!DA.GetData(0, ref gcode)) return;
            if (!DA.GetData(1, ref pos)) return;
            if (!DA.GetData(2, ref Rtool)) return;
            if (!DA.GetData(3, ref Ltool)) return;
            
            List<Brep> TOOL = cncanim(gcode, pos,Rtool,Ltool);

            if (TOOL != null)
            {
                DA.SetDataList(0, TOOL);
            }
        }


        /// <summary>
        /// Returns the machine breps for one G-code line, or an empty list when the text is null,
        /// the chosen line is out of range, or the line lacks any of X, Y or Z. Only the chosen
        /// line is read, so an axis set on an earlier line and omitted here is not carried forward.
        /// </summary>
        List<Brep> cncanim(string gcode, double pos, double Rtool, double Ltool)
        {
            List<Brep> TOOL = new List<Brep>();

            if (gcode != null)
            {
                // Splitting on '\n' alone leaves a trailing '\r' on CRLF lines; NumberStyles.Float
                // accepts that as trailing white space, so the last number on such a line still
                // parses.
                string[] lines = gcode.Split('\n');

                int index = 0;

                if (pos >= 0)
                {
                    // Maps pos in [0,1) onto a line number: with 200 lines, pos 0.25 gives 0.25 *
                    // 200 = 50. pos 1.0 lands one past the end and draws nothing; a negative pos
                    // keeps line 0.
                    index = (int)(pos * lines.Length);
                }
                
                bool isposX = false;
                bool isposY = false;
                bool isposZ = false;
                bool isposB = false;
                bool isposA = false;

                double posX = 0;
                double posY = 0;
                double posZ = 0;
                double posB = 0;
                double posA = 0;

              

                if (  index >=0 && index <= lines.Length-1)
                {
                    // Words must be separated by single spaces; doubled spaces give empty tokens,
                    // which the length check below skips.
                    string[] subs = lines[index].Split(' ');

                    foreach (var item in subs)
                    {
                        // A bare letter with no digits is ignored; if an axis letter repeats on
                        // the line, the last word with that letter sets the value.
                        if (item.Length > 1)
                        {
                            if (item[0] == 'X')
                            {
                                string val = item.Remove(0, 1);
                                // X, Y and Z are flagged only by a successful parse, with a dot
                                // decimal whatever the culture; B and A are flagged even when their
                                // value fails to parse, leaving that axis at 0.
                                if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out posX))
                                    isposX = true;
                            }
                            if (item[0] == 'Y')
                            {
                                string val = item.Remove(0, 1);
                                if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out posY)) isposY = true;
                            }
                            if (item[0] == 'Z')
                            {
                                string val = item.Remove(0, 1);
                                if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out posZ)) isposZ = true;
                            }

                            if (item[0] == 'B')
                            {
                                string val = item.Remove(0, 1);
                                double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out posB);
                                isposB = true;
                            }
                            if (item[0] == 'A')
                            {
                                string val = item.Remove(0, 1);
                                double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out posA);
                                isposA = true;
                            }
                        }
                    }

                    // All three linear axes must appear on this line; otherwise nothing, not even
                    // the table, is returned.
                    if (isposX && isposY && isposZ)
                    {
                        Point3d P0 = new Point3d(posX, posY, posZ);

                        // IsValid rejects coordinates that are not usable numbers, such as a
                        // parsed NaN or infinity.
                        if (P0.IsValid)
                        {
                            // TABLE --------------------------------------------------
                            Point3d O0 = new Point3d(750.0, 1250.0, -25.0);

                            // The box plane takes world Z as its X axis and world X as its Y axis,
                            // so its normal is world Y. With the centre at (750, 1250, -25), the
                            // table therefore fills X 0 to 1500, Y 0 to 2500 and Z -50 to 0.
                            Box BOX3 = new Box(new Plane(O0, Plane.WorldXY.Normal, Plane.WorldXY.XAxis), new Interval(-25.0 , 25.0), new Interval(-750.0, 750.0), new Interval(-1250.0, 1250.0));

                             TOOL.Add(BOX3.ToBrep());

                            // Both planes are built from three points, giving an X axis of world
                            // -X, a Y axis of world -Y and a normal of world +Z at the tool point.
                            // frame_raw takes only the A turn, so its Z axis stays world Z and
                            // parts placed on it stay upright whatever B is.
                            Plane frame_raw = new Plane(P0, P0 + new Vector3d(-1, 0, 0), P0 + new Vector3d(0, -1, 0));
                            Plane frame = new Plane(P0, P0 + new Vector3d(-1, 0, 0), P0 + new Vector3d(0, -1, 0));

                            // Angles are in degrees, and 0.017453292519943295 is the same pi/180
                            // factor. A turns both planes about the vertical through the tool
                            // point; B, negated, then tips frame alone about its already turned X
                            // axis. Unless both words are on the line, the tool stays vertical.
                            if (isposB && isposA)
                            {
                                // TOOL FRAME --------------------------------------------------
                                RhinoApp.WriteLine("Line " + index.ToString() + " A=" + posA.ToString() + ", B=" + posB.ToString());
                                frame_raw.Rotate(Math.PI / 180 * posA, frame.ZAxis);
                                frame.Rotate(Math.PI / 180 * posA, frame.ZAxis);
                                frame.Rotate(0.017453292519943295 * (posB * -1.0), frame.XAxis);
                            }

                            // TOOL --------------------------------------------------
                            Circle c = new Circle(frame, Rtool);
                            // The cylinder starts at the tool point and runs Ltool along frame's
                            // normal; capping both ends makes each part a closed brep.
                            Cylinder cyl = new Cylinder(c, Ltool);
                            TOOL.Add(cyl.ToBrep(true, true));

                            // From here, frame's origin sits at the far end of the tool, and the
                            // head parts below start from that point.
                            frame.Origin += (frame.Normal * Ltool);

                            //=====SEGA A1

                            //A1 BIG BASE
                            Circle A11C = new Circle(frame, 55.0);
                            Cylinder A11Cyl = new Cylinder(A11C, 106.0);
                            TOOL.Add(A11Cyl.ToBrep(true, true));

                            Circle A12C = new Circle(frame, 31.50);
                            // A negative height runs this 50-long collar back toward the tool tip,
                            // overlapping the tool's top end.
                            Cylinder A12Cyl = new Cylinder(A12C, -50.0);
                            TOOL.Add(A12Cyl.ToBrep(true, true));

                            // The box is centred 266.3 along the normal with a half-height of
                            // 160.3, so it runs from 106 to 426.6 and starts exactly where the
                            // 106-long A11Cyl ends.
                            Box A1BASE1 = new Box(new Plane(frame.Origin + frame.Normal * 266.30, frame.XAxis, frame.YAxis), new Interval(-71.25, 71.25), new Interval(-70.50, 70.50), new Interval(-160.3, 160.3));

                            TOOL.Add(A1BASE1.ToBrep());

                            //	A2
                            Point3d A21O = new Point3d(frame.Origin + frame.Normal * 190.00 + frame.XAxis * -121.00);
                            // This plane is built from a point and a normal, so the disc faces
                            // along frame's X axis, and the negative height sends the cylinder
                            // 268.85 toward -X from A21O.
                            Circle A22c = new Circle(new Plane(A21O, frame.XAxis), 92.00);
                            Cylinder A23Cyl = new Cylinder(A22c, -268.85);
                            TOOL.Add(A23Cyl.ToBrep(true, true));

                            // B turns frame only about its X axis, so frame.XAxis and
                            // frame_raw.XAxis agree. Stepping 134.42 along -X centres the box near
                            // the middle of A23Cyl, and a 199.5 rise with equal half-height makes
                            // it run from A21O's level straight up along world Z.
                            Point3d A24O = new Point3d(A21O + frame.XAxis * -134.42 + frame_raw.ZAxis * 199.50);

                            Box A2BASE1 = new Box(new Plane(A24O, frame_raw.XAxis, frame_raw.YAxis), new Interval(-134.4250, 134.4250), new Interval(-92.0000, 92.00), new Interval(-199.50, 199.50));
                            TOOL.Add(A2BASE1.ToBrep());

                            //A	A3
                            Point3d O31 = new Point3d(A24O + frame_raw.ZAxis * 120.50 - frame_raw.XAxis * -215.92);
                            // Subtracting -215.92 adds it, so O31 lies 120.5 up and 215.92 along
                            // frame_raw's X axis from A24O.
                            Circle c31 = new Circle(new Plane(O31, frame_raw.ZAxis), 90.00);
                            Cylinder A31Cyl = new Cylinder(c31, 105.00);
                            TOOL.Add(A31Cyl.ToBrep(true, true));

                            Point3d O34 = new Point3d(O31 + frame_raw.ZAxis * 855.00);
                            // Centred 855 above O31 with a half-height of 750, this world-aligned
                            // box spans 105 to 1605 above O31, sitting on top of the 105-long
                            // A31Cyl and ignoring A.
                            Box A34BASE1 = new Box(new Plane(O34, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-150.000, 150.00), new Interval(-125.00, 125.00), new Interval(-750.00, 750.00));

                            TOOL.Add(A34BASE1.ToBrep());

                            //A4
                            Point3d O41 = new Point3d(O31 - frame_raw.ZAxis * 108.2 - Plane.WorldXY.YAxis * 300.0);
                            // Only Y of O41 follows the tool, at O31.Y minus 300; X and Z are
                            // overwritten with fixed values, so the parts built from it move only
                            // along Y.
                            O41.X = 750.919;
                            O41.Z = 1286.0;

                            Box BOX4 = new Box(new Plane(O41, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-1700.000, 1700.00), new Interval(-175.00, 175.00), new Interval(-300.00, 300.00));

                            TOOL.Add(BOX4.ToBrep());

                            //A5
                            Point3d O51 = new Point3d(O41 - frame_raw.ZAxis * 1080.0 - Plane.WorldXY.XAxis * 1400.0);

                            // O51 is 1080 below and 1400 toward -X from O41, so BOX5 has its
                            // centre at Z 206 and spans Z -574 to 986, meeting the bottom of BOX4
                            // at 1286 - 300.
                            Box BOX5 = new Box(new Plane(O51, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-300.000, 300.00), new Interval(-175.00, 175.00), new Interval(-780.00, 780.00));

                            TOOL.Add(BOX5.ToBrep());

                            //A6
                            Point3d O61 = new Point3d(O51 + Plane.WorldXY.XAxis * 2800.0);

                            // Stepping 2800 along +X mirrors BOX5 about X = 750.919, placing this
                            // box at 2150.919 against -649.081.
                            Box BOX6 = new Box(new Plane(O61, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-300.00, 300.00), new Interval(-175.00, 175.00), new Interval(-780.00, 780.00));

                            TOOL.Add(BOX6.ToBrep());

                            //A7
                            Point3d O71 = new Point3d(O61 - Plane.WorldXY.ZAxis * 568.0 - Plane.WorldXY.XAxis * 1400.0);

                            // O71 returns to X 750.919 and sits at Z 1286 - 1080 - 568 = -362, so
                            // BOX7 spans Z -574 to -150, its bottom level with those of BOX5 and
                            // BOX6.
                            Box BOX7 = new Box(new Plane(O71, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-350.000, 350.00), new Interval(-3400.00, 3400.00), new Interval(-212.00, 212.00));

                            TOOL.Add(BOX7.ToBrep());
                        }
                    }
                }

            }

            return TOOL;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so changing it
        /// breaks files that already contain the component.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{c26d6138-e448-4a0e-9124-ce1d4c64c15c}"); } }

        public object Resources { get; private set; }
    }
}
