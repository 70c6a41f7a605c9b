using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using LanvaRio;
using Xunit;
using static PluginTests.Solver;

namespace PluginTests
{
    // What a call adds to RhinoDoc.ActiveDoc is read while no other test adds to it.
    [CollectionDefinition("PlateTools document", DisableParallelization = true)]
    public class PlateToolsDocument
    {
    }

    // Jobs 16 to 21 of jobs.md (public calls of PlateTools and PlateToolsR6), then their rules and error paths.
    [Collection("PlateTools document")]
    public class PlateToolsTests
    {
        static readonly PointComparer Same = new PointComparer();

        class PointComparer : IEqualityComparer<Point3d>
        {
            public bool Equals(Point3d a, Point3d b) => a.DistanceTo(b) < 1e-3;
            public int GetHashCode(Point3d p) => 0;
        }

        static void Near(double x, double y, double z, Point3d p) => Assert.True(Same.Equals(p, new Point3d(x, y, z)), x + "," + y + "," + z + " <> " + p);

        // Whether the points x,y,z,... are all among the points, or on the plane.
        static bool Has(IEnumerable<Point3d> points, params double[] xyz) => Pts(xyz).All(q => points.Contains(q, Same));

        static bool On(Plane plane, params double[] xyz) => Pts(xyz).All(q => Math.Abs(Vector3d.Multiply(q - plane.Origin, plane.Normal)) < 1e-6);

        static Polyline Rect(double x0, double y0, double x1, double y1, double z) => new Polyline(Pts(x0, y0, z, x1, y0, z, x1, y1, z, x0, y1, z, x0, y0, z));

        static Plane Side(double x, double y, double nx, double ny) => new Plane(new Point3d(x, y, 0), new Vector3d(nx, ny, 0));

        static double[] V(double x, double y) => new[] { x, y, 0 };

        // A 100 x 40 plate, 10 thick, its base plane on its top face.
        static PlateTools.Plate Slab(string name)
        {
            return new PlateTools.Plate
            {
                Name = name,
                joinedcrvT = new PolylineCurve(Rect(0, 0, 100, 40, 10)),
                joinedcrvB = new PolylineCurve(Rect(0, 0, 100, 40, 0)),
                Base = new Plane(new Point3d(0, 0, 10), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0))
            };
        }

        // A 3x3 grid of 10-unit square cells lifted onto z = 30 - r^2/25 about (15, 15); each cell stays planar.
        static List<Polyline> Dome()
        {
            return Enumerable.Range(0, 9).Select(k => new Polyline(Rect(k / 3 * 10, k % 3 * 10, k / 3 * 10 + 10, k % 3 * 10 + 10, 0)
                .Select(p => new Point3d(p.X, p.Y, 30 - ((p.X - 15) * (p.X - 15) + (p.Y - 15) * (p.Y - 15)) / 25)))).ToList();
        }

        [Fact]
        public void Job16_BaseMeshes()
        {
            // t 0.25 of 25-unit cells: inner corners shift 6.25, alternating by row; x 0 and 100 stay.
            Mesh sheared = PlateTools.MeshFromSrf(Sheet, 4, 2, 0.25);
            Assert.Equal(15, sheared.Vertices.Count);
            Assert.Equal(8, FacesOf(sheared).Count(f => f.IsQuad));
            double[] rows = { 0, 18.75, 56.25, 68.75, 100, 0, 31.25, 43.75, 81.25, 100, 0, 18.75, 56.25, 68.75, 100 };
            Assert.All(Enumerable.Range(0, 15), i => Assert.True(Has(sheared.Vertices.ToPoint3dArray(), rows[i], 25 * (i / 5), 0)));
            // Quad and Miura: the plain grid, each face running around its cell (normal +Z).
            foreach (Mesh grid in new[] { PlateTools.QMeshFromSrf(Sheet, 4, 2), PlateTools.MiuraMeshFromSrf(Sheet, 4, 2) })
            {
                Assert.Equal(15, grid.Vertices.Count);
                Assert.All(Enumerable.Range(0, 15), i => Assert.True(Has(grid.Vertices.ToPoint3dArray(), 25 * (i % 5), 25 * (i / 5), 0)));
                Assert.Equal(8, grid.Faces.Count);
                Assert.All(Enumerable.Range(0, 8), f => Assert.Equal(1, ((Vector3d)grid.FaceNormals[f]).Z, 6));
            }
        }

