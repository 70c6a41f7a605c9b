/*
 * Builds panel and plate geometry for Rhino from meshes and surfaces. Static generators sample a
 * surface's parameter grid into welded meshes (plain quads, shifted trapezoids, diamonds) or sweep
 * and translate polylines into strip meshes. MeshTest and HalfShiftedHexagons walk a mesh's faces
 * in pairs and wrap each chosen pair in an MFaceModule or HexModule. Each module fits a plane,
 * projects its corners onto it and builds one plane per boundary edge from the normals of the
 * faces meeting there. Neighbouring edge planes intersect in corner lines, which planes offset
 * along the module normal cut into top and bottom contours. Plate holds such contours, turns them
 * into breps or meshes, or copies them onto a target plane in the active Rhino document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Collections;

namespace LanvaRio
{
    public class PlateTools
    {
        #region class

        /// <summary>
        /// Six-corner plate made from two neighbouring mesh faces. SetEdgeNormals reads arrEDI from
        /// SetEdgeIndices and plane from FitPlane, and ProjectToPlane also needs plane, so callers
        /// run FitPlane, ProjectToPlane, SetEdgeIndices, SetEdgeNormals in that order.
        /// </summary>
        public class HexModule
        {
            public int fID_a;                     //face index in meshIN.Faces of Hex face A..D
            public int fID_b;                     //face index in meshIN.Faces of Hex face D..F
            public int ID;                        // plate ID | not in use
            public Point3d A;
            public Point3d B;
            public Point3d C;
            public Point3d D;
            public Point3d E;
            public Point3d F;
            public Point3d Center;

            public int[][] arrCFI = new int[6][];
            /// <summary>
            /// Topology-edge indices of the six sides in the order AB, BC, CD, DE, EF, FA, filled
            /// by SetEdgeIndices.
            /// </summary>
            public int[] arrEDI = new int[6];
            /// <summary>
            /// Corner lines: entry i is where edge planes i and i+1 (wrapping to 0) meet, so entry
            /// 0 runs through the mesh vertex shared by sides AB and BC.
            /// </summary>
            public Line[] arrCLI = new Line[6];
            /// <summary>
            /// One plane per side, containing the mesh edge and the averaged normal of the two
            /// faces on either side of it.
            /// </summary>
            public Plane[] arrSPL = new Plane[6];
            /// <summary>
            /// Best-fit plane of the corners with its origin at their average; set by FitPlane and
            /// read by ProjectToPlane and SetEdgeNormals.
            /// </summary>
            public Plane plane;

            private static readonly Random random = new Random();
            private static readonly object syncLock = new object();

            /// <summary>
            /// System.Random must not be used from several threads at once, so every draw from the
            /// shared instance goes through the lock. Next excludes max, so (0, 255) yields 0 to
            /// 254.
            /// </summary>
            public static int RandomNumber(int min, int max)
            {
                lock (syncLock)
                { // synchronize
                    return random.Next(min, max);
                }
            }

            /// <summary>
            /// Called from PlateTools.HalfShiftedHexagons()
            /// </summary>
            public void SetEdgeIndices(Mesh meshIN)
            {
                MeshVertexList vL = meshIN.Vertices;
                MeshFaceList fL = meshIN.Faces;
                MeshTopologyEdgeList edL = meshIN.TopologyEdges;
                MeshTopologyVertexList vtL = meshIN.TopologyVertices;

                vtL.SortEdges();

                // GetEdgeIndex works on topology vertices, so each mesh vertex index is first
                // mapped through TopologyVertexIndex. The six pairs walk the hexagon outline: A-B
                // and B-C of face a, across to C of face b, C-D of face b, back to D of face a,
                // then D-A of face a, matching corners A to F as HalfShiftedHexagons fills them.
                arrEDI[0] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].A), vtL.TopologyVertexIndex(fL[fID_a].B));
                arrEDI[1] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].B), vtL.TopologyVertexIndex(fL[fID_a].C));
                arrEDI[2] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].C), vtL.TopologyVertexIndex(fL[fID_b].C));
                arrEDI[3] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_b].C), vtL.TopologyVertexIndex(fL[fID_b].D));
                arrEDI[4] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_b].D), vtL.TopologyVertexIndex(fL[fID_a].D));
                arrEDI[5] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].D), vtL.TopologyVertexIndex(fL[fID_a].A));
            }

            public void SetEdgeNormals(Mesh meshIN, bool brepsOUT)
            {
                // One random colour per module, so all breps this call adds share it.
                Color rc = Color.FromArgb(RandomNumber(0, 255), RandomNumber(0, 255), RandomNumber(0, 255));
                ObjectAttributes att = new ObjectAttributes();
                att.ColorSource = ObjectColorSource.ColorFromObject;
                att.ObjectColor = rc;

                MeshVertexList vL = meshIN.Vertices;
                MeshFaceList fL = meshIN.Faces;
                MeshVertexNormalList vNL = meshIN.Normals;
                MeshTopologyEdgeList edL = meshIN.TopologyEdges;
                MeshTopologyVertexList vtL = meshIN.TopologyVertices;
                MeshFaceNormalList fNL = meshIN.FaceNormals;
                // Face normals are recomputed here because the edge planes below average them.
                fNL.ComputeFaceNormals();


                vtL.SortEdges();
                int[][] arrCFI = new int[6][];        // array of [2] faceIDs for every mesh edge

                for (int i = 0; i < 6; i++)
                {
                    arrCFI[i] = edL.GetConnectedFaces(arrEDI[i]);
                    // Only an edge shared by exactly two faces gets a plane; a border edge leaves
                    // arrSPL[i] untouched.
                    if (arrCFI[i].Length == 2)
                    {
                        Vector3d n1 = fNL[arrCFI[i][0]];
                        Vector3d n2 = fNL[arrCFI[i][1]];
                        Vector3d n = (n1 + n2) / 2;
                        Line lin = edL.EdgeLine(arrEDI[i]);
                        Point3d p0 = lin.PointAt(0);
                        Point3d p1 = lin.PointAt(1);

                        Vector3d edgeDir = p1 - p0;
                        Point3d edgeMid = lin.PointAt(0.5);

                        n.Unitize();
                        edgeDir.Unitize();

                        // Crossing the averaged normal with the edge direction gives a vector
                        // perpendicular to both, so the plane through the edge midpoint contains
                        // the whole edge and leans halfway between the faces. Example: faces with
                        // normals Z and X meeting along a Y edge average to (1,0,1) unitized; the
                        // cross product is (-1,0,1) unitized, and the plane contains the edge and
                        // the direction (1,0,1).
                        Vector3d newNormalV = Vector3d.CrossProduct(n, edgeDir);

                        arrSPL[i] = new Plane(edgeMid, newNormalV);
                    }
                }

                bool isValid = true;

                for (int i = 0; i < 5; i++)
                {
                    if (!arrSPL[i].IsValid) isValid = false;
                }

                // Cutting planes 200 units above and below the fitted plane set how far the side
                // faces of the output solid reach; the corner lines are clipped to them.
                Plane topPlane = new Plane(plane.Origin + plane.Normal * 200, plane.Normal);
                Plane botPlane = new Plane(plane.Origin - plane.Normal * 200, plane.Normal);

                if (isValid)
                {
                    // Neighbouring edge planes meet in a line through the mesh vertex the two
                    // edges share; the sixth pairs the last edge with the first to close the ring.
                    Intersection.PlanePlane(arrSPL[0], arrSPL[1], out arrCLI[0]);
                    Intersection.PlanePlane(arrSPL[1], arrSPL[2], out arrCLI[1]);
                    Intersection.PlanePlane(arrSPL[2], arrSPL[3], out arrCLI[2]);
                    Intersection.PlanePlane(arrSPL[3], arrSPL[4], out arrCLI[3]);
                    Intersection.PlanePlane(arrSPL[4], arrSPL[5], out arrCLI[4]);
                    Intersection.PlanePlane(arrSPL[5], arrSPL[0], out arrCLI[5]);

                    Polyline crvTop = new Polyline();
                    Polyline crvBot = new Polyline();

                    // Each valid corner line adds one top and one bottom point, keeping the two
                    // polylines in step point for point; a corner whose points are not valid is
                    // only reported on the command line and dropped.
                    foreach (Line line in arrCLI)
                    {
                        if (line.IsValid)
                        {
                            double t1 = 0;
                            double t2 = 0;
                            Intersection.LinePlane(line, topPlane, out t1);
                            Intersection.LinePlane(line, botPlane, out t2);

                            Point3d pt0 = line.PointAt(t1);
                            Point3d pt1 = line.PointAt(t2);

                            if (pt0.IsValid && pt1.IsValid)
                            {
                                crvTop.Add(line.PointAt(t1));
                                crvBot.Add(line.PointAt(t2));
                            }
                            else RhinoApp.WriteLine("d0=" + Math.Round(t1) + ", d1=" + Math.Round(t2));
                        }


                    }
                    // Repeating the first point closes each polyline, which the planar caps in
                    // CreatePlateBrep need.
                    crvTop.Add(crvTop[0]);
                    crvBot.Add(crvBot[0]);

                    // With brepsOUT the two outlines become a solid via the static CreatePlateBrep
                    // and go straight into the active document with this module's colour.
                    if (brepsOUT)
                    {
                        Brep[] B = CreatePlateBrep(crvTop, crvBot);
                        foreach (Brep b in B)
                            RhinoDoc.ActiveDoc.Objects.AddBrep(b, att);
                    }
                }
            }

            /// <summary>
            /// Least-squares plane through the six corners; its origin is then replaced by the
            /// plain average of the corners, which is what the cutting planes in SetEdgeNormals are
            /// offset from.
            /// </summary>
            public void FitPlane()
            {
                Plane p = new Plane();

                Point3d[] arrV = new Point3d[6] { A, B, C, D, E, F };

                Plane.FitPlaneToPoints(arrV, out p);

                Point3d centroid = (A + B + C + D + E + F) / 6;
                p.Origin = centroid;

                this.plane = p;
            }

            /// <summary>
            /// Drops a point onto newplane along the plane normal. The helper line is 10 units
            /// long, but LinePlane returns an unbounded line parameter, so any distance works.
            /// Example: a point 3 units above the plane gives t = -0.3, and PointAt(-0.3) is its
            /// foot on the plane.
            /// </summary>
            private Point3d PlanarPoint(Point3d A0, Plane newplane)
            {
                Line normalLine = new Line(A0, A0 + newplane.Normal * 10);
                double t = 0;
                Intersection.LinePlane(normalLine, newplane, out t);
                Point3d A1 = normalLine.PointAt(t);
                return A1;
            }

            /// <summary>
            /// Replaces all six corners by their projections onto plane, so the outline becomes
            /// flat; FitPlane must have run first.
            /// </summary>
            public void ProjectToPlane()
            {
                Point3d p1 = A;
                Point3d p2 = B;
                Point3d p3 = C;
                Point3d p4 = D;
                Point3d p5 = E;
                Point3d p6 = F;

                A = PlanarPoint(p1, plane);
                B = PlanarPoint(p2, plane);
                C = PlanarPoint(p3, plane);

                D = PlanarPoint(p4, plane);
                E = PlanarPoint(p5, plane);
                F = PlanarPoint(p6, plane);

            }



        }

        /// <summary>
        /// Triangle or quad plate built from mesh faces. isQuad decides whether methods use four
        /// corners and edges (A to D) or three (A to C). SetEdgeIndices allocates the edge arrays,
        /// so it must precede SetEdgeNormals and CreatePlateContours.
        /// </summary>
        public class MFaceModule
        {
            public int fID_a;                     //face index in meshIN.Faces of Hex face A..D
            public int fID_b;                     //face index in meshIN.Faces of Hex face D..F
            public int ID;                        // plate ID | not in use
            public Point3d A;
            public Point3d B;
            public Point3d C;
            public Point3d D;
            public Point3d Center;
            public Plane plane;
            private static readonly Random random = new Random();
            private static readonly object syncLock = new object();
            /// <summary>
            /// Gap between the two diagonals, set by MeasurePlanarity.
            /// </summary>
            private double planarity;
            /// <summary>
            /// False by default, which selects the three-corner path in every method.
            /// </summary>
            public bool isQuad = false;
            public int[][] arrCFI;
            public int[] arrEDI;
            public Line[] arrCLI;
            public Plane[] arrSPL;
            /// <summary>
            /// Shortest side length, set only by SetBasePlane. While it stays 0,
            /// CreatePlateContours clamps any positive thickness to 0.
            /// </summary>
            public double Lmin = 0;

            /// <summary>
            /// Stores the distance between the closest points of diagonal segments AC and BD; it is
            /// 0 when the diagonals cross, and a corner lifted out of the plane of the others opens
            /// a gap.
            /// </summary>
            public void MeasurePlanarity()
            {
                LineCurve DiagA = new LineCurve(A, C);
                LineCurve DiagB = new LineCurve(B, D);

                Point3d ptA1;
                Point3d ptA2;

                DiagA.ClosestPoints(DiagB, out ptA1, out ptA2);
                planarity = ptA1.DistanceTo(ptA2);
            }

            /// <summary>
            /// Same locked draw as HexModule.RandomNumber; each class owns its own Random and lock.
            /// </summary>
            public static int RandomNumber(int min, int max)
            {
                lock (syncLock)
                { // synchronize
                    return random.Next(min, max);
                }
            }

            /// <summary>
            /// Called from PlateTools.MeshTest()
            /// </summary>
            public void SetEdgeIndices(Mesh meshIN)
            {
                MeshVertexList vL = meshIN.Vertices;
                MeshFaceList fL = meshIN.Faces;
                MeshTopologyEdgeList edL = meshIN.TopologyEdges;
                MeshTopologyVertexList vtL = meshIN.TopologyVertices;
                // Arrays are allocated here, sized by isQuad, so edge planes and corner lines from
                // an earlier call are discarded. All edges come from face fID_a: A-B, B-C, C-D,
                // D-A for a quad, or A-B, B-C, C-A for a triangle.
                if (isQuad)
                {
                    arrCFI = new int[4][];                  // edge - connected face
                    arrEDI = new int[4];                    // edge index
                    arrCLI = new Line[4];                   // edge line
                    arrSPL = new Plane[4];                  // edge bisector plane

                    arrEDI[0] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].A), vtL.TopologyVertexIndex(fL[fID_a].B));
                    arrEDI[1] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].B), vtL.TopologyVertexIndex(fL[fID_a].C));
                    arrEDI[2] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].C), vtL.TopologyVertexIndex(fL[fID_a].D));
                    arrEDI[3] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].D), vtL.TopologyVertexIndex(fL[fID_a].A));
                }
                else
                {
                    arrCFI = new int[3][];                  // edge - connected face
                    arrEDI = new int[3];                    // edge index
                    arrCLI = new Line[3];                   // edge line
                    arrSPL = new Plane[3];                  // edge bisector plane

                    arrEDI[0] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].A), vtL.TopologyVertexIndex(fL[fID_a].B));
                    arrEDI[1] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].B), vtL.TopologyVertexIndex(fL[fID_a].C));
                    arrEDI[2] = edL.GetEdgeIndex(vtL.TopologyVertexIndex(fL[fID_a].C), vtL.TopologyVertexIndex(fL[fID_a].A));
                }
            }

            /// <summary>
            /// Builds one plane per edge in arrEDI through the edge midpoint and containing the
            /// edge. Face normals are read as stored on meshIN; this method does not recompute
            /// them.
            /// </summary>
            public void SetEdgeNormals(Mesh meshIN)
            {
                MeshFaceList fL = meshIN.Faces;
                MeshTopologyEdgeList edL = meshIN.TopologyEdges;
                MeshFaceNormalList fNL = meshIN.FaceNormals;

                for (int i = 0; i < arrEDI.Length; i++)
                {
                    Line lin = edL.EdgeLine(arrEDI[i]);
                    Point3d edgeMid = lin.PointAt(0.5);
                    int[] arrCFI = edL.GetConnectedFaces(arrEDI[i]);

                    Vector3d n1 = fNL[arrCFI[0]];
                    Point3d p0 = lin.PointAt(0);
                    Point3d p1 = lin.PointAt(1);

                    Vector3d edgeDir = p1 - p0;
                    edgeDir.Unitize();

                    Vector3d n = new Vector3d();
                    Vector3d newNormalV = new Vector3d();

                    // Interior edge: the plane leans halfway between the two faces, as in
                    // HexModule.SetEdgeNormals.
                    if (arrCFI.Length == 2)
                    {
                        Vector3d n2 = fNL[arrCFI[1]];
                        n = (n1 + n2) / 2;
                        n.Unitize();
                        newNormalV = Vector3d.CrossProduct(n, edgeDir);

                    }
                    else
                    {
                        // Border edge with a single face: the plane contains the edge and that
                        // face's normal, so it stands square to the face.
                        newNormalV = Vector3d.CrossProduct(n1, edgeDir);
                    }
                    Plane edgePlane = new Plane(edgeMid, newNormalV);
                    arrSPL[i] = edgePlane;
                }
            }


            /// <summary>
            /// Alternative to FitPlane: orients the base plane along the longest side and records
            /// the shortest side in Lmin.
            /// </summary>
            public void SetBasePlane(Mesh meshIN)
            {
                MeshFaceList fL = meshIN.Faces;

                Plane p = new Plane();

                if (isQuad)
                {
                    double ab = A.DistanceTo(B);
                    double bc = B.DistanceTo(C);
                    double cd = C.DistanceTo(D);
                    double da = D.DistanceTo(A);
                    Lmin = Math.Min(ab, Math.Min(bc, Math.Min(cd, da)));

                    // Plane(origin, xPoint, yPoint) puts the origin at the start of the longest
                    // side with the x axis along it. Comparisons are strict, so a tie for longest
                    // falls through to A, B, D. Example: ab = 2, bc = 5, cd = 2, da = 5 has no
                    // strict winner, and the plane is built on A, B, D.
                    if (bc > ab && bc > cd && bc > da)
                        p = new Plane(B, C, A);
                    else if (cd > ab && cd > bc && cd > da)
                        p = new Plane(C, D, B);
                    else if (da > ab && da > bc && da > cd)
                        p = new Plane(D, A, C);
                    else
                        p = new Plane(A, B, D);
                }
                else
                {
                    double ab = A.DistanceTo(B);
                    double bc = B.DistanceTo(C);
                    double ca = C.DistanceTo(A);
                    Lmin = Math.Min(ab, Math.Min(bc, ca));

                    if (bc > ab && bc > ca)
                        p = new Plane(B, C, A);
                    else if (ca > ab && ca > bc)
                        p = new Plane(C, A, B);
                    else
                        p = new Plane(A, B, C);
                }

                // Whichever corner was picked, the origin moves to the centre of face fID_a and
                // the axes stay.
                p.Origin = fL.GetFaceCenter(fID_a);

                this.plane = p;
            }

            /// <summary>
            /// Returns [top, bottom] closed outlines by cutting each corner line with planes offset
            /// along the base normal; SetEdgeIndices, SetEdgeNormals and a base plane are needed
            /// first. If an edge plane fails the check, both polylines come back empty.
            /// </summary>
            public Polyline[] CreatePlateContours(double t1, double t2)
            {
                Polyline[] arrContour = new Polyline[2];

                arrContour[0] = new Polyline();
                arrContour[1] = new Polyline();

                double topT;
                // Each thickness is capped at half the shortest side. Example: Lmin = 10 and t1 =
                // 8 give topT = 5.
                if (t1 > Lmin / 2) topT = Lmin / 2;
                else topT = t1;

                double botT;
                if (t2 > Lmin / 2) botT = Lmin / 2; else botT = t2;

                bool isValid = true;

                for (int i = 0; i < arrSPL.Length - 1; i++)
                {
                    if (!arrSPL[i].IsValid)
                    {
                        isValid = false;
                        RhinoApp.WriteLine("error");
                    }

                }

                // Only half of each capped value is applied, so the top plane sits topT/2 above
                // the base and the bottom botT/2 below it; with topT = 5 that is 2.5.
                Plane topPlane = new Plane(plane.Origin + plane.Normal * topT / 2, plane.Normal);
                Plane botPlane = new Plane(plane.Origin - plane.Normal * botT / 2, plane.Normal);

                if (isValid)
                {
                    // Entry i joins edge planes i and i+1, so the contours start at the corner on
                    // B and follow the edge order from SetEdgeIndices.
                    if (isQuad)
                    {
                        Intersection.PlanePlane(arrSPL[0], arrSPL[1], out arrCLI[0]);
                        Intersection.PlanePlane(arrSPL[1], arrSPL[2], out arrCLI[1]);
                        Intersection.PlanePlane(arrSPL[2], arrSPL[3], out arrCLI[2]);
                        Intersection.PlanePlane(arrSPL[3], arrSPL[0], out arrCLI[3]);
                    }
                    else
                    {
                        Intersection.PlanePlane(arrSPL[0], arrSPL[1], out arrCLI[0]);
                        Intersection.PlanePlane(arrSPL[1], arrSPL[2], out arrCLI[1]);
                        Intersection.PlanePlane(arrSPL[2], arrSPL[0], out arrCLI[2]);
                    }

                    foreach (Line line in arrCLI)
                    {
                        if (line.IsValid)
                        {
                            double ct = 0;
                            double cb = 0;
                            Intersection.LinePlane(line, topPlane, out ct);
                            Intersection.LinePlane(line, botPlane, out cb);

                            Point3d lpt0 = line.PointAt(ct);
                            Point3d lpt1 = line.PointAt(cb);

                            if (lpt0.IsValid && lpt1.IsValid)
                            {
                                arrContour[0].Add(line.PointAt(ct));
                                arrContour[1].Add(line.PointAt(cb));
                            }
                            else RhinoApp.WriteLine("d0=" + Math.Round(ct) + ", d1=" + Math.Round(cb));
                        }
                    }
                    // Repeating the first point closes each outline; at least one corner must have
                    // produced points.
                    arrContour[0].Add(arrContour[0][0]);
                    arrContour[1].Add(arrContour[1][0]);
                }
                return arrContour;
            }

            /// <summary>
            /// Least-squares plane through three or four corners with its origin reset to their
            /// average; MeshTest calls it before projecting.
            /// </summary>
            public void FitPlane()
            {
                Plane p = new Plane();

                Point3d[] arrV;
                Point3d centroid;
                if (isQuad)
                {
                    arrV = new Point3d[4] { A, B, C, D };
                    centroid = (A + B + C + D) / 4;
                }
                else
                {
                    arrV = new Point3d[3] { A, B, C };
                    centroid = (A + B + C) / 3;
                }

                Plane.FitPlaneToPoints(arrV, out p);

                p.Origin = centroid;

                this.plane = p;
            }

            /// <summary>
            /// Same projection along the plane normal as HexModule.PlanarPoint.
            /// </summary>
            private Point3d PlanarPoint(Point3d A0, Plane newplane)
            {
                Line normalLine = new Line(A0, A0 + newplane.Normal * 10);
                double t = 0;
                Intersection.LinePlane(normalLine, newplane, out t);
                Point3d A1 = normalLine.PointAt(t);
                return A1;
            }

            /// <summary>
            /// Moves all four corners onto plane, D included even when isQuad is false.
            /// </summary>
            public void ProjectToPlane()
            {
                Point3d p1 = A;
                Point3d p2 = B;
                Point3d p3 = C;
                Point3d p4 = D;

                A = PlanarPoint(p1, plane);
                B = PlanarPoint(p2, plane);
                C = PlanarPoint(p3, plane);
                D = PlanarPoint(p4, plane);
            }

        }


        /// <summary>
        /// A finished plate: Base locates it, joinedcrvT and joinedcrvB are its top and bottom
        /// outlines, and slots holds polyline pairs cut through it. Most build and flatten methods
        /// read both outlines as polylines, so those must be set first.
        /// </summary>
        public class Plate
        {
            public int ID;
            /// <summary>
            /// Reference plane that flattening maps onto the target plane.
            /// </summary>
            public Plane Base;
            public Plane[] Miterplanes;
            public int[] EdgeIndices;
            public List<Polyline> ContourT;
            public List<Polyline> ContourB;
            public Curve joinedcrvT;
            public Curve joinedcrvB;
            public double Length;
            public bool valid;
            public string Name;
            /// <summary>
            /// Each inner list is read as a pair: [0] and [1] are one slot's top and bottom
            /// outlines, lofted into its walls.
            /// </summary>
            public List<List<Polyline>> slots;
            public Brep[] brep;

            public Mesh Meshplate;
            public Mesh MeshplateFlat;

            /// <summary>
            /// Copies the brep, outlines and slot polylines from Base onto Target and adds them to
            /// the active document. The returned Plate carries only Name. An exception, such as a
            /// null brep or slots, ends the copying silently, leaving whatever was already added.
            /// </summary>
            public Plate FlattenBrepAndCurvesToDoc(Plane Target, ObjectAttributes att)
            {
                Plate plOut = new Plate();
                plOut.Name = Name;
                try
                {
                    // One transform serves every copied object, so they keep their relative
                    // placement.
                    Transform TR = Transform.PlaneToPlane(Base, Target);

                    Brep BrOut = brep[0].DuplicateBrep();
                    BrOut.Transform(TR);
                    RhinoDoc.ActiveDoc.Objects.AddBrep(BrOut, att);

                    Curve joincrvTout = joinedcrvT.DuplicateCurve();
                    joincrvTout.Transform(TR);

                    Curve joincrvBout = joinedcrvB.DuplicateCurve();
                    joincrvBout.Transform(TR);

                    RhinoDoc.ActiveDoc.Objects.AddCurve(joincrvTout, att);
                    RhinoDoc.ActiveDoc.Objects.AddCurve(joincrvBout, att);

                    foreach (List<Polyline> arrPoi in slots)
                    {
                        foreach (Polyline poi in arrPoi)
                        {
                            Polyline PoiOut = poi.Duplicate();
                            PoiOut.Transform(TR);

                            RhinoDoc.ActiveDoc.Objects.AddPolyline(PoiOut, att);
                        }
                    }
                }
                catch
                { }

                return plOut;

            }
            /// <summary>
            /// Returns a new Plate on Target holding a fresh mesh from CreateMeshPlate, copies of
            /// both outlines, ID and Name. Nothing is added to the document and this Plate is left
            /// as it was. If an exception is thrown partway, the result holds only what was set
            /// before it.
            /// </summary>
            public Plate Flatten(Plane Target, ObjectAttributes att)
            {

                Plate plOut = new Plate();
                plOut.Name = Name;
                try
                {
                    Transform TR = Transform.PlaneToPlane(Base, Target);

                    plOut.MeshplateFlat = CreateMeshPlate();
                    plOut.MeshplateFlat.Transform(TR);

                    Curve joincrvTout = joinedcrvT.DuplicateCurve();
                    joincrvTout.Transform(TR);

                    Curve joincrvBout = joinedcrvB.DuplicateCurve();
                    joincrvBout.Transform(TR);

                    plOut.ID = ID;
                    plOut.joinedcrvT = joincrvTout;
                    plOut.joinedcrvB = joincrvBout;
                }
                catch
                { }

                return plOut;

            }

            /// <summary>
            /// Moves the given mesh itself from Base to Target and adds it to the document named
            /// after this plate; both mesh and att are changed in place for the caller.
            /// </summary>
            public void FlattenAsMesh(Plane Target, Mesh mesh, ObjectAttributes att)
            {
                try
                {
                    Transform TR = Transform.PlaneToPlane(Base, Target);


                    mesh.Transform(TR);

                    att.Name = Name;
                    RhinoDoc.ActiveDoc.Objects.AddMesh(mesh, att);
                }
                catch
                { }
            }
            /// <summary>
            /// Meshes the plate from a cap for each outline plus a quad strip joining them. Both
            /// outlines must be closed polylines with the same point count, since top point i pairs
            /// with bottom point i. On an exception, the parts appended so far are returned.
            /// </summary>
            public Mesh CreateMeshPlate()
            {
                Mesh MO = new Mesh();
                try
                {
                    Polyline Pt;
                    joinedcrvT.TryGetPolyline(out Pt);
                    Mesh mT = Mesh.CreateFromClosedPolyline(Pt);
                    // Coplanar faces of each cap are grouped into ngons using a 0.1 tolerance.
                    mT.Ngons.AddPlanarNgons(0.1);

                    MO.Append(mT);

                    Polyline Pb;
                    joinedcrvB.TryGetPolyline(out Pb);
                    Mesh mB = Mesh.CreateFromClosedPolyline(Pb);
                    mB.Ngons.AddPlanarNgons(0.1);

                    MO.Append(mB);

                    Mesh mSides = new Mesh();


                    var quadFaces = new List<MeshFace>();
                    var quadVerts = new List<Point3d>();
                    int x = 0;
                    // A closed polyline repeats its first point, so Count - 1 segments go around
                    // the whole loop; each yields one quad with four vertices of its own.
                    for (int i = 0; i < Pt.Count - 1; i++)
                    {
                        if (i == Pt.Count - 1)
                            quadVerts.AddRange(new[] { Pt[i], Pt[0], Pb[0], Pb[i] });
                        else
                            quadVerts.AddRange(new[] { Pt[i], Pt[i + 1], Pb[i + 1], Pb[i] });
                        quadFaces.Add(new MeshFace(x, x + 1, x + 2, x + 3));

                        x += 4;
                    }

                    mSides.Vertices.AddVertices(quadVerts);
                    mSides.Faces.AddFaces(quadFaces);
                    // An angle tolerance of pi welds the coincident quad corners across all edges,
                    // joining the separate quads into one strip.
                    mSides.Weld(3.14159);

                    MO.Append(mSides);
                    // Caps and sides are built independently, so their face orientation is made
                    // consistent here.
                    MO.UnifyNormals();
                }
                catch { }
                return MO;

            }
            /// <summary>
            /// Same solid as the static CreatePlateBrep, built from this plate's outlines: planar
            /// caps, a two-curve loft for the sides, and a join at 0.001. If the pieces do not
            /// join, the array holds more than one brep.
            /// </summary>
            public Brep[] CreatePlateBrep()
            {

                List<Brep> breps = new List<Brep>();
                List<PolylineCurve> crvs = new List<PolylineCurve>();
                Polyline crvTop;
                joinedcrvT.TryGetPolyline(out crvTop);
                Polyline crvBot;
                joinedcrvB.TryGetPolyline(out crvBot);

                crvs.Add(new PolylineCurve(crvTop));
                crvs.Add(new PolylineCurve(crvBot));

                Brep[] pBreps = Brep.CreatePlanarBreps(crvs);
                foreach (Brep b in pBreps) breps.Add(b);

                List<Curve> crv = new List<Curve>();
                crv.Add(new PolylineCurve(crvTop));
                crv.Add(new PolylineCurve(crvBot));

                Brep[] SBreps = Brep.CreateFromLoft(crv, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                foreach (Brep b in SBreps) breps.Add(b);

                Brep[] joinedbrep = Brep.JoinBreps(breps, 0.001);

                return joinedbrep;
            }

            /// <summary>
            /// Builds the plate solid with slot openings and stores it in brep. A null slots list
            /// is skipped by the catches, leaving a plain plate. Joining uses the looser 0.1
            /// tolerance.
            /// </summary>
            public void CreatePlateBrepSlots()
            {
                Polyline crvTop;
                joinedcrvT.TryGetPolyline(out crvTop);
                Polyline crvBot;
                joinedcrvB.TryGetPolyline(out crvBot);

                List<Brep> breps = new List<Brep>();
                List<PolylineCurve> crv1 = new List<PolylineCurve>();

                crv1.Add(new PolylineCurve(crvTop));
                crv1.Add(new PolylineCurve(crvBot));

                try
                {
                    foreach (List<Polyline> arrPoi in slots)
                    {
                        foreach (Polyline p in arrPoi) crv1.Add(new PolylineCurve(p));
                    }
                }
                catch { }

                // CreatePlanarBreps treats curves lying inside an outer curve in the same plane as
                // holes, so slot outlines become openings in the caps.
                Brep[] pBreps = Brep.CreatePlanarBreps(crv1);
                foreach (Brep b in pBreps) breps.Add(b);

                List<Curve> crv = new List<Curve>();
                crv.Add(new PolylineCurve(crvTop));
                crv.Add(new PolylineCurve(crvBot));

                Brep[] SBreps = Brep.CreateFromLoft(crv, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                foreach (Brep b in SBreps) breps.Add(b);

                // Each slot's top and bottom outlines are lofted into the walls of the opening.
                try
                {
                    foreach (List<Polyline> arrPoi in slots)
                    {
                        List<Curve> slotcrv = new List<Curve>();
                        slotcrv.Add(new PolylineCurve(arrPoi[0]));
                        slotcrv.Add(new PolylineCurve(arrPoi[1]));

                        Brep[] SlotBreps = Brep.CreateFromLoft(slotcrv, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                        foreach (Brep b in SlotBreps) breps.Add(b);
                    }
                }
                catch { }

                this.brep = Brep.JoinBreps(breps, 0.1);
            }
        }

        /// <summary>
        /// Data only: groups plates and beams with planes and edge indices; there is no behaviour
        /// here.
        /// </summary>
        public class BeamModule
        {
            public int ID;
            public List<Plate> Plates = new List<Plate>();
            public List<PlateToolsR6.Beam> Beams = new List<PlateToolsR6.Beam>();
            public Plane PLN_BBox;
            public Plane PLN_TBox;
            public Plane PLN_TPlate;
            public Plane[] Miterplanes;
            public int[] EdgeIndices;

        }
        #endregion cls
        

        /// <summary>
        /// Example: pi/2 gives 90.
        /// </summary>
        public static double RadToDeg(double angle)
        {
            return (angle * (180 / Math.PI));
        }

        /// <summary>
        /// Example: 180 gives pi.
        /// </summary>
        public static double DegToRad(double angle)
        {
            return (Math.PI * angle / 180.0);
        }

        /// <summary>
        /// Splits the surface domain into Udiv by Vdiv cells and gives each its own quad. Its low-v
        /// and high-v edges are pushed in or out along u by a fraction t of the cell width,
        /// alternating with cell parity, so cells become trapezoids; t is clamped to [0, 0.4].
        /// Near-coincident corners are aligned and welded at the end.
        /// </summary>
        public static Mesh MeshFromSrf(Surface Srf, int Udiv, int Vdiv, double t)
        {
            if (t > 0.4) t = 0.4;
            if (t < 0) t = 0;

            int Index = 0;
            List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> vertices = new List<Point3d>();
            Mesh mOut = new Mesh();

            Interval iu = Srf.Domain(0);
            Interval iv = Srf.Domain(1);

            double u_step = (iu[1] - iu[0]) / Udiv;
            double v_step = (iv[1] - iv[0]) / Vdiv;

            double t1 = 0;
            double t2 = 0;

            double u = 0;

            for (int i = 0; i < Udiv; i++)
            {
                double v = 0;

                // The first column keeps its low-u side unshifted and the last column its high-u
                // side, so the mesh follows the surface's outer boundary there.
                if (i == 0) { t1 = 0; t2 = t; }
                else if (i == Udiv - 1) { t1 = t; t2 = 0; }
                else { t1 = t; t2 = t; }
                
                for (int j = 0; j < Vdiv; j++)
                {
                    Point3d pA = new Point3d();
                    Point3d pB = new Point3d();
                    Point3d pC = new Point3d();
                    Point3d pD = new Point3d();


                    if (j % 2 != 0)
                    {
                        if (i % 2 != 0)
                        {
                            pA = Srf.PointAt(u + (u_step * t1), v);
                            pB = Srf.PointAt(u - (u_step * t2) + u_step, v);
                            pC = Srf.PointAt(u + (u_step * t2) + u_step, v + v_step);
                            pD = Srf.PointAt(u - (u_step * t1), v + v_step);


                        }
                        else
                        {
                            pA = Srf.PointAt(u - (u_step * t1), v);
                            pB = Srf.PointAt(u + u_step + (u_step * t2), v);
                            pC = Srf.PointAt(u + u_step - (u_step * t2), v + v_step);
                            pD = Srf.PointAt(u + (u_step * t1), v + v_step);
                        }
                    }
                    else
                    {
                        if (i % 2 != 0)
                        {
                            pA = Srf.PointAt(u - (u_step * t1), v);
                            pB = Srf.PointAt(u + u_step + (u_step * t2), v);
                            pC = Srf.PointAt(u + u_step - (u_step * t2), v + v_step);
                            pD = Srf.PointAt(u + (u_step * t1), v + v_step);
                        }
                        else
                        {
                            // Example with t = 0.25, cell width 1, interior even column and even
                            // row: the low-v edge runs from u + 0.25 to u + 0.75 and the high-v
                            // edge from u - 0.25 to u + 1.25, so the cell narrows at the bottom;
                            // an odd column in the same row does the reverse.
                            pA = Srf.PointAt(u + (u_step * t1), v);
                            pB = Srf.PointAt(u + u_step - (u_step * t2), v);
                            pC = Srf.PointAt(u + u_step + (u_step * t2), v + v_step);
                            pD = Srf.PointAt(u - (u_step * t1), v + v_step);

                        }
                    }

                    vertices.Add(pA);
                    vertices.Add(pB);
                    vertices.Add(pC);
                    vertices.Add(pD);

                    // Each cell adds four fresh vertices; Index marks where the next four start.
                    faces.Add(new MeshFace(Index, Index + 1, Index + 2, Index + 3));
                    Index += 4;

                    v += v_step;
                }
                u += u_step;
            }



            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            // Corners of neighbouring cells lying within 0.01 of each other are brought together
            // so Weld can merge them.
            mOut.Vertices.Align(0.01);
            mOut.Weld(3.14159);
            return mOut;
        }

        /// <summary>
        /// Plain quad grid over the surface domain with Udiv by Vdiv cells; each cell has its own
        /// four vertices until Weld merges the shared corners.
        /// </summary>
        public static Mesh QMeshFromSrf(Surface Srf, int Udiv, int Vdiv)
        {

            Mesh mOut = new Mesh();
            int Index = 0;
            List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> vertices = new List<Point3d>();

            Interval iu = Srf.Domain(0);
            Interval iv = Srf.Domain(1);

            double u_step = (iu[1] - iu[0]) / Udiv;
            double v_step = (iv[1] - iv[0]) / Vdiv;


            double u = 0;

            for (int i = 0; i < Udiv; i++)
            {
                double v = 0;

                for (int j = 0; j < Vdiv; j++)
                {
                    Point3d pA = Srf.PointAt(u, v);
                    Point3d pB = Srf.PointAt(u + u_step, v);
                    Point3d pC = Srf.PointAt(u, v + v_step);
                    Point3d pD = Srf.PointAt(u + u_step, v + v_step);

                    // Stored as (u,v), (u+du,v), (u+du,v+dv), (u,v+dv), so the face runs around
                    // the cell and not across it.
                    vertices.Add(pA);
                    vertices.Add(pB);
                    vertices.Add(pD);
                    vertices.Add(pC);

                    faces.Add(new MeshFace(Index, Index + 1, Index + 2, Index + 3));
                    Index += 4;

                    v += v_step;
                }
                u += u_step;
            }

            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            mOut.Weld(3.14159);
            return mOut;
        }
        /// <summary>
        /// Triangulates the surface grid so that each inner grid side is covered by a diamond.
        /// Along a side at constant u, triangle B-F-H of one cell and A-H-E of the next cell in u
        /// share it. Along a side at constant v, triangles F-G-H and G-E-H span from this cell's
        /// centre H to G, the centre of the next cell in v.
        /// </summary>
        public static Mesh DiamondMeshFromSrf(Surface Srf, int Udiv, int Vdiv)
        {

            Mesh mOut = new Mesh();
            // Counts below 1 are raised to 1, avoiding a domain split into zero or negative cells.
            if (Udiv < 1) Udiv = 1;
            if (Vdiv < 1) Vdiv = 1;

            int Index = 0;
            List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> vertices = new List<Point3d>();

            Interval iu = Srf.Domain(0);
            Interval iv = Srf.Domain(1);

            double u_step = (iu[1] - iu[0]) / Udiv;
            double v_step = (iv[1] - iv[0]) / Vdiv;


            double u = 0;

            for (int i = 0; i < Udiv; i++)
            {
                double v = 0;

                for (int j = 0; j < Vdiv; j++)
                {
                    Point3d pA = Srf.PointAt(u, v);
                    Point3d pB = Srf.PointAt(u + u_step, v);
                    Point3d pC = Srf.PointAt(u, v + v_step * 0.5);
                    Vector3d n1 = Srf.NormalAt(u, v + v_step * 0.5);
                    Point3d pD = Srf.PointAt(u + u_step, v + v_step * 0.5);
                    Vector3d n2 = Srf.NormalAt(u + u_step, v + v_step * 0.5);
                    Point3d pE = Srf.PointAt(u, v + v_step);
                    Point3d pF = Srf.PointAt(u + u_step, v + v_step);
                    Point3d pG = Srf.PointAt(u + u_step * 0.5, v + v_step * 1.5);
                    Point3d pH = Srf.PointAt(u + u_step * 0.5, v + v_step * 0.5);
                    Point3d pI = Srf.PointAt(u + u_step * 0.5, v - v_step * 0.5);
                    Point3d pL = (pH + pI) / 2;
                    Point3d pM = (pG + pH) / 2;

                    // First row: two triangles reaching down to L stand in for the half diamond
                    // where no cell lies below.
                    if (j == 0)
                    {
                        vertices.AddRange(new[] { pB, pH, pL });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                        vertices.AddRange(new[] { pL, pH, pA });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                    }
                    vertices.AddRange(new[] { pB, pF, pH });
                    faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                    Index += 3;

                    vertices.AddRange(new[] { pA, pH, pE });
                    faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                    Index += 3;
                    // Last row: M replaces G so the triangles stop halfway and do not reach past
                    // the end of the v domain.
                    if (j == Vdiv - 1)
                    {
                        vertices.AddRange(new[] { pF, pM, pH });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                        vertices.AddRange(new[] { pM, pE, pH });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                    }
                    else
                    {
                        vertices.AddRange(new[] { pF, pG, pH });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                        vertices.AddRange(new[] { pG, pE, pH });
                        faces.Add(new MeshFace(Index, Index + 1, Index + 2));
                        Index += 3;
                    }

                    v += v_step;
                }
                u += u_step;
            }

            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            mOut.Weld(3.14159);
            return mOut;
        }

        /// <summary>
        /// Builds the same plain quad grid as QMeshFromSrf, one welded quad per cell, with corners
        /// ordered p00, p10, p11, p01.
        /// </summary>
        public static Mesh MiuraMeshFromSrf(Surface Srf, int Udiv, int Vdiv)
        {

            Mesh mOut = new Mesh();
            int Index = 0;
            List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> vertices = new List<Point3d>();

            Interval iu = Srf.Domain(0);
            Interval iv = Srf.Domain(1);

            double u_step = (iu[1] - iu[0]) / Udiv;
            double v_step = (iv[1] - iv[0]) / Vdiv;


            double u = 0;

            for (int i = 0; i < Udiv; i++)
            {
                double v = 0;

                for (int j = 0; j < Vdiv; j++)
                {
                    Point3d p00 = Srf.PointAt(u, v);
                    Point3d p10 = Srf.PointAt(u + u_step, v);
                    Point3d p01 = Srf.PointAt(u, v + v_step);
                    Point3d p11 = Srf.PointAt(u + u_step, v + v_step);

                    vertices.AddRange(new[] { p00, p10, p11, p01 });

                    faces.Add(new MeshFace(Index, Index + 1, Index + 2, Index + 3));
                    Index += 4;

                    v += v_step;
                }
                u += u_step;
            }

            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            mOut.Weld(3.14159);
            return mOut;
        }
        /// <summary>
        /// Polyline Chamfer
        /// </summary>
        public static Polyline PlChamfer(Polyline polyIN, bool isQuad, double s)
        {
            // Replaces each corner of a triangle or quad outline with two points at distance s
            // along its two sides. Only the first three or four points of polyIN are read, and the
            // result is closed by repeating its first point.
            Polyline polyOUT = new Polyline();
            // With s = 0 the input object itself is returned, not a copy.
            if (s == 0) polyOUT = polyIN;
            else
            {
                if (isQuad)
                {

                    Vector3d d1 = polyIN[1] - polyIN[0];
                    Vector3d d2 = polyIN[2] - polyIN[1];
                    Vector3d d3 = polyIN[3] - polyIN[2];
                    Vector3d d4 = polyIN[0] - polyIN[3];


                    // s is capped at a third of the shortest side, so the two cuts on one side
                    // never overlap. Example: sides 9, 6, 9, 6 with s = 5 give s = 2.
                    if (s > d1.Length / 3) s = d1.Length / 3;
                    if (s > d2.Length / 3) s = d2.Length / 3;
                    if (s > d3.Length / 3) s = d3.Length / 3;
                    if (s > d4.Length / 3) s = d4.Length / 3;

                    d1.Unitize();
                    d2.Unitize();
                    d3.Unitize();
                    d4.Unitize();

                    // Per corner, the point back along the incoming side comes first, then the
                    // point forward along the outgoing side: 8 points plus the closing repeat.
                    polyOUT.Add(polyIN[0] - d4 * s);
                    polyOUT.Add(polyIN[0] + d1 * s);
                    polyOUT.Add(polyIN[1] - d1 * s);
                    polyOUT.Add(polyIN[1] + d2 * s);
                    polyOUT.Add(polyIN[2] - d2 * s);
                    polyOUT.Add(polyIN[2] + d3 * s);
                    polyOUT.Add(polyIN[3] - d3 * s);
                    polyOUT.Add(polyIN[3] + d4 * s);
                    polyOUT.Add(polyIN[0] - d4 * s);
                }
                else
                {

                    Vector3d d1 = polyIN[1] - polyIN[0];
                    Vector3d d2 = polyIN[2] - polyIN[1];
                    Vector3d d3 = polyIN[0] - polyIN[2];



                    if (s > d1.Length / 3) s = d1.Length / 3;
                    if (s > d2.Length / 3) s = d2.Length / 3;
                    if (s > d3.Length / 3) s = d3.Length / 3;

                    d1.Unitize();
                    d2.Unitize();
                    d3.Unitize();

                    // Triangle: the same pattern gives 6 points plus the closing repeat.
                    polyOUT.Add(polyIN[0] - d3 * s);
                    polyOUT.Add(polyIN[0] + d1 * s);
                    polyOUT.Add(polyIN[1] - d1 * s);
                    polyOUT.Add(polyIN[1] + d2 * s);
                    polyOUT.Add(polyIN[2] - d2 * s);
                    polyOUT.Add(polyIN[2] + d3 * s);

                    polyOUT.Add(polyIN[0] - d3 * s);
                }
            }



            return polyOUT;
        }
        /// <summary>
        /// Returns the outline of every face module as a closed polyline curve.
        /// </summary>
        public static List<PolylineCurve> MeshTest(Mesh meshIN, int Vdiv, bool brepsOUT)
        {
            List<PolylineCurve> polycrvlistOut = new List<PolylineCurve>();
            int mod = 0;

            // An even Vdiv returns an empty list at once.
            if (Vdiv % 2 == 0) return polycrvlistOut;
            MeshVertexList vL = meshIN.Vertices;
            MeshFaceList fL = meshIN.Faces;

            List<MFaceModule> mFaceModule = new List<MFaceModule>();

            // h counts faces within the current row and v is the row length: Vdiv for the first
            // row, 2 * Vdiv - 1 for each later one.
            int h = 0; int v = Vdiv;

            // Stops before the last face, so fID + 1 always exists.
            for (int fID = 0; fID != fL.Count - 1; fID++)
            {

                // The last two positions of each row are skipped, the second also starting the
                // next row. Trace with Vdiv = 3: faces 0 and 1 are candidates and 2 and 3 are
                // skipped; then 4 to 7 are candidates and 8 and 9 skipped; then 10 to 13. Only
                // even candidates start a module, so modules begin at faces 0, 4, 6, 10, 12.
                if (h == v - 1)
                {
                    h++;
                }
                else if (h == v)
                {
                    h = 0;
                    v = (Vdiv * 2 - 1);
                }
                else
                {
                    if (fID % 2 == mod)
                    {
                        MFaceModule mFace = new MFaceModule();

                        mFace.A = vL[fL[fID].A];
                        mFace.B = vL[fL[fID].B];
                        mFace.C = vL[fL[fID].C];

                        // D is the third vertex of the next face.
                        mFace.D = vL[fL[fID + 1].C];

                        mFace.fID_a = fID;
                        mFace.fID_b = fID + 1;

                        // Order matters: the plane must exist before projecting, and
                        // SetEdgeIndices allocates the arrays that SetEdgeNormals fills.
                        mFace.FitPlane();
                        mFace.ProjectToPlane();

                        mFace.SetEdgeIndices(meshIN);
                        mFace.SetEdgeNormals(meshIN);

                        mFaceModule.Add(mFace);
                    }
                    h++;
                }
            }

            // Outlines use the projected corners and close back on A.
            foreach (MFaceModule mFace in mFaceModule)
            {
                Polyline crvSq = new Polyline();
                crvSq.Add(mFace.A);
                crvSq.Add(mFace.B);
                crvSq.Add(mFace.C);

                crvSq.Add(mFace.D);
                crvSq.Add(mFace.A);
                polycrvlistOut.Add(new PolylineCurve(crvSq));
                
            }

            return polycrvlistOut;

        }

        /// <summary>
        /// Same row walk and pairing as MeshTest, but each chosen pair of quads becomes a
        /// HexModule; an even Vdiv again returns an empty list.
        /// </summary>
        public static List<PolylineCurve> HalfShiftedHexagons(Mesh meshIN, int Vdiv, bool brepsOUT)
        {
            int mod = 0;
            List<PolylineCurve> polycrvlistOut = new List<PolylineCurve>();
            if (Vdiv % 2 == 0) return polycrvlistOut;
            MeshVertexList vL = meshIN.Vertices;
            MeshFaceList fL = meshIN.Faces;

            List<HexModule> hexModules = new List<HexModule>();

            int h = 0; int v = Vdiv;

            for (int fID = 0; fID != fL.Count - 1; fID++)
            {

                if (h == v - 1)
                {
                    h++;
                }
                else if (h == v)
                {
                    h = 0;
                    v = (Vdiv * 2 - 1);
                }
                else
                {
                    if (fID % 2 == mod)
                    {
                        HexModule hexModule = new HexModule();

                        // Corners go around both quads: A, B, C and F from face fID, and C and D
                        // of face fID + 1 as D and E, matching the edge walk in
                        // HexModule.SetEdgeIndices.
                        hexModule.A = vL[fL[fID].A];
                        hexModule.B = vL[fL[fID].B];
                        hexModule.C = vL[fL[fID].C];
                        hexModule.D = vL[fL[fID + 1].C];
                        hexModule.E = vL[fL[fID + 1].D];
                        hexModule.F = vL[fL[fID].D];

                        hexModule.fID_a = fID;
                        hexModule.fID_b = fID + 1;

                        hexModule.FitPlane();
                        hexModule.ProjectToPlane();

                        hexModule.SetEdgeIndices(meshIN);
                        // With brepsOUT each module adds its solid to the active document during
                        // this call; the returned list holds only outlines.
                        hexModule.SetEdgeNormals(meshIN, brepsOUT);

                        hexModules.Add(hexModule);
                    }
                    h++;
                }
            }

            // Outlines use the projected corners A to F and close back on A.
            foreach (HexModule hexModule in hexModules)
            {
                Polyline topCrv = new Polyline();
                topCrv.Add(hexModule.A);
                topCrv.Add(hexModule.B);
                topCrv.Add(hexModule.C);

                topCrv.Add(hexModule.D);
                topCrv.Add(hexModule.E);
                topCrv.Add(hexModule.F);
                topCrv.Add(hexModule.A);
                polycrvlistOut.Add(new PolylineCurve(topCrv));
            }

            return polycrvlistOut;
        }

        /// <summary>
        /// Creates one Plate per mesh face with a base plane and a validity flag. _mFNs must hold
        /// one normal per face, in face order.
        /// </summary>
        public static List<Plate> InitPlatesFromFaces(MeshFaceList _mFs, MeshFaceNormalList _mFNs, double t)
        {
            List<Plate> PlateList = new List<Plate>();

            for (int i = 0; i < _mFs.Count; i++)
            {
                Point3f pliA;
                Point3f pliB;
                Point3f pliC;
                Point3f pliD;
                double l = 0;
                double s = 0;

                _mFs.GetFaceVertices(i, out pliA, out pliB, out pliC, out pliD);

                Plane pl_tmp;

                bool valid;

                if (_mFs[i].IsQuad)
                {
                    double t_AB = pliA.DistanceTo(pliB);
                    double t_BC = pliB.DistanceTo(pliC);
                    double t_CD = pliC.DistanceTo(pliD);
                    double t_DA = pliD.DistanceTo(pliA);

                    l = Math.Max(t_AB, Math.Max(t_BC, Math.Max(t_CD, t_DA)));
                    s = Math.Min(t_AB, Math.Min(t_BC, Math.Min(t_CD, t_DA)));
                    // As in MFaceModule.SetBasePlane, the x axis follows the strictly longest
                    // side, with ties falling back to A, B, D.
                    if (t_BC > t_AB && t_BC > t_CD && t_BC > t_DA) pl_tmp = new Plane(pliB, pliC, pliA);
                    else if (t_CD > t_AB && t_CD > t_BC && t_CD > t_DA) pl_tmp = new Plane(pliC, pliD, pliB);
                    else if (t_DA > t_AB && t_DA > t_BC && t_DA > t_CD) pl_tmp = new Plane(pliD, pliA, pliC);
                    else
                        pl_tmp = new Plane(pliA, pliB, pliD);
                }
                else
                {
                    double t_AB = pliA.DistanceTo(pliB);
                    double t_BC = pliB.DistanceTo(pliC);
                    double t_CA = pliC.DistanceTo(pliA);

                    l = Math.Max(t_AB, Math.Max(t_BC, t_CA));
                    s = Math.Min(t_AB, Math.Min(t_BC, t_CA));

                    if (t_BC > t_AB && t_BC > t_CA) pl_tmp = new Plane(pliB, pliC, pliA);
                    else if (t_CA > t_AB && t_CA > t_BC) pl_tmp = new Plane(pliC, pliA, pliB);
                    else pl_tmp = new Plane(pliA, pliB, pliC);
                }
                // The origin moves from the face centre by half of t against the face normal; with
                // t = 2 and a unit normal that is 1 unit.
                pl_tmp.Origin = (_mFs.GetFaceCenter(i)) - new Vector3d(_mFNs[i]) * t / 2;
                valid = true;

                // A face whose shortest side is under four thicknesses is still returned, but
                // flagged invalid. Example: t = 0.5 flags any face with a side shorter than 2.
                if (s < t * 4)
                {
                    RhinoApp.WriteLine("Plate ID=" + i.ToString() + " has at least one edge which is too short for the given plate thickness t");
                    valid = false;
                }


                // Only ID, Base, valid and empty contour lists are set; outlines, slots and brep
                // stay null.
                PlateList.Add(new Plate()
                {
                    ID = i,
                    ContourB = new List<Polyline>(),
                    ContourT = new List<Polyline>(),
                    Base = pl_tmp,
                    valid = valid,

                });
            }

            return PlateList;
        }




        /// <summary>
        /// Builds a plate solid from a top and a bottom outline: a planar cap for each, a loft
        /// between them for the sides, then a join at 0.001. Both polylines must be closed and
        /// planar for the caps. If the join leaves separate pieces, the array holds all of them.
        /// </summary>
        public static Brep[] CreatePlateBrep(Polyline PolyTop, Polyline PolyBot)
        {
            List<Brep> breps = new List<Brep>();
            List<PolylineCurve> crvs = new List<PolylineCurve>();

            crvs.Add(new PolylineCurve(PolyTop));
            crvs.Add(new PolylineCurve(PolyBot));

            Brep[] pBreps = Brep.CreatePlanarBreps(crvs);
            foreach (Brep b in pBreps) breps.Add(b);

            List<Curve> crv = new List<Curve>();
            crv.Add(new PolylineCurve(PolyTop));
            crv.Add(new PolylineCurve(PolyBot));

            Brep[] SBreps = Brep.CreateFromLoft(crv, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
            foreach (Brep b in SBreps) breps.Add(b);

            Brep[] joinedbrep = Brep.JoinBreps(breps, 0.001);

            return joinedbrep;
        }

        /// <summary>
        /// Sweeps a profile through a sequence of planes. Ring 0 is pvrts as given; each later ring
        /// moves the previous one along the step between consecutive plane origins until it lands
        /// on the next plane. Consecutive rings are stitched with quads and coincident vertices are
        /// welded.
        /// </summary>
        public static Mesh mkmesh(List<Point3d> pvrts, List<Plane> planes)
        {
            Mesh mOut = new Mesh();

            List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> points = new List<Point3d>();

            int Xindex = 0;
            List<Point3d> vertices = new List<Point3d>();

            List<List<int>> polyindex = new List<List<int>>();
            List<int> prevpoly = new List<int>();

            foreach (Point3d p in pvrts)
            {
                prevpoly.Add(Xindex);
                Xindex++;
                vertices.Add(p);
            }

            

            for (int i = 1; i < planes.Count; i++)
            {
                List<Point3d> topcrvpts = new List<Point3d>();
                List<int> topcrv = new List<int>();

                //make points
                Vector3d scaleupV = planes[i].Origin - planes[i - 1].Origin;
                for (int ix = 0; ix < pvrts.Count; ix++)
                {
                    // Each point travels along scaleupV, the vector from the previous plane's
                    // origin to this one, and stops where it meets plane i.
                    Point3d newpts = __vpi(pvrts[ix], scaleupV, planes[i].Origin, planes[i].Normal);
                    if (newpts.IsValid) topcrvpts.Add(newpts);
                    topcrv.Add(Xindex);
                    Xindex++;
                    vertices.Add(newpts);
                }

                //makefaces for points
                for (int j = 0; j < topcrvpts.Count - 1; j++)
                {

                    // Quads join points j and j + 1 of the new ring to the same points of the
                    // previous ring; no face links the last point back to the first.
                    faces.Add(new MeshFace(topcrv[j], prevpoly[j], prevpoly[j + 1], topcrv[j + 1]));
                }

                // The projected ring becomes the profile for the next plane, so the motion
                // accumulates plane by plane.
                pvrts = topcrvpts;
                prevpoly = topcrv;
            }
            
            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            mOut.Weld(3.14159);
            return mOut;
        }
        /// <summary>
        /// Translation sweep: each ring is the previous one moved by the step between consecutive
        /// points of pvrts2, so ring i is pvrts moved by pvrts2[i] - pvrts2[0]. Example: pvrts2 at
        /// (0,0,0), (0,0,2), (1,0,5) moves the rings by (0,0,2) and then (1,0,5) in total.
        /// Stitching and welding follow mkmesh.
        /// </summary>
        public static Mesh tlmesh(List<Point3d> pvrts, List<Point3d> pvrts2)
        {
            Mesh mOut = new Mesh();
             List<MeshFace> faces = new List<MeshFace>();
            List<Point3d> points = new List<Point3d>();

            int Xindex = 0;
            List<Point3d> vertices = new List<Point3d>();

            List<List<int>> polyindex = new List<List<int>>();
            List<int> prevpoly = new List<int>();

            foreach (Point3d p in pvrts)
            {
                prevpoly.Add(Xindex);
                Xindex++;
                vertices.Add(p);
            }


            for (int i = 1; i < pvrts2.Count; i++)
            {
                List<Point3d> topcrvpts = new List<Point3d>();
                List<int> topcrv = new List<int>();

                //make points
                for (int ix = 0; ix < pvrts.Count; ix++)
                {
                    Point3d newpts = pvrts[ix] + (pvrts2[i] - pvrts2[i - 1]);
                    if (newpts.IsValid) topcrvpts.Add(newpts);
                    topcrv.Add(Xindex);
                    Xindex++;
                    vertices.Add(newpts);
                }

                //makefaces for points
                for (int j = 0; j < topcrvpts.Count - 1; j++)
                {

                    faces.Add(new MeshFace(topcrv[j], prevpoly[j], prevpoly[j + 1], topcrv[j + 1]));
                }

                pvrts = topcrvpts;
                prevpoly = topcrv;
            }
            mOut.Vertices.AddVertices(vertices);
            mOut.Faces.AddFaces(faces);
            mOut.Weld(3.14159);
            return mOut;
        }
        /// <summary>
        /// Returns one plane through each path point. At an inner point the normal is half the sum
        /// of the unit vectors back to the previous point and on to the next, then unitized;
        /// mirroring in that plane maps the incoming direction onto the outgoing one.
        /// </summary>
        public static  List<Plane> reflx_plns(List<Point3d> vs)
        {
            List<Plane> plns = new List<Plane>();
            Vector3d xx;
            Vector3d xy;
            Vector3d xz = new Vector3d();

            for (int i = 0; i < vs.Count; i++)
            {
                // The first and last planes have normal world Z whatever the path direction there.
                if (i == 0)
                {
                    xz = Plane.WorldXY.Normal;
                }
                else if (i == vs.Count - 1)
                {
                    xz = Plane.WorldXY.Normal;
                }
                else
                {
                    xx = vs[i - 1] - vs[i];
                    xy = vs[i + 1] - vs[i];

                    xx.Unitize();
                    xy.Unitize();

                    // Example: previous at (-1,0,0), current at the origin, next at (0,1,0) give a
                    // normal along (-1,1,0), and mirroring in that plane turns (1,0,0) into
                    // (0,1,0). Three collinear points cancel to a zero normal.
                    xz = (xx + xy) / 2;
                }

                xz.Unitize();

                Plane XX = new Plane(vs[i], xz);

                plns.Add(XX);
            }

            return plns;
        }
        /// <summary>
        /// Intersects the line through p1 along n1 with the plane through p2 normal to n2. The line
        /// runs from p1 + n1 to p1, but the LinePlane parameter is unbounded, so the hit may lie on
        /// either side. Example: p1 at the origin, n1 = (0,0,1), plane z = 5 gives y = -4 and the
        /// point (0,0,5).
        /// </summary>
        public static Point3d __vpi(Point3d p1, Vector3d n1, Point3d p2, Vector3d n2)
        {
            Line l1 = new Line(p1 + n1, p1);
            Plane pl2 = new Plane(p2, n2);

            double y = 0;
            Intersection.LinePlane(l1, pl2, out y);
            

            Point3d ap = l1.PointAt(y);

            return ap;
        }

        /// <summary>
        /// Returns 2(V.N)N - V, where Vector3d.Multiply of two vectors is their dot product; for
        /// unit N this reflects V about the axis along N. Example: V = (1,1,0), N = (1,0,0) gives
        /// (1,-1,0).
        /// </summary>
        public static Vector3d __reflect(Vector3d V, Vector3d N)
        {
            Vector3d ne = 2 * Vector3d.Multiply(V, N) * N - V;
            return ne;

        }
        /// <summary>
        /// Carries poly2's points through the planes that reflx_plns builds at poly1's vertices,
        /// via mkmesh.
        /// </summary>
        public static Mesh ReflexFoldMesh(Polyline poly1, Polyline poly2)
        {
            Mesh meshOut = new Mesh();

            List<Plane> plns = reflx_plns(new List<Point3d>(poly1.ToArray()));

            List<Point3d> profilePts = new List<Point3d>(poly2.ToArray());

            meshOut = mkmesh(profilePts, plns);

            return meshOut;
        }
        /// <summary>
        /// Moves poly1's points along the steps between poly2's points via tlmesh, giving a
        /// translation surface mesh.
        /// </summary>
        public static Mesh TranslationShellMesh(Polyline poly1, Polyline poly2)
        {
            Mesh meshOut = new Mesh();

            List<Point3d> profilePts = new List<Point3d>(poly2.ToArray());
            List<Point3d> crossSectionPts = new List<Point3d>(poly1.ToArray());
            meshOut = tlmesh(crossSectionPts, profilePts);

            return meshOut;
        }
    }
}
