/*
 * Solves each component of the DORLATO and LanvaRio plug-in assemblies through Solver.Solve with
 * fixed inputs, then compares its outputs, reduced to strings, with values worked out from those
 * inputs. P turns a point into rounded invariant-culture coordinates, and Box turns a geometry's
 * bounding box into two such points, so most expectations are plain strings. Poly, Outline, Square
 * and Fold build the input curves and meshes. Several tests rerun a solve inside German, where
 * reading a dot decimal with the current culture would change the result. The class is in the
 * "PlateTools document" collection, so xUnit does not run it in parallel with other classes of
 * that collection; this matters for Job11's count of objects in the one active document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using LanvaRio;
using Rhino.Geometry;
using Xunit;
using static PluginTests.Solver;

namespace PluginTests
{
    // Jobs 1 to 15 of jobs.md, each solved as the host does, then the rules and error paths they rest on.
    [Collection("PlateTools document")]
    public class ComponentTests
    {
        // Runs f under German number formats, whose decimal separator is a comma.
        static T German<T>(Func<T> f)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The finally puts the saved culture back even when f throws, so a failed solve does
            // not leave de-DE in force for later tests.
            try { return f(); } finally { CultureInfo.CurrentCulture = culture; }
        }

        static string P(Point3d p)
        {
            // Rounds to two decimals, then adds 0.0 so that a negative zero prints as 0:
            // Math.Round(-0.001, 2) is -0, and -0 + 0.0 is +0, which .NET formats as "0" rather
            // than "-0". The invariant culture keeps the dot under any current culture.
            return string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => (Math.Round(v, 2) + 0.0).ToString(CultureInfo.InvariantCulture)));
        }

        static string Box(object geometry)
        {
            // Brep and Mesh give their own box, and any other geometry is boxed from what Pl
            // returns for it. The result reads "min max", e.g. "0,0,0 100,50,0".
            BoundingBox b = geometry is Brep brep ? brep.GetBoundingBox(true) : geometry is Mesh mesh ? mesh.GetBoundingBox(true) : new BoundingBox(Pl(geometry));
            return P(b.Min) + " " + P(b.Max);
        }

        static PolylineCurve Poly(params double[] xyz)
        {
            return new PolylineCurve(Solver.Pts(xyz));
        }

        // The closed outline through the x,y pairs at height z.
        static PolylineCurve Outline(double[] xy, double z)
        {
            // Makes xy.Length / 2 + 1 points from xy.Length / 2 pairs, and the index modulo
            // xy.Length sends the last point back to the first pair, so the outline closes. For a
            // square's 8 numbers, i = 4 reads xy[0] and xy[1] again, giving 5 points.
            return new PolylineCurve(Enumerable.Range(0, xy.Length / 2 + 1).Select(i => new Point3d(xy[2 * i % xy.Length], xy[(2 * i + 1) % xy.Length], z)));
        }

        // A 100 square from (x, 0), counterclockwise seen from above.
        static PolylineCurve Square(double x, double z)
        {
            return Outline(new[] { x, 0, x + 100, 0, x + 100, 100, x, 100 }, z);
        }

        static double[] V(double x, double y, double z)
        {
            return new[] { x, y, z };
        }

        // Two quads meeting at a right angle along y = size: size x size flat, then standing up to z = height.
        static Mesh Fold(double size, double height)
        {
            // The shared edge runs (size,size)->(0,size) in the first quad and
            // (0,size)->(size,size) in the second, opposite ways as in a consistently oriented
            // mesh.
            return Solver.Quads(V(0, 0, 0), V(size, 0, 0), V(size, size, 0), V(0, size, 0),
                V(0, size, 0), V(size, size, 0), V(size, size, height), V(0, size, height));
        }

        static GH_Component[] Simulations()
        {
            return new GH_Component[] { new DORLATO.BELLENO_simulate(), new LanvaRio.BELLENO_simulate() };
        }

        // As the host does: the assembly info and every component the plug-in assembly holds.
        static List<GH_Component> Components(Type pluginType, out GH_AssemblyInfo info)
        {
            // Abstract types are left out because Activator cannot create them. Single fails the
            // test unless exactly one GH_AssemblyInfo type is found, and each component type needs
            // a public parameterless constructor or CreateInstance throws.
            Type[] types = pluginType.Assembly.GetTypes().Where(t => !t.IsAbstract).ToArray();
            info = (GH_AssemblyInfo)Activator.CreateInstance(types.Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            return types.Where(t => typeof(GH_Component).IsAssignableFrom(t)).Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
        }

        // The table, the tool from the line's point up by Ltool, the head's holder on top of it, and 10 more solids.
        static void AssertMachine(GH_Component sim)
        {
            // With the tip at (100,200,10) and Rtool 5, the tool's box is 95..105 by 195..205 and
            // runs from z = 10 up by Ltool 120 to 130, where the holder's box starts.
            var c = Solver.Solve(sim, ("G-Code", "G1 X100 Y200 Z10"), ("Rtool", 5.0), ("Ltool", 120.0));
            List<object> solids = c.Output("tool");
            Assert.Equal(13, solids.Count);
            Assert.Equal(new[] { "0,0,-50 1500,2500,0", "95,195,10 105,205,130", "45,145,130 155,255,236" }, solids.Take(3).Select(Box));
            // G-code has dot decimals whatever the culture.
            c = German(() => Solver.Solve((GH_Component)Activator.CreateInstance(sim.GetType()), ("G-Code", "G1 X100.5 Y200.5 Z10.5"), ("Rtool", 5.0), ("Ltool", 120.0)));
            Assert.Equal("95.5,195.5,10.5 105.5,205.5,130.5", Box(c.Output("tool")[1]));
        }

        [Fact]
        public void Job01_DorlatoLoadsItsSimulation()
        {
            GH_Component sim = Assert.Single(Components(typeof(DORLATO.TPSR6Info), out GH_AssemblyInfo info));
            Assert.Equal("DORLATO", info.Name);
            // Joins name, category, subcategory and exposure into one string; the enum prints as
            // its name, "primary".
            Assert.Equal("BELLENO_NCsimulation DORLATO > CNC primary", sim.Name + " " + sim.Category + " > " + sim.SubCategory + " " + sim.Exposure);
            Assert.Equal(new System.Drawing.Size(24, 24), sim.IconImage.Size);
        }

        [Fact]
        public void Job02_DorlatoSimulationDrawsMachineAtTheLine()
        {
            AssertMachine(new DORLATO.BELLENO_simulate());
        }

        [Fact]
        public void Job03_LanvaRioLoadsTwelveComponentsUnderDorlato()
        {
            List<GH_Component> components = Components(typeof(LanvaRioInfo), out GH_AssemblyInfo info);
            Assert.Equal("LanvaRio Info", info.Name);
            Assert.All(components, c => Assert.Equal("DORLATO", c.Category));
            // Sorted ordinally so the order GetTypes returns does not matter. A space (0x20) sorts
            // before "_" (0x5F), which puts "BELLENO Draw G-Code" before "BELLENO_Drill", and "T"
            // sorts before "i", which puts MTSJoints before MiterJoints.
            Assert.Equal(new[]
            {
                "Analysis > BELLENO_MeshAnalysis", "Analysis > BELLENO_MeshPlanarity",
                "Base Meshes > BELLENO_DiamondMesh", "Base Meshes > BELLENO_ReflexFoldMesh", "Base Meshes > BELLENO_TranslationShellMesh",
                "CNC > BELLENO Draw G-Code", "CNC > BELLENO_Drill", "CNC > BELLENO_Loftcut", "CNC > BELLENO_NCsimulation", "CNC > BELLENO_openpolycut",
                "Joints > BELLENO_MTSJoints", "Joints > BELLENO_MiterJoints",
            }, components.Select(c => c.SubCategory + " > " + c.Name).OrderBy(s => s, StringComparer.Ordinal));
            GH_Component sim = components.Single(c => c.Name == "BELLENO_NCsimulation");
            // Unlike DORLATO's copy, which is primary with a 24 by 24 icon, LanvaRio's simulation
            // is secondary and has no icon.
            Assert.Equal(GH_Exposure.secondary, sim.Exposure);
            Assert.Null(sim.IconImage);
        }

        [Fact]
        public void Job04_LanvaRioSimulationDrawsMachineAtTheLine()
        {
            AssertMachine(new LanvaRio.BELLENO_simulate());
        }

        [Fact]
        public void Job05_DiamondMeshIsOneWeldedMeshOverTheSurface()
        {
            Mesh m = Solver.Solve(new BELLENO_DiamondMesh(), ("S", Sheet), ("U", 2), ("V", 2)).Output<Mesh>("M").Single();
            // With U = V = 2 the mesh has 17 vertices and 20 faces, so the Euler check needs 36
            // edges: 17 − 36 + 20 = 1. Unwelded faces would fail it, since 20 separate triangles
            // give 60 − 60 + 20 = 20.
            Assert.Equal(new[] { 17, 20 }, new[] { m.Vertices.Count, m.Faces.Count });
            // Euler characteristic of one connected disc.
            Assert.Equal(1, m.Vertices.Count - m.TopologyEdges.Count + m.Faces.Count);
            // The mesh covers the whole Sheet, 100 by 50 in the plane z = 0.
            Assert.Equal("0,0,0 100,50,0", Box(m));
        }

        [Fact]
        public void Job06_ReflexFoldMeshMirrorsProfileAtTheFold()
        {
            var c = Solver.Solve(new BELLENO_ReflexFoldMesh(), ("C", Poly(0, 0, 0, 0, 50, 100, 0, 0, 200)), ("P", Poly(0, 0, 0, 100, 20, 0, 200, 0, 0)));
            Mesh m = c.Output<Mesh>("M").Single();
            // Three points on each curve give a 3 by 3 grid of vertices and 2 by 2 quads. Subset
            // checks only that the four points are among the nine, in any order.
            Assert.Equal(new[] { 9, 4 }, new[] { m.Vertices.Count, m.Faces.Count });
            // Moved along the cross-section into the fold plane y = 50, then on up to z = 200, mirrored.
            Assert.Subset(new HashSet<string>(m.Vertices.ToPoint3dArray().Select(P)), new HashSet<string> { "0,50,100", "100,50,60", "200,50,100", "100,-20,200" });
        }

        [Fact]
        public void Job07_TranslationShellMeshMovesCrossSectionAlongProfile()
        {
            var c = Solver.Solve(new BELLENO_TranslationShellMesh(), ("C", Poly(0, 0, 0, 100, 0, 50, 200, 0, 0)), ("P", Poly(0, 0, 0, 0, 100, 30, 0, 200, 0)));
            Mesh m = c.Output<Mesh>("M").Single();
            Assert.Equal(new[] { 9, 4 }, new[] { m.Vertices.Count, m.Faces.Count });
            // C spans x 0..200 and P spans y 0..200. The middles (100,0,50) and (0,100,30) add up
            // to 100,100,80, the highest vertex, which sets the top of the box at z = 80.
            Assert.Equal("0,0,0 200,200,80", Box(m));
            Assert.Contains("100,100,80", m.Vertices.ToPoint3dArray().Select(P));
        }

        [Fact]
        public void Job08_MeshAnalysisGivesRightAngleFoldAndFaces()
        {
            var c = Solver.Solve(new BELLENO_MeshAnalysis(), ("M", Fold(100, 100)));
            // The two faces of Fold(100, 100) meet at 90 degrees along their one shared edge,
            // (0,100,0) to (100,100,0), and Ep is the midpoint of that edge. Fp holds the face
            // centres: (50,50,0) for the flat face and (50,100,50) for the upright one.
            Assert.Equal(new[] { 90.0 }, c.Output<double>("Da"));
            Assert.Equal(new[] { "50,100,0" }, c.Output<Point3d>("Ep").Select(P));
            Assert.Equal(new[] { "50,50,0", "50,100,50" }, c.Output<Point3d>("Fp").Select(P));
            Assert.Equal(new[] { 0, 1 }, c.Output<int>("Fi"));
        }

        [Fact]
        public void Job09_MeshPlanarityGivesEachFaceAndItsGap()
        {
            var c = Solver.Solve(new BELLENO_MeshPlanarity(), ("M", Fold(100, 100)));
            // Both quads are flat, so each gap is 0. Mesh faces gives one mesh per face, boxed in
            // face order.
            Assert.Equal(new[] { 0.0, 0.0 }, c.Output<double>("Pl"));
            Assert.Equal(new[] { "0,0,0 100,100,0", "0,100,0 100,100,100" }, c.Output<Mesh>("Mesh faces").Select(Box));
        }

        [Fact]
        public void Job10_LoftcutGivesNumberedGCodeForBothPairs()
        {
            // Two base squares at z = 0 and the same two at z = 100 straight above them make two
            // pairs, no0 and no1.
            var c = Solver.Solve(new BELLENO_Loftcut(), ("Curves", Square(0, 0)), ("Curves", Square(500, 0)), ("Curves", Square(500, 100)), ("Curves", Square(0, 100)));
            string[] lines = c.Output<string>("G-Code").Single().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Block numbers step by 10: line i must start with "N", then 10i + 10, then a space,
            // so the first line is N10.
            Assert.All(lines.Select((line, i) => (line, i)), x => Assert.StartsWith("N" + (10 * x.i + 10) + " ", x.line));
            Assert.Equal("N10 Add your CNC header here", lines[0]);
            Assert.EndsWith(" G0 X0 Y0 Z300 (endpos)", lines.Last());
            // Substring takes the 8 characters before a line's last character, e.g. "pair no0".
            Assert.Equal(new[] { "pair no0", "pair no1" }, lines.Where(l => l.Contains("(start CounterClockwise pair")).Select(l => l.Substring(l.Length - 9, 8)));
            // Two infeeds per pair, the tool one radius outside the wall.
            Assert.Equal(new[] { "X-10 Y-10 Z50", "X-10 Y-10 Z0", "X490 Y-10 Z50", "X490 Y-10 Z0" },
                lines.Where(l => l.EndsWith("(dive)")).Select(l => string.Join(" ", l.Split(' ').Skip(2).Take(3))));
            // Dot decimals whatever the culture.
            c = German(() => Solver.Solve(new BELLENO_Loftcut(), ("Curves", Square(0.5, 0)), ("Curves", Square(0.5, 100)), ("Infeed", 1), ("Zfeed", 2000.5)));
            // Square(0.5, 0) moves the corner to x = 0.5, so the dive lies 10 outside it at X-9.5.
            // Zfeed 2000.5 must come out as F2000.5, not F2000,5.
            Assert.Contains(" G1 X-9.5 Y-10 Z0 A0 B0 F2000.5 (dive)", c.Output<string>("G-Code").Single());
        }

        [Fact]
        public void Job11_MtsJointsGiveDovetailedContoursAlongTheFold()
        {
            int before = Rhino.RhinoDoc.ActiveDoc.Objects.Count();
            var c = Solver.Solve(new BELLENO_MTSJoints(), ("Mesh", Fold(1000, 1000)));
            List<object> contours = c.Output("Pl");
            // Two plates with two contours each.
            Assert.Equal(4, contours.Count);
            Assert.All(contours, o => Assert.True(Pl(o).IsClosed));
            // The flat plate's contour and the upright plate's run to and fro across the fold line.
            Assert.True(Crossings(Pl(contours[0]).Select(p => p.Y - 1000)) >= 8);
            // For the upright plate the fold line is z = 0, so Z is the offset itself; for the
            // flat plate the fold line is y = 1000.
            Assert.True(Crossings(Pl(contours[2]).Select(p => p.Z)) >= 8);
            // Zero vectors are filtered out; with no Insert Vectors given, the only one left is
            // 0,-100,0.
            Assert.Equal(new[] { "0,-100,0" }, c.Output<Vector3d>("IV_vecs").Where(v => v.Length > 0).Select(v => P(new Point3d(v.X, v.Y, v.Z))));
            // A user's vector "edge,x,y,z" reads dot decimals whatever the culture; the solves add nothing to the document.
            c = German(() => Solver.Solve(new BELLENO_MTSJoints(), ("Mesh", Fold(1000, 1000)), ("Insert Vectors", "0,0.5,0,1")));
            // The input's x,y,z of 0.5,0,1 comes out as 50,0,100, ahead of the vector of the first
            // solve. Read with de-DE rules, "0.5" would be 5.
            Assert.Equal(new[] { "50,0,100", "0,-100,0" }, c.Output<Vector3d>("IV_vecs").Where(v => v.Length > 0).Select(v => P(new Point3d(v.X, v.Y, v.Z))));
            Assert.Equal(before, Rhino.RhinoDoc.ActiveDoc.Objects.Count());
        }

        // Sign changes among the points half a plate thickness (10.5) off the fold line.
        static int Crossings(IEnumerable<double> offsets)
        {
            // Only points within 0.01 of 10.5 off the fold count as lying on a side. For example,
            // offsets 10.5, -10.5, 10.5 give 2 crossings.
            double[] sides = offsets.Where(d => Math.Abs(Math.Abs(d) - 10.5) < 0.01).ToArray();
            // Needs at least one kept point: with none, Range gets a count of -1 and throws
            // ArgumentOutOfRangeException.
            return Enumerable.Range(1, sides.Length - 1).Count(i => Math.Sign(sides[i]) != Math.Sign(sides[i - 1]));
        }

        [Fact]
        public void Job12_MiterJointsGiveMitredChamferedPlates()
        {
            var c = Solver.Solve(new BELLENO_MiterJoints(), ("Mesh", Fold(1000, 1000)));
            List<object> contours = c.Output("Pl");
            Assert.Equal(new[] { 4, 2 }, new[] { contours.Count, c.Output("Pm").Count });
            // The flat plate in its face plane (chamfer 1), and 21 above it, mitred at the fold (chamfer 21).
            Assert.Equal("0,0,0 1000,1000,0", Box(contours[0]));
            // The flat plate's corner (1000,0,0) is pulled back by chamfer 1 to 999,0,0.
            Assert.Contains("999,0,0", Pl(contours[0]).Select(P));
            Assert.Equal("0,0,21 1000,979,21", Box(contours[1]));
            // In the upper contour's first corners, 979 = 1000 − 21 and 958 = 1000 − 2 × 21.
            Assert.Equal(new[] { "979,0,21", "1000,21,21", "1000,958,21", "979,979,21" }, Pl(contours[1]).Take(4).Select(P));
        }

        [Fact]
        public void Job13_DrawGCodeGivesToolpathThroughMoves()
        {
            var c = Solver.Solve(new BELLENO_drawnc(), ("G-Code", "G1 X0 Y0 Z0\nG1 X10 Y0 Z5\nG1 X10 Y20 Z5"));
            // Each G1 line with X, Y and Z becomes one point, in order.
            Assert.Equal(new[] { "0,0,0", "10,0,5", "10,20,5" }, c.Output<Polyline>("Toolpath").Single().Select(P));
            c = German(() => Solver.Solve(new BELLENO_drawnc(), ("G-Code", "G1 X0.5 Y0 Z0\nG1 X10 Y20.5 Z5")));
            Assert.Equal(new[] { "0.5,0,0", "10,20.5,5" }, c.Output<Polyline>("Toolpath").Single().Select(P));
        }

        [Fact]
        public void Job14_DrillAnswersItsExpiry()
        {
            var c = Solver.Solve(new BELLENO_drill(), ("Points", new Point3d(10, 20, 0)), ("Points", new Point3d(30, 40, 0)));
            Assert.Equal(new[] { "error_80708" }, c.Output<string>("G-Code"));
        }

        [Fact]
        public void Job15_OpenPolycutAnswersItsExpiry()
        {
            var c = Solver.Solve(new BELLENO_openpolycut(), ("Open Polylines", Poly(0, 0, 0, 100, 0, 0, 100, 50, 0)));
            Assert.Equal(new[] { "error_80708" }, c.Output<string>("G-Code"));
        }

        // Rules and error paths; the simulation's are checked on both plug-ins' copies.

        // Ten lines, the n-th moving to x = 100 n.
        static readonly string TenLines = string.Join("\n", Enumerable.Range(0, 10).Select(n => "G1 X" + 100 * n + " Y0 Z0"));

        [Theory]
        [InlineData(0.3, 3)]
        [InlineData(0.99, 9)]
        [InlineData(-0.5, 0)]
        public void SimulationTakesLineFloorOfPositionTimesLineCount(double position, int line)
        {
            foreach (GH_Component sim in Simulations())
            {
                var c = Solver.Solve(sim, ("G-Code", TenLines), ("Position", position));
                Assert.Equal((100 * line - 10) + ",-10,0 " + (100 * line + 10) + ",10,150", Box(c.Output("tool")[1]));
            }
        }

        [Theory]
        [InlineData("G1 Xa Y200 Z10", 0.0)]
        [InlineData("G1 X100 Y200 Z", 0.0)]
        [InlineData(null, 1.0)]
        public void SimulationDrawsNothingWithoutPositionOnTheLine(string gcode, double position)
        {
            foreach (GH_Component sim in Simulations())
            {
                // Covers an X that does not parse, an empty Z, and position 1.0, where floor(1.0 ×
                // 10) = 10 lies past the last line, 9. Each gives no solids, and Message stays
                // null.
                var c = Solver.Solve(sim, ("G-Code", gcode ?? TenLines), ("Position", position));
                Assert.Empty(c.Output("tool"));
                Assert.Null(c.Message);
            }
        }

        [Theory]
        [InlineData("G1 X100 Y200 Z10 B90", "95,195,10 105,205,130")]
        [InlineData("G1 X100 Y200 Z10 A90", "95,195,10 105,205,130")]
        [InlineData("G1 X100 Y200 Z10 A90 B90", "100,195,5 220,205,15")]
        public void SimulationTurnsToolByAThenBOnlyWithBoth(string gcode, string tool)
        {
            foreach (GH_Component sim in Simulations())
            {
                // A or B alone leaves the tool upright, as in Job02. A90 with B90 lays it along +x
                // from the tip: x runs from 100 to 220 (120 long), and y and z stay within 5 of
                // 200 and 10.
                var c = Solver.Solve(sim, ("G-Code", gcode), ("Rtool", 5.0), ("Ltool", 120.0));
                Assert.Equal(tool, Box(c.Output("tool")[1]));
            }
        }

        [Fact]
        public void DrawGCodeDropsRepeatedPointsAndLinesWithoutXYZ()
        {
            // The first move, to the origin, comes after a line without one.
            var c = Solver.Solve(new BELLENO_drawnc(), ("G-Code", "G90\nG1 X0 Y0 Z0\nG1 X10 Y0 Z5\nG1 X10 Y0 Z5\nG1 X20 Y20\nG1 X10 Y20 Z5\nM30"));
            Assert.Equal(new[] { "0,0,0", "10,0,5", "10,20,5" }, c.Output<Polyline>("Toolpath").Single().Select(P));
        }

        [Fact]
        public void DrawGCodeWithoutMovesGivesEmptyPolyline()
        {
            var c = Solver.Solve(new BELLENO_drawnc(), ("G-Code", "G90\nM30"));
            Assert.Empty(c.Output<Polyline>("Toolpath").Single());
        }

        [Fact]
        public void LoftcutPairsABaseCurveWithTheFirstCurveAboveItWhenNoneIsWithin1000()
        {
            // Both squares above are more than 1000 from the base: the one 1100 straight up is nearer, but listed second.
            var c = Solver.Solve(new BELLENO_Loftcut(), ("Curves", Square(0, 0)), ("Curves", Square(-1000, 500)), ("Curves", Square(0, 1100)), ("Infeed", 1));
            string[] dives = c.Output<string>("G-Code").Single().Split('\n').Where(l => l.Contains("(dive)")).ToArray();
            // Skip(5).Take(2) picks the A and B words of the dive. The first-listed square lies
            // 1000 over in x and 500 up, and atan(1000 / 500) is 63.43 degrees, which gives
            // B-63.43.
            Assert.Equal(new[] { "A90 B-63.43" }, dives.Select(l => string.Join(" ", l.Split(' ').Skip(5).Take(2))));
        }

        [Theory]
        [InlineData(new double[] { 0, 0, 100, 0, 100, 50, 50, 50, 50, 100, 0, 100 }, true, "X57.07 Y57.07 Z-3.5")]
        [InlineData(new double[] { 0, 0, 100, 0, 100, 50, 50, 50, 50, 100, 0, 100 }, false, "")]
        [InlineData(new double[] { 0, 0, 0, 100, 100, 100, 100, 0 }, true, "X7.07 Y92.93 Z-3.5 X92.93 Y92.93 Z-3.5 X92.93 Y7.07 Z-3.5 X7.07 Y7.07 Z-3.5")]
        [InlineData(new double[] { 0, 100, 50, 100, 50, 50, 100, 50, 100, 0, 0, 0 }, true, "X42.93 Y92.93 Z-3.5 X92.93 Y42.93 Z-3.5 X92.93 Y7.07 Z-3.5 X7.07 Y7.07 Z-3.5 X7.07 Y92.93 Z-3.5")]
        public void LoftcutNotchesConcaveCorners(double[] outline, bool notch, string notches)
        {
            // Counterclockwise from above is cut outside (the L's inner corner is concave), clockwise, a hole, inside
            // (the L hole's five outer corners, not its inner one).
            var c = Solver.Solve(new BELLENO_Loftcut(), ("Curves", Outline(outline, 0)), ("Curves", Outline(outline, 100)), ("Infeed", 1), ("Notch", notch));
            string[] lines = c.Output<string>("G-Code").Single().Split('\n').Where(l => l.Contains("(notch 1)")).ToArray();
            // Skip(2).Take(3) picks the X, Y and Z words. Each notch lies 10/√2 = 7.07 in from its
            // corner along both axes: the L's concave corner (50,50) gives 57.07,57.07, and the
            // hole's corner (100,100) gives 92.93,92.93. With Notch false, no line is marked.
            Assert.Equal(notches, string.Join(" ", lines.Select(l => string.Join(" ", l.Split(' ').Skip(2).Take(3)))));
        }

        [Theory]
        [InlineData(0.04, "")]
        [InlineData(0.06, "179.9")]
        public void MeshAnalysisLeavesOutNakedAndFlatEdges(double tilt, string angles)
        {
            // Three quads in a row, the third turned up by tilt degrees about x = 200; flat within 0.05 degree counts as flat.
            double x = 200 + 100 * Math.Cos(tilt * Math.PI / 180), z = 100 * Math.Sin(tilt * Math.PI / 180);
            // x and z put the third quad's far edge 100 from x = 200, tilted up by tilt degrees.
            // The only inner edges are at x = 100, exactly flat, and at x = 200; border edges
            // belong to one face each.
            Mesh mesh = Solver.Quads(V(0, 0, 0), V(100, 0, 0), V(100, 100, 0), V(0, 100, 0), V(100, 0, 0), V(200, 0, 0), V(200, 100, 0), V(100, 100, 0),
                V(200, 100, 0), V(200, 0, 0), V(x, 0, z), V(x, 100, z));
            var c = Solver.Solve(new BELLENO_MeshAnalysis(), ("M", mesh));
            // At tilt 0.06 the fold is 180 − 0.06 = 179.94 degrees, shown as 179.9. At 0.04 it
            // counts as flat and gives no angle and no Ep.
            Assert.Equal(angles, string.Join(" ", c.Output<double>("Da").Select(d => d.ToString(CultureInfo.InvariantCulture))));
            Assert.Equal(angles == "" ? 0 : 1, c.Output("Ep").Count);
            // Fp has a point for all three faces either way.
            Assert.Equal(3, c.Output("Fp").Count);
            Assert.Null(c.Message);
        }

        [Fact]
        public void MeshPlanarityGivesDiagonalGapOfTwistedQuadAndZeroForTriangle()
        {
            var mesh = new Mesh();
            foreach (double[] v in new[] { V(0, 0, 0), V(100, 0, 0), V(100, 100, 10), V(0, 100, 0), V(0, -100, 0) })
            {
                mesh.Vertices.Add(v[0], v[1], v[2]);
            }
            // Vertex 2 is lifted 10, which twists the quad. The triangle 0, 4, 1 shares vertices 0
            // and 1 and is planar, as every triangle is.
            mesh.Faces.AddFace(0, 1, 2, 3);
            mesh.Faces.AddFace(0, 4, 1);
            var c = Solver.Solve(new BELLENO_MeshPlanarity(), ("M", mesh));
            // Distance of the lines (0,0,0)-(100,100,10) and (100,0,0)-(0,100,0): 100000 / sqrt(2e6 + 4e8).
            Assert.Equal(new[] { 4.9875, 0 }, c.Output<double>("Pl").Select(d => Math.Round(d, 4)));
            // Each face comes out as its own mesh, with 4 and 3 vertices.
            Assert.Equal(new[] { 4, 3 }, c.Output<Mesh>("Mesh faces").Select(m => m.Vertices.Count));
        }

        [Fact]
        public void MtsJointsLeaveOutPlateWithEdgeShorterThanFourThicknesses()
        {
            // The upright plate is 60 high, below 4 x 21: only the flat plate's two contours.
            var c = Solver.Solve(new BELLENO_MTSJoints(), ("Mesh", Fold(1000, 60)));
            // The flat plate's contours lie 10.5 below and above its face, half of 21, and reach
            // 10.5 past the fold at y = 1000.
            Assert.Equal(new[] { "0,0,-10.5 1000,1010.5,-10.5", "0,0,10.5 1000,1010.5,10.5" }, c.Output("Pl").Select(Box));
        }

        // After the four contours: per plate its label (a box per digit, a tenth of the median edge high), then
        // its contours laid flat on a plane 1.2 times the longest edge further along x.
        [Fact]
        public void MtsJointsLayOutLabelledFlatPlatesAndMeshes()
        {
            var c = Solver.Solve(new BELLENO_MTSJoints(), ("Mesh", Fold(1000, 1000)), ("Mesh out", true), ("Fabrication Conts", true));
            // Skip(4) passes the four contours of the plain solve. With the TextEntity stub, a
            // label character is a 60 by 100 box: 0.6 of a height of 100, a tenth of the 1000
            // edges. The second plate's label starts at x = 1200 = 1.2 × 1000, and its flat
            // contours centre on that x, while the first plate's centre on 0.
            Assert.Equal(new[]
            {
                "0,0,0 60,100,0", "-500,-500,21 500,510.5,21", "-500,-500,0 500,510.5,0",
                "1200,0,0 1260,100,0", "700,-510.5,21 1700,500,21", "700,-510.5,0 1700,500,0",
            }, c.Output("Pl").Skip(4).Select(Box));
            // Skip(2) passes the first two meshes; the flat ones are 21 thick, from z 0 to 21.
            Assert.Equal(new[] { "-500,-500,0 500,510.5,21", "700,-510.5,0 1700,500,21" }, c.Output("Plate_mesh").Skip(2).Select(Box));
        }

        [Fact]
        public void MiterJointsWithFlattenLayOutLabelledFlatPlates()
        {
            var c = Solver.Solve(new BELLENO_MiterJoints(), ("Mesh", Fold(1000, 1000)), ("Flatten", true));
            // The top contours stop 21 short on the mitred side (479 = 500 − 21), while the bottom
            // ones keep the full 1000.
            Assert.Equal(new[]
            {
                "0,0,0 60,100,0", "-500,-500,21 500,479,21", "-500,-500,0 500,500,0",
                "1200,0,0 1260,100,0", "700,-479,21 1700,500,21", "700,-500,0 1700,500,0",
            }, c.Output("Pl").Skip(4).Select(Box));
            Assert.Equal(4, c.Output("Pm").Count);
        }

        [Fact]
        public void MiterJointsPlateLiesOnTheFaceNormalSideWhenEdgeDAIsLongest()
        {
            // Counterclockwise from above, D-A the longest edge.
            Mesh mesh = Solver.Quads(V(0, 0, 0), V(80, 0, 0), V(80, 90, 0), V(0, 100, 0));
            // Edges are A-B 80, B-C 90, C-D about 80.6 and D-A 100. With both chamfers 0, each
            // contour's first point lies exactly at z 0 or z 21, and the second at 21 puts the
            // plate on the +z side.
            var c = Solver.Solve(new BELLENO_MiterJoints(), ("Mesh", mesh), ("ChamferBot", 0.0), ("ChamferTop", 0.0));
            Assert.Equal(new[] { 0.0, 21.0 }, c.Output("Pl").Select(o => Math.Round(Pl(o)[0].Z, 6)));
        }

        [Fact]
        public void DiamondMeshRaisesDivisionsBelowOne()
        {
            Mesh m = Solver.Solve(new BELLENO_DiamondMesh(), ("S", Sheet), ("U", 0), ("V", -3)).Output<Mesh>("M").Single();
            // U 0 and V -3 are raised to 1, giving a single cell of 7 vertices and 6 faces that
            // still spans the whole 100 by 50 sheet.
            Assert.Equal(new[] { 7, 6 }, new[] { m.Vertices.Count, m.Faces.Count });
            Assert.Equal("0,0,0 100,50,0", Box(m));
        }

        [Fact]
        public void ReflexFoldMeshOfCurveThatIsNoPolylineIsEmpty()
        {
            // C has a single point, so it is no polyline; the output is still one mesh, with no
            // vertices or faces.
            var c = Solver.Solve(new BELLENO_ReflexFoldMesh(), ("C", Poly(0, 0, 0)), ("P", Poly(0, 0, 0, 100, 0, 0)));
            Mesh m = c.Output<Mesh>("M").Single();
            Assert.Equal(new[] { 0, 0 }, new[] { m.Vertices.Count, m.Faces.Count });
        }
    }
}