        [Fact]
        public void Job17_ModuleOutlinesAndHexagonSolids()
        {
            // Diamond mesh 2 x 3, 28 triangles: the row walk makes 9 modules of four corners, the first
            // from the two triangles at the bottom of the first column.
            List<PolylineCurve> quads = PlateTools.MeshTest(PlateTools.DiamondMeshFromSrf(Sheet, 2, 3), 3, false);
            Assert.Equal(9, quads.Count);
            Assert.All(quads, c => Assert.True(c.IsClosed && Pl(c).Count == 5));
            Assert.True(Has(Pl(quads[0]), 0, 0, 0, 50, 0, 0, 25, 50.0 / 6, 0, 25, 0, 0));

            // Quad grid 4 x 5, Vdiv 5: two stacked cells per hexagon, every other column shifted by a cell.
            int before = RhinoDoc.ActiveDoc.Objects.Count();
            List<PolylineCurve> hexagons = PlateTools.HalfShiftedHexagons(PlateTools.QMeshFromSrf(Sheet, 4, 5), 5, true);
            Assert.Equal(8, hexagons.Count);
            Assert.All(hexagons, c => Assert.True(c.IsClosed && Pl(c).Count == 7));
            Assert.True(Has(Pl(hexagons[0]), 0, 0, 0, 25, 0, 0, 25, 20, 0, 0, 20, 0) && Has(Pl(hexagons[2]), 25, 10, 0, 50, 10, 0, 50, 30, 0, 25, 30, 0));
            // The two modules with no naked edge each get a 400-unit slab: two caps, four sides.
            List<Brep> solids = RhinoDoc.ActiveDoc.Objects.Skip(before).Select(o => (Brep)o.Geometry).ToList();
            Assert.Equal(2, solids.Count);
            Assert.All(solids, b => Assert.Equal(6, b.Faces.Count));
            Near(25, 10, -200, solids[0].GetBoundingBox(true).Min);
            Near(50, 30, 200, solids[0].GetBoundingBox(true).Max);
        }

        [Fact]
        public void Job18_NgonMesh()
        {
            List<Polyline> cells = Dome();
            Mesh mesh = PlateToolsR6.NGMeshFromPolylineCells(cells, false);
            // Four fan triangles per cell; welded: 16 grid corners and 9 fan centres.
            Assert.Equal(36, mesh.Faces.Count);
            Assert.Equal(25, mesh.Vertices.Count);
            // An open polyline listed first is left out: each n-gon still holds its own cell's faces.
            foreach (Mesh m in new[] { mesh, PlateToolsR6.NGMeshFromPolylineCells(cells.Prepend(new Polyline(Pts(0, 0, 0, 10, 0, 0, 10, 10, 0))).ToList(), false) })
            {
                List<MeshNgon> ngons = m.GetNgonAndFacesEnumerable().ToList();
                Assert.Equal(9, ngons.Count);
                for (int k = 0; k < 9; k++)
                {
                    Assert.Equal(Enumerable.Range(4 * k, 4).Select(f => (uint)f), ngons[k].FaceIndexList());
                    Assert.Equal(cells[k].Take(4), ngons[k].BoundaryVertexIndexList().Select(v => (Point3d)m.Vertices[(int)v]), Same);
                }
            }
            // One cell: four triangles, each from a corner to the next and the one centre vertex.
            Mesh fan = PlateToolsR6.MeshFromPolyline(cells[4]);
            Assert.Equal(5, fan.Vertices.Count);
            Assert.Equal(cells[4].Take(4), FacesOf(fan).Select(f => (Point3d)fan.Vertices[f.A]), Same);
            Assert.Equal(cells[4].Skip(1), FacesOf(fan).Select(f => (Point3d)fan.Vertices[f.B]), Same);
            Assert.Single(FacesOf(fan).Select(f => f.C).Distinct());
        }

