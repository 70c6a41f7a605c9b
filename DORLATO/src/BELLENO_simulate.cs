/*
 * Turns one line of a G-code text into a set of Brep solids that show a CNC machine at that point
 * of the program. SolveInstance reads the text, a 0–1 position, the tool radius and the tool
 * length, then hands them to cncanim. cncanim picks the line, reads its X, Y, Z, A and B words,
 * and builds a fixed bed plus a chain of tool, spindle and gantry solids. Each solid is placed
 * from the point of the one before it. Nothing is kept between solves, so every solve builds the
 * whole set again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Grasshopper.Kernel;
using System.Runtime;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using System.Windows.Forms;

using Grasshopper.Kernel.Types;
using System.Drawing;
using Rhino.Collections;
using GH_IO;
using GH_IO.Serialization;

namespace DORLATO
{
    public class BELLENO_simulate : GH_Component
    {
        /// <summary>
        /// Registers the component under the category "DORLATO" and the subcategory "CNC", with the
        /// same text as both its name and its nickname.
        /// </summary>
        public BELLENO_simulate()
          : base("BELLENO_NCsimulation", "BELLENO_NCsimulation",
              "Simulation", "DORLATO", "CNC")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The default "0" is a single line with no X, Y or Z word, so an unconnected component
            // outputs nothing.
            pManager.AddTextParameter("G-Code", "G-Code", "G-Code", GH_ParamAccess.item, "0");
            // Position is read as a fraction of the line count, not as a line index.
            pManager.AddNumberParameter("Position", "Position", "Position", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("Rtool", "Rtool", "Rtool", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Ltool", "Ltool", "Ltool", GH_ParamAccess.item, 150.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // A list output, because one solve returns many solids, or none when the chosen line
            // has no full coordinate.
            pManager.AddBrepParameter("tool", "tool", "tool", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These starting values are overwritten by GetData. If any GetData fails, the method
            // returns before any output is set.
            string gcode = null;
            double position = 0.5;
            double Ltool = 150;
            double Rtool = 10;
            
            if (!DA.GetData(0, ref gcode)) { return; }
            if (!DA.GetData(1, ref position)) { return; }
            if (!DA.GetData(2, ref Rtool)) { return; }
            if (!DA.GetData(3, ref Ltool)) { return; }

            List<Brep> br = cncanim(gcode, position, Rtool, Ltool);

            if (br != null)
            {
                DA.SetDataList(0, br);
            }

        }


        //--------------------------------------------------------
        List<Brep> cncanim(string gcode, double pos, double Rtool, double Ltool)
        {
            List<Brep> breps = new List<Brep>();

            if (gcode != null)
            {
                // A final newline gives an empty last entry, and that entry counts in
                // lines.Length. CRLF text leaves a '\r' at the end of the last token, which
                // NumberStyles.Float accepts as trailing white space.
                string[] lines = gcode.Split('\n');
                int line = 0;
                if(pos >= 0)
                {
                    // With 10 lines, pos 0.5 gives line 5. pos 1.0 gives 10, which is past the
                    // last index, so nothing is drawn. A negative pos leaves line at 0.
                    line = (int)(pos * lines.Length);
                }
               
                bool Xbool = false;
                bool Ybool = false;
                bool Zbool = false;
                bool Bbool = false;
                bool Abool = false;

                double X = 0;
                double Y = 0;
                double Z = 0;
                double B = 0;
                double A = 0;

                // Also rejects positions above 1.0, which give indexes past the end.
                if (line >= 0 && line <= lines.Length - 1)
                {
                    // Words are split on single spaces only. Double spaces produce empty tokens,
                    // and the length check below skips them along with bare one-letter words.
                    string[] sLine = lines[line].Split(' ');
                    foreach (string item in sLine)
                    {
                        if (item.Length > 1)
                        {
                            // Letters are matched in upper case only. When a letter repeats on a
                            // line, its later word overwrites the earlier value.
                            if (item[0] == 'X')
                            {
                                string value = item.Remove(0, 1);
                                // G-code uses a dot decimal whatever the culture. X, Y and Z
                                // count as present only when they parse. For B and A, the letter
                                // alone sets the flag, and a failed parse leaves the value at 0.
                                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out X)) Xbool = true;
                            }
                            if (item[0] == 'Y')
                            {

                                string value = item.Remove(0, 1);
                                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out Y)) Ybool = true;
                            }
                            if (item[0] == 'Z')
                            {
                                string value = item.Remove(0, 1);
                                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out Z)) Zbool = true;
                            }
                            if (item[0] == 'B')
                            {
                                string value = item.Remove(0, 1);
                                double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out B);
                                Bbool = true;
                            }
                            if (item[0] == 'A')
                            {
                                string value = item.Remove(0, 1);
                                double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out A);
                                Abool = true;
                            }

                        }
                    }
                    // All three axes must appear on the same line. A line that gives only Z,
                    // relying on earlier lines for X and Y, draws nothing.
                    if (Xbool & Ybool & Zbool)
                    {
                        Point3d tip = new Point3d(X, Y, Z);

                        // Guards against parsed values such as NaN, which TryParse accepts but
                        // which are not valid coordinates.
                        if (tip.IsValid)
                        {

                            // The plane's X axis is world Z and its Y axis is world X, so the
                            // intervals give Z 50, X 1500 and Y 2500. Around this origin the bed
                            // spans X 0..1500, Y 0..2500 and Z -50..0, whatever the tip position.
                            Point3d Origin = new Point3d(750, 1250, -25.000);
                            Box box = new Box(new Plane(Origin, Plane.WorldXY.Normal, Plane.WorldXY.XAxis), new Interval(-25.000, 25.000), new Interval(-750.000, 750.000), new Interval(-1250.000, 1250.000));
                            breps.Add(box.ToBrep());



                            Plane tool = new Plane(tip, tip + new Vector3d(-1, 0, 0), tip + new Vector3d(0, -1, 0));
                            // Kept separate on purpose. tool receives only the A rotation, while
                            // tiltedTool receives A and then B. Parts built from tool.* below
                            // follow A but not B.
                            Plane tiltedTool = new Plane(tip, tip + new Vector3d(-1, 0, 0), tip + new Vector3d(0, -1, 0));

                            // Both rotary words are needed. A line with only A or only B leaves
                            // both planes unrotated.
                            if (Bbool & Abool)
                            {
                                RhinoApp.WriteLine("Line " + line + " A=" + A + ", B=" + B);
                                // A and B are in degrees. A turns about the plane's Z axis, which
                                // is still vertical because tiltedTool has not been rotated yet.
                                tool.Rotate(A * RhinoMath.ToRadians(1), tiltedTool.ZAxis);
                                tiltedTool.Rotate(A * RhinoMath.ToRadians(1), tiltedTool.ZAxis);
                                // B is applied with a negative sign, about the X axis the plane
                                // has after the A turn.
                                tiltedTool.Rotate(B * RhinoMath.ToRadians(-1), tiltedTool.XAxis);
                            }


                            // The tool is a capped cylinder that rises from the tip along the
                            // tilted normal, Ltool long with radius Rtool.
                            Circle PCircle = new Circle(tiltedTool, Rtool);
                            Cylinder PCya = new Cylinder(PCircle, Ltool);
                            breps.Add(PCya.ToBrep(true, true));

                            // Moves the working origin to the top of the tool. This must come
                            // after the tool cylinder and before every part below, since all of
                            // them are placed from the moved origin.
                            tiltedTool.Origin += tiltedTool.Normal * Ltool;

                            Circle outTool = new Circle(tiltedTool, 55);
                            Cylinder outToolcya = new Cylinder(outTool, 70 + 36);
                            breps.Add(outToolcya.ToBrep(true, true));

                            Circle inTool = new Circle(tiltedTool, 31.5);
                            // A negative height makes this cylinder extend 50 back down toward the
                            // tip from the tool top.
                            Cylinder inToolcya = new Cylinder(inTool, -50);
                            breps.Add(inToolcya.ToBrep(true, true));

                            // With its centre 266.3 up and a half height of 160.3, the box spans
                            // 106 to 426.6 along the normal. It starts where the 106-high holder
                            // cylinder ends.
                            Box MotorspindleBox = new Box(new Plane(tiltedTool.Origin + tiltedTool.Normal * 266.3, tiltedTool.XAxis, tiltedTool.YAxis), new Interval(-71.250, 71.250), new Interval(-70.500, 70.500), new Interval(-160.3, 160.3));
                            breps.Add(MotorspindleBox.ToBrep());


                            Point3d motorSpindleCenterA = new Point3d(tiltedTool.Origin + tiltedTool.Normal * 190 + tiltedTool.XAxis * -121);
                            // 184 / 2 is integer division, which is exact here: the radius is 92.
                            // The circle's plane is normal to the tool X axis, so this cylinder
                            // lies sideways and extends 268.85 in the negative X direction.
                            Circle ASpindleCircle = new Circle(new Plane(motorSpindleCenterA, tiltedTool.XAxis), 184 / 2);
                            Cylinder ASpindleCya = new Cylinder(ASpindleCircle, -268.85);
                            breps.Add(ASpindleCya.ToBrep(true, true));

                            // From here on, positions and axes come from tool, which has A but not
                            // B. These parts turn with A but stay upright when B tilts.
                            Point3d motorSpindleCenterAA = new Point3d(motorSpindleCenterA + tiltedTool.XAxis * -134.42 + tool.ZAxis * 199.5);
                            Box BSpindleBox = new Box(new Plane(motorSpindleCenterAA, tool.XAxis, tool.YAxis), new Interval(-134.425, 134.425), new Interval(-(184 / 2), (184 / 2)), new Interval(-199.5, 199.5));
                            breps.Add(BSpindleBox.ToBrep());

                            // Subtracting -215.92 times X moves the point +215.92 along the tool X
                            // axis.
                            Point3d motorSpindleCenterAAA = new Point3d(motorSpindleCenterAA + tool.ZAxis * 120.5 - tool.XAxis * -215.92);
                            Circle ASpindleCircleII = new Circle(new Plane(motorSpindleCenterAAA, tool.ZAxis), (180 / 2));
                            Cylinder ASpindleCyaII = new Cylinder(ASpindleCircleII, 105);
                            breps.Add(ASpindleCyaII.ToBrep(true, true));

                            // The table box uses world axes, so it does not rotate with A.
                            Point3d motorSpindleTable = new Point3d(motorSpindleCenterAAA + tool.ZAxis * 855);
                            Box tableBox = new Box(new Plane(motorSpindleTable, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-150, 150), new Interval(-250 / 2, 250 / 2), new Interval(-1500 / 2, 1500 / 2));
                            breps.Add(tableBox.ToBrep());

                            // Only Y follows the tip chain, shifted -300 in world Y. X and Z are
                            // then fixed at 750.919 and 1286.
                            Point3d a1 = new Point3d(motorSpindleCenterAAA - tool.ZAxis * 108.2 - Plane.WorldXY.YAxis * 300);
                            a1.X = 700 + 50.919;
                            a1.Z = 1286.000;
                            Box A11Box = new Box(new Plane(a1, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-(3400 / 2), (3400 / 2)), new Interval(-(350 / 2), (350 / 2)), new Interval(-(600 / 2), (600 / 2)));
                            breps.Add(A11Box.ToBrep());

                            // tool.ZAxis stays world Z because A turns about a vertical axis. This
                            // leg therefore sits 1080 lower and 1400 lower in X: at X -649.081.
                            Point3d a2 = new Point3d(a1 - tool.ZAxis * (1080) - Plane.WorldXY.XAxis * 1400);
                            Box A12Box = new Box(new Plane(a2, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-(600 / 2), (600 / 2)), new Interval(-(350 / 2), (350 / 2)), new Interval(-(1560 / 2), (1560 / 2)));
                            breps.Add(A12Box.ToBrep());

                            // Moving 2800 in X puts the second leg at X 2150.919, so the two legs
                            // are symmetric about a1.X.
                            Point3d a3 = new Point3d(a2 + Plane.WorldXY.XAxis * 2800);
                            Box A13Box = new Box(new Plane(a3, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-(600 / 2), (600 / 2)), new Interval(-(350 / 2), (350 / 2)), new Interval(-(1560 / 2), (1560 / 2)));
                            breps.Add(A13Box.ToBrep());

                            // Returns to a1.X at Z 1286 - 1080 - 568 = -362. The result is a
                            // 6800-long beam along Y, centred on the tip-derived Y.
                            Point3d a4 = new Point3d(a3 - Plane.WorldXY.ZAxis * 568 - Plane.WorldXY.XAxis * 1400);
                            Box A14Box = new Box(new Plane(a4, Plane.WorldXY.XAxis, Plane.WorldXY.YAxis), new Interval(-(700 / 2), (700 / 2)), new Interval(-(6800 / 2), (6800 / 2)), new Interval(-(424 / 2), (424 / 2)));
                            breps.Add(A14Box.ToBrep());


                        }
                    }



                }
            }


            // The list is empty when gcode is null, when the position falls outside the lines, or
            // when the line lacks a parsable X, Y or Z.
            return breps;
        }
        //--------------------------------------------------------


        public override GH_Exposure Exposure
        {
            get
            {
                // Shows the component in the first section of its subcategory panel.
                return GH_Exposure.primary;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.play;
            }
        }
        public object Resources { get; private set; }

        public override Guid ComponentGuid
        {
            // Grasshopper uses this GUID to find the component when it loads saved definitions. A
            // different value would leave existing files pointing at an unknown component.
            get { return new Guid("{c26d6138-e448-4a0e-9124-ce1d4c64c15c}"); }
        }
    }
}