        [Fact]
        public void Job19_NeighbourOutlineAndDual()
        {
            // Only the middle cell is all surrounded; its neighbours' planes meet it at its own corners.
            // A lone face beside the n-gons, outside any of them, changes nothing.
            Mesh mesh = PlateToolsR6.NGMeshFromPolylineCells(Dome(), false);
            mesh.Vertices.Add(100, 0, 0);
            mesh.Vertices.Add(110, 0, 0);
            mesh.Vertices.Add(110, 10, 0);
            mesh.Faces.AddFace(25, 26, 27);
            Polyline middle = Pl(Assert.Single(PlateToolsR6.TPSNGMeshTPI(mesh)));
            Assert.True(middle.IsClosed && middle.Count == 5);
            Assert.True(Has(middle, 10, 10, 28, 20, 10, 28, 20, 20, 28, 10, 20, 28));

            // 4 x 2 grid: each inner vertex gets the square of its four face centres, in order; border vertices none.
            List<PolylineCurve> duals = PlateToolsR6.BELLENODual(PlateTools.QMeshFromSrf(Sheet, 4, 2));
            Assert.Equal(3, duals.Count);
            for (int k = 0; k < 3; k++)
            {
                Polyline cell = Pl(duals[k]);
                double x = 25 * (k + 1);
                Assert.True(cell.IsClosed && cell.Count == 5);
                Assert.All(cell.GetSegments(), s => Assert.Equal(25, s.Length, 6));
                Assert.True(Has(cell, x - 12.5, 12.5, 0, x + 12.5, 12.5, 0, x + 12.5, 37.5, 0, x - 12.5, 37.5, 0));
            }
        }

        [Fact]
        public void Job20_BeamsAndPlatesPerCell()
        {
            // Two flat 100-unit cells; beams 10 wide, 20 high, chamfers reaching 2 along the mitre.
            Mesh mesh = PlateToolsR6.NGMeshFromPolylineCells(new List<Polyline> { Rect(0, 0, 100, 100, 0), Rect(100, 0, 200, 100, 0) }, false);
            double c = 2 * Math.Sqrt(2);
            List<PlateTools.BeamModule> cells = PlateToolsR6.BELLENO_MeshToBeams(mesh, 10, 20, c, c);
            Assert.Equal(2, cells.Count);
            Assert.Equal(new[] { "0_0", "1_1", "2_2", "3_3", "4_0", "5_1", "6_2", "7_3" }, cells.SelectMany(m => m.Plates).Select(p => p.Name));
            Assert.Equal(Enumerable.Range(0, 8), cells.SelectMany(m => m.Beams).Select(b => b.ID));

            // Beam 0 runs along x = 100, inward to x = 90; its planes are in its frame (x along, y inward, z up).
            PlateToolsR6.Beam beam = cells[0].Beams[0];
            Near(100, 0, 0, beam.PointCADPosition);
            Point3d p = new Point3d(0, 1, 1);
            p.Transform(beam.TransformCADPosition);
            Near(99, 0, 1, p);
            // Saw cuts: the mitres x = y and x + y = 100; chamfers through the cut corners.
            Assert.True(On(beam.PLN_SawcutS, 0, 0, 0, 10, 10, 20) && On(beam.PLN_SawcutE, 100, 0, 0, 90, 10, 20));
            Assert.True(On(beam.PLN_SawcutChS, c, 0, 0, 2, 2, 20) && On(beam.PLN_SawcutChE, 100 - c, 0, 20, 98, 2, 0));
            // Drillings: centred on the end faces, and on the outer face halfway along and up.
            Near(6, 6, 10, beam.PLN_DrillingS.Origin);
            Near(94, 6, 10, beam.PLN_DrillingE.Origin);
            Near(50, 0, 10, beam.PLN_DrillingSide.Origin);

            // Its plate: 6-corner outlines, top at z 20, bottom at z 0, inner side at x = 90; the second cell's
            // beam on the shared edge runs inward to x = 110.
            Polyline top = Pl(cells[0].Plates[0].joinedcrvT), bottom = Pl(cells[0].Plates[0].joinedcrvB);
            Assert.True(top.IsClosed && top.Count == 7 && bottom.IsClosed && bottom.Count == 7);
            Assert.True(Has(top, 100, c, 20, 90, 90, 20) && Has(bottom, 100, c, 0, 90, 10, 0));
            Assert.True(Has(Pl(cells[1].Plates[2].joinedcrvT), 110, 10, 20, 110, 90, 20));
        }

        [Fact]
        public void Job21_PlateSolidsAndFlat()
        {
            PlateTools.Plate plate = Slab("P");
            plate.slots = new List<List<Polyline>> { new List<Polyline> { Rect(40, 15, 60, 25, 10), Rect(40, 15, 60, 25, 0) } };
            // Without the 20 x 10 slot: one solid of two caps and four sides.
            foreach (Brep[] solid in new[] { PlateTools.CreatePlateBrep(Pl(plate.joinedcrvT), Pl(plate.joinedcrvB)), plate.CreatePlateBrep() })
            {
                Brep b = Assert.Single(solid);
                Assert.Equal(6, b.Faces.Count);
                Near(100, 40, 10, b.GetBoundingBox(true).Max);
            }
            // With the slot: two caps with the slot open (4000 less 200), the four outer sides and four slot walls.
            plate.CreatePlateBrepSlots();
            Brep slotted = Assert.Single(plate.brep);
            Assert.Equal(10, slotted.Faces.Count);
            List<Polyline> caps = slotted.Faces.Where(f => f.All(q => q.Z == f[0].Z)).ToList();
            Assert.Equal(2, caps.Count);
            Assert.All(caps, f => Assert.Equal(3800, Math.Abs(f.GetSegments().Sum(s => s.From.X * s.To.Y - s.To.X * s.From.Y)) / 2, 6));
            List<Polyline> walls = slotted.Faces.Where(f => f.Any(q => q.Z == 0) && f.Any(q => q.Z == 10)).ToList();
            Assert.Equal(8, walls.Count);
            Assert.Equal(4, walls.Count(f => f.All(q => q.X >= 40 && q.X <= 60 && q.Y >= 15 && q.Y <= 25)));

            // Laid flat at x 500, turned: plate x along world y, plate y along -x.
            Plane target = new Plane(new Point3d(500, 0, 0), new Vector3d(0, 1, 0), new Vector3d(-1, 0, 0));
            ObjectAttributes att = new ObjectAttributes();
            int before = RhinoDoc.ActiveDoc.Objects.Count();
            plate.FlattenBrepAndCurvesToDoc(target, att);
            List<RhinoObject> added = RhinoDoc.ActiveDoc.Objects.Skip(before).ToList();
            Assert.Equal(5, added.Count);
            Assert.All(added, o => Assert.Same(att, o.Attributes));
            Near(460, 0, -10, ((Brep)added[0].Geometry).GetBoundingBox(true).Min);
            Near(485, 40, 0, ((Polyline)added[3].Geometry)[0]);

            // As a mesh: the mesh given is moved and added under the plate's name.
            Mesh mesh = plate.CreateMeshPlate();
            plate.FlattenAsMesh(target, mesh, new ObjectAttributes());
            RhinoObject last = RhinoDoc.ActiveDoc.Objects.Last();
            Assert.True(last.Geometry == mesh && last.Attributes.Name == "P");
            Near(460, 0, -10, mesh.GetBoundingBox(true).Min);
        }

        [Fact]
        public void MeshFromSrf_ClampsShiftTo0To04()
        {
            // t 0.9 acts as 0.4 (a shift of 10), t -1 as 0 (the plain grid).
            Point3d[] high = PlateTools.MeshFromSrf(Sheet, 4, 2, 0.9).Vertices.ToPoint3dArray();
            Assert.True(Has(high, 15, 0, 0, 35, 25, 0) && high.SequenceEqual(PlateTools.MeshFromSrf(Sheet, 4, 2, 0.4).Vertices.ToPoint3dArray()));
            Assert.Equal(PlateTools.QMeshFromSrf(Sheet, 4, 2).Vertices.ToPoint3dArray(), PlateTools.MeshFromSrf(Sheet, 4, 2, -1).Vertices.ToPoint3dArray());
        }

        [Fact]
        public void ModuleOutlines_EvenVdiv_GiveNothing()
        {
            int before = RhinoDoc.ActiveDoc.Objects.Count();
            Assert.Empty(PlateTools.MeshTest(PlateTools.DiamondMeshFromSrf(Sheet, 2, 2), 2, true));
            Assert.Empty(PlateTools.HalfShiftedHexagons(PlateTools.QMeshFromSrf(Sheet, 4, 4), 4, true));
            Assert.Equal(before, RhinoDoc.ActiveDoc.Objects.Count());
        }

        [Fact]
        public void PlChamfer_ZeroKeeps_CutCappedAtThirdOfShortestEdge()
        {
            Polyline quad = Rect(0, 0, 30, 12, 0);
            Assert.Same(quad, PlateTools.PlChamfer(quad, true, 0));
            // Edges 30 and 12: s 10 is cut to 4 at every corner.
            Polyline cut = PlateTools.PlChamfer(quad, true, 10);
            double[] xy = { 0, 4, 4, 0, 26, 0, 30, 4, 30, 8, 26, 12, 4, 12, 0, 8, 0, 4 };
            Assert.Equal(9, cut.Count);
            Assert.All(Enumerable.Range(0, 9), i => Near(xy[2 * i], xy[2 * i + 1], 0, cut[i]));
            // Triangle with a 15 edge: s 10 is cut to 5.
            Polyline tri = PlateTools.PlChamfer(new Polyline(Pts(0, 0, 0, 30, 0, 0, 0, 15, 0, 0, 0, 0)), false, 10);
            Assert.Equal(7, tri.Count);
            Near(25, 0, 0, tri[2]);
            Near(0, 10, 0, tri[5]);
        }

        [Fact]
        public void InitPlatesFromFaces_ShortEdgeInvalid_BaseOnLongestEdge()
        {
            // t 10: faces 100 x 40 (shortest edge 4t), 100 x 39, one with B-C longest and one with D-A longest.
            Mesh mesh = Solver.Quads(V(0, 0), V(100, 0), V(100, 40), V(0, 40), V(0, 50), V(100, 50), V(100, 89), V(0, 89),
                V(200, 0), V(240, 0), V(240, 100), V(200, 99), V(300, 0), V(340, 0), V(340, 90), V(300, 100));
            List<PlateTools.Plate> plates = PlateTools.InitPlatesFromFaces(mesh.Faces, mesh.FaceNormals, 10);
            Assert.Equal(new[] { true, false, true, true }, plates.Select(p => p.valid));
            Near(50, 20, -5, plates[0].Base.Origin);
            Near(1, 0, 0, Point3d.Origin + plates[0].Base.XAxis);
            Near(0, 1, 0, Point3d.Origin + plates[2].Base.XAxis);
            // From D to A, with the normal still on the face's side.
            Near(0, -1, 0, Point3d.Origin + plates[3].Base.XAxis);
            Near(0, 0, 1, Point3d.Origin + plates[3].Base.ZAxis);
        }

        [Fact]
        public void OffsetNgon_Corners_ParallelPlanesLeaveOrigin()
        {
            // The sides of a 100 square cut at z 5: corners from where sides 0 and 1 meet, closed.
            Plane cut = new Plane(new Point3d(0, 0, 5), new Vector3d(0, 0, 1));
            Polyline ring = PlateToolsR6.OffsetNgon(new List<Plane> { Side(50, 0, 0, 1), Side(100, 50, -1, 0), Side(50, 100, 0, -1), Side(0, 50, 1, 0) }, cut);
            Assert.Equal(Pts(100, 0, 5, 100, 100, 5, 0, 100, 5, 0, 0, 5, 100, 0, 5), ring, Same);
            // Sides 0 and 1 parallel: their corner is left at the origin.
            ring = PlateToolsR6.OffsetNgon(new List<Plane> { Side(0, 0, 0, 1), Side(0, 100, 0, 1), Side(0, 0, 1, 0) }, cut);
            Assert.Equal(Pts(0, 0, 0, 0, 100, 5, 0, 0, 5, 0, 0, 0), ring, Same);
        }

        [Fact]
        public void Neighbours_NoneOnBorderCells()
        {
            Mesh mesh = PlateToolsR6.NGMeshFromPolylineCells(Dome(), false);
            List<MeshNgon> ngons = mesh.GetNgonAndFacesEnumerable().ToList();
            Assert.Equal(new[] { 4 }, Enumerable.Range(0, 9).Where(k => PlateToolsR6.nGonHasNeighbors(mesh, ngons[k])));
            Assert.Equal(new[] { 1, 3, 5, 7 }, PlateToolsR6.GetNgonNeighborIDs(mesh, ngons[4]).OrderBy(i => i));
            Assert.Equal(new[] { 1, 3 }, PlateToolsR6.GetNgonNeighborIDs(mesh, ngons[0]).OrderBy(i => i));
        }

        [Fact]
        public void CreateMeshPlate_Closed_EmptyWithoutContours()
        {
            Mesh mesh = Slab("M").CreateMeshPlate();
            // Two triangles per cap and four sides; each edge run once each way, by its two faces.
            Assert.Equal(8, mesh.Faces.Count);
            var runs = new List<(int, int)>();
            foreach (MeshFace f in mesh.Faces)
            {
                int[] c = (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).Select(mesh.TopologyVertices.TopologyVertexIndex).ToArray();
                runs.AddRange(c.Select((v, k) => (v, c[(k + 1) % c.Length])));
            }
            Assert.Equal(runs.Count, runs.Distinct().Count());
            Assert.All(runs, r => Assert.Contains((r.Item2, r.Item1), runs));
            Assert.Equal(0, new PlateTools.Plate().CreateMeshPlate().Faces.Count);
        }

        [Fact]
        public void FlattenBrepAndCurvesToDoc_SwallowsFailures()
        {
            PlateTools.Plate plate = Slab("Q");
            int before = RhinoDoc.ActiveDoc.Objects.Count();
            // No brep yet: nothing is added; the returned plate has only the name.
            Assert.Equal("Q", plate.FlattenBrepAndCurvesToDoc(Plane.WorldXY, new ObjectAttributes()).Name);
            Assert.Equal(before, RhinoDoc.ActiveDoc.Objects.Count());
            // Slots null: the solid is built without, and flattening stops after the contours.
            plate.CreatePlateBrepSlots();
            Assert.Equal(6, Assert.Single(plate.brep).Faces.Count);
            plate.FlattenBrepAndCurvesToDoc(Plane.WorldXY, new ObjectAttributes());
            Assert.Equal(new[] { typeof(Brep), typeof(PolylineCurve), typeof(PolylineCurve) }, RhinoDoc.ActiveDoc.Objects.Skip(before).Select(o => o.Geometry.GetType()));
        }
    }
}
