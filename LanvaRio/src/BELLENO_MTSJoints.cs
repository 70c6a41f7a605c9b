/*
 * Builds a plate for each mesh face and draws each plate's outline where it meets its neighbours.
 * Interior edges that are folded enough and within a length range get interleaved tabs; other
 * interior edges get plain mitred straight segments, and boundary edges get offset straight
 * segments. SolveInstance walks the topology edges once. For a tab edge it calls isplanes for
 * cutting planes across the edge, islines for lines along the plate thickness, and denticulation,
 * which uses Sequence and AddIntersecPt to turn plane-line hits into four zigzag polylines. Each
 * segment goes into the top or bottom contour list of the faces it touches, and connect then
 * closes the corners between segments before the pieces are joined. Plates can then be meshed and
 * laid flat in a labelled grid, and the per-edge insertion vectors, typed in or derived from face
 * normals, are output scaled for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Undo.Actions;

namespace LanvaRio
{
    /// <summary>
    /// A Grasshopper component that keeps no fields, so each solve depends only on its inputs; all
    /// work is driven from SolveInstance through the private helpers below.
    /// </summary>
    public class BELLENO_MTSJoints : GH_Component
    {
        /// <summary>
        /// Places the component in the primary section of its panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
        /// <summary>
        /// Registers the component under category DORLATO, subcategory Joints.
        /// </summary>
        public BELLENO_MTSJoints()
          : base("BELLENO_MTSJoints", "BELLENO_MTSJoints",
              "Generate Dovetail Jointed Plates",
              "DORLATO", "Joints")
        {
        }

        /// <summary>
        /// The registration order fixes the indices SolveInstance reads: 0 mesh, 1 tab length, 2
        /// thickness, 3 flank angle, 4 vector strings, 5 end trim fraction, 6 mesh output, 7 vertex
        /// holes, 8 flat contours.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh",  "Imput mesh", GH_ParamAccess.item);
            pManager.AddNumberParameter("Tab length", "Tab length", "Target length of tabs", GH_ParamAccess.item, 80);
            pManager.AddNumberParameter("Plate thickness", "Plate Thickness", "Thickness of plates", GH_ParamAccess.item, 21);
            pManager.AddNumberParameter("Joint angle", "Flank Angle", "Rotation angle of joint faces across edge", GH_ParamAccess.item, 15);
            // Each string is read as "edgeIndex,x,y,z", where edgeIndex is a mesh topology edge
            // index. The numbers are parsed with the invariant culture, so they need a decimal
            // point, not a decimal comma.
            pManager.AddTextParameter("Insert vectors", "Insert Vectors", "Joint insertion vectors as multiline string", GH_ParamAccess.list);
            // Read into scalefactor, this is the fraction of each edge cut off at both ends;
            // SolveInstance caps it at 0.1.
            pManager.AddNumberParameter("Trans segment length", "End Segments", "Length of start and end segments", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Create plate meshes", "Mesh out", "Create plate meshes", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Create vertex holes", "Vertex holes", "Create vertex holes", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Create flat contours", "Fabrication Conts", "Create flat contours", GH_ParamAccess.item, false);
            // Only the flank angle and the vector list may stay unconnected; when the vector list
            // yields no data, SolveInstance falls back to an empty list.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output indices match the SetDataList calls at the end of SolveInstance.
            pManager.AddCurveParameter("Plate polylines", "Pl", "Joint Polylines", GH_ParamAccess.list);
            pManager.AddMeshParameter("Plate meshes", "Plate_mesh", "Plate output as meshes", GH_ParamAccess.list);
            pManager.AddPointParameter("Insert vector points", "IV_pts", "Insertion vector visualization points", GH_ParamAccess.list);
            pManager.AddVectorParameter("Insert vectors", "IV_vecs", "insertion vectors", GH_ParamAccess.list);
            // Points and vectors are hidden so they do not preview in the viewport by default.
            pManager.HideParameter(2);
            pManager.HideParameter(3);
        }
        /// <summary>
        /// Describes one end of a polyline as connect sees it: ID numbers the record in creation
        /// order, i is the owning polyline's index, point0 is this end and point1 the opposite end.
        /// </summary>
        public class IDpair
        {
            public int ID;
            public int i;
            public Point3d point0;
            public Point3d point1;

            public IDpair() { }
        }
        /// <summary>
        /// A pair of IDpair IDs that connect will join with a corner piece: a is the nearest end
        /// found and b is the end it was found for.
        /// </summary>
        public class idlist
        {
            public int ID;
            public int a;
            public int b;

            public idlist() { }
        }

        /// <summary>
        /// Runs the whole pipeline; if any required input yields no data, the solve ends before
        /// anything is output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //inputs
            Mesh mesh = null;
            List<Mesh> meshplate = new List<Mesh>();
            double l_tab = 50;
            double l_plate = 21;
            double scalefactor = 0.1;
            double flankangle = 15;
            // Collects every topology edge length. After sorting, the middle entry sets the label
            // height and the largest sets the layout grid spacing.
            List<double> edgel = new List<double>();
            // Cursor for the flat layout grid: xstart and ystart place the next plate, and count
            // tracks how many plates already sit in the current row.
            double xstart = 0;
            double ystart = 0;
            int count = 0;
            bool MeshBool = false;
            bool holesBool = true;
            bool CTRBool = true;
            List<string> usr_vecs = new List<string>();
            usr_vecs.Add("*** List of User Defined Insertion Vectors ***"); //heading for reference in inputs

            //get the input
            if (!DA.GetData(0, ref mesh)) { return; }
            if (!DA.GetData(1, ref l_tab)) { return; }  // length of tabs
            if (!DA.GetData(2, ref l_plate)) { return; }
            if (!DA.GetData(3, ref flankangle)) { return; }
            if (!DA.GetDataList(4, usr_vecs)) { usr_vecs = new List<string>(); };
            if (!DA.GetData(5, ref scalefactor)) { return; }
            if (!DA.GetData(6, ref MeshBool)) { return; }
            if (!DA.GetData(7, ref holesBool)) { return; }
            if (!DA.GetData(8, ref CTRBool)) { return; }

            //API Access to Mesh elements
            MeshVertexList vList = mesh.Vertices;
            MeshFaceList fList = mesh.Faces;
            MeshVertexNormalList nList = mesh.Normals;
            MeshTopologyEdgeList topoedges = mesh.TopologyEdges;
            MeshTopologyVertexList topoverts = mesh.TopologyVertices;
            MeshFaceNormalList facenormals = mesh.FaceNormals;            
            // Face normals are recomputed so that every face has one; the edge loop reads them by
            // face index.
            facenormals.ComputeFaceNormals();

            
            topoverts.SortEdges();

            usr_vecs.Add("*** List of User Defined Insertion Vectors ***"); //heading for reference in inputs
            List<Vector3d> ptvisuals = new List<Vector3d>();
            List<Point3d> telpnt = new List<Point3d>();
            // Both arrays are indexed by topology edge index, the same index the user vector
            // strings use.
            Vector3d[] insertvecs = new Vector3d[topoedges.Count];
            Point3d[] telPts = new Point3d[topoedges.Count];

            List<Brep> testsurf = new List<Brep>();


            //************* INPUT PREPROCESS ----------------------
            if (scalefactor > 0.1) { scalefactor = 0.1; };
            if (l_tab < 0.1) { l_tab = 0.1; };
            if (l_plate < 0.01) { l_plate = 0.01; };
            if (flankangle > 25) flankangle = 25;
            if (flankangle < 0.0) flankangle = 0;


            //OUTPUTS
            List<Curve> outpolylines = new List<Curve>();   //holds all polylines for plate contours to be outputted for visualization
            List<Line> telpntseg = new List<Line>();
            List<Point3d> telpntlist = new List<Point3d>();
            List<string> pointgroups = new List<string>();

            
            //plates
            List<PlateTools.Plate> PlatesList = PlateTools.InitPlatesFromFaces(fList, facenormals, l_plate);

            for (int i= 0;i<fList.Count; i++)
            {
                //here we check to see if a face is qued or non quad and to make indexes based on relaitional edge index lists from rhino
                if (fList[i].IsQuad)
                {
                    // Edge k of a plate runs from face corner k to the next corner, wrapping back
                    // to A; Miterplanes gets one slot per edge, but no plane is assigned here.
                    PlatesList[i].EdgeIndices = new int[4];
                    PlatesList[i].Miterplanes = new Plane[4];
                    //edge index from startA to endB
                    PlatesList[i].EdgeIndices[0] = topoedges.GetEdgeIndex( topoverts.TopologyVertexIndex(fList[i].A), topoverts.TopologyVertexIndex(fList[i].B));
                    PlatesList[i].EdgeIndices[1] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].B), topoverts.TopologyVertexIndex(fList[i].C));
                    PlatesList[i].EdgeIndices[2] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].C), topoverts.TopologyVertexIndex(fList[i].D));
                    PlatesList[i].EdgeIndices[3] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].D), topoverts.TopologyVertexIndex(fList[i].A));
                }
                else
                {
                    // Triangles use the three edges A-B, B-C and C-A.
                    PlatesList[i].EdgeIndices = new int[3];
                    PlatesList[i].Miterplanes = new Plane[3];

                    PlatesList[i].EdgeIndices[0] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].A), topoverts.TopologyVertexIndex(fList[i].B));
                    PlatesList[i].EdgeIndices[1] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].B), topoverts.TopologyVertexIndex(fList[i].C));
                    PlatesList[i].EdgeIndices[2] = topoedges.GetEdgeIndex(topoverts.TopologyVertexIndex(fList[i].C), topoverts.TopologyVertexIndex(fList[i].A)); 
                }

            }


            for (int i =0; i < PlatesList.Count;i++)
            {
                for (int j =0; j < PlatesList[i].EdgeIndices.Length; j++)
                {
                    //here we access the rhino edge indexes to get lines, points, and vectors of axes
                    Line currentEdge = topoedges.EdgeLine(PlatesList[i].EdgeIndices[j]);
                    Point3d from = currentEdge.PointAt(0);
                    Point3d to = currentEdge.PointAt(1);
                    Point3d mid = from + to / 2;

                }
 
            }

            foreach (PlateTools.Plate P in PlatesList)
            {
                foreach (Plane pln in P.Miterplanes)
                {
                    // No mitre plane is set by now; an unset one gives no surface.
                    if (!pln.IsValid) continue;
                    // A valid plane is added straight to the active Rhino document as a 200 by 200
                    // square centred on its origin, and does not appear in any output.
                    PlaneSurface ps = new PlaneSurface(pln, new Interval(-100, 100), new Interval(-100, 100));
                    RhinoDoc.ActiveDoc.Objects.AddSurface(ps);
                }
            }


            //loop through all user vectors an intialize ALL INSERTiON vecotrs to zero 
            for (int i = 0; i != topoedges.Count; i++)
            {
                // A zero vector marks an edge with no user vector; where the edge loop makes tabs,
                // it replaces the zero with a derived vector.
                insertvecs[i] = new Vector3d(0, 0, 0);
            }
            Vector3d inVec;
            // For example, "12,0,0,1" sets edge 12's vector to (0,0,1). The vector is stored as
            // typed, keeping its length.
            foreach (string vecString in usr_vecs)
            {
                if (vecString.StartsWith("***")) continue; // the heading is no vector
                inVec = new Vector3d();
                string[] values = vecString.Split(',');


                // A string with too few fields, a bad number or an out-of-range edge index is
                // reported on the Rhino command line and leaves that edge at zero. The array is
                // written only after all three components parse, so a partial vector is never
                // stored.
                try
                {
                    int index = int.Parse(values[0]);
                    inVec.X = Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                    inVec.Y = Convert.ToDouble(values[2], CultureInfo.InvariantCulture);
                    inVec.Z = Convert.ToDouble(values[3], CultureInfo.InvariantCulture);
                    insertvecs[index] = inVec;
                }
                catch { RhinoApp.WriteLine("**** custom vector input read error: " + vecString + " ****"); };
                inVec.Unitize();
            }


            //***********************Here begins the primary loop for control info
            for (int i = 0; i != topoedges.Count; i++)
            {
                //get the edge line
                Line edgeline = topoedges.EdgeLine(i);
                Point3d pt0 = edgeline.PointAt(0);
                Point3d pt1 = edgeline.PointAt(1);
                Vector3d edgevec = pt1 - pt0;
                edgel.Add(edgevec.Length);



                // The edge midpoint goes to output 2, where it anchors the display of that edge's
                // insertion vector.
                Point3d telepnt = edgeline.PointAt(0.5);
                telPts[i] = telepnt;
                telpnt.Add(telepnt); //add so it can be visualized easily outside.
                pointgroups.Add(i.ToString());

                // cfaces[0] is read unguarded below, so every topology edge is expected to touch
                // at least one face.
                int[] cfaces = topoedges.GetConnectedFaces(i); //gets the faces connected to the edge

                //here we get face A to get the a normal to define the rest of the planes if we only have edges defined as non-countours
                Vector3d faceANormal = facenormals[cfaces[0]];
                faceANormal.Unitize();

                //for non boundary edges do this the following.
                if (cfaces.Length != 1)
                {
                    Vector3d faceBNormal = facenormals[cfaces[1]];
                    Vector3d inVector = new Vector3d(0, 0, 0);
                    faceBNormal.Unitize();
                    // This is half the angle between the face normals; for normals 60 degrees
                    // apart it is 30 degrees.
                    double angleradians = Vector3d.VectorAngle(faceANormal, faceBNormal) / 2;
                    double angledeg = angleradians * 180 / Math.PI;
                    //rule for potential bounding edges determination (thickness in face, valence of joint.
                    if (angledeg >= 20 & edgevec.Length / l_tab < 50 & edgevec.Length / l_tab > 7)
                    {
                        if ((insertvecs[i].X == 0) & (insertvecs[i].Y == 0) & (insertvecs[i].Z == 0))
                        {
                            // Face A's normal crossed with the edge gives a unit vector that lies
                            // in face A, perpendicular to the edge.
                            inVector = Vector3d.CrossProduct(faceANormal, pt1 - pt0);
                            inVector.Unitize();
                            insertvecs[i] = inVector;
                        }
                        else
                        {
                            inVector = insertvecs[i];
                        }

                        //instead of transformed vectors using edge planes -- go with a conventional method for now
                        List<Plane> isoplanes = isplanes(pt0, pt1, l_tab, inVector, flankangle, scalefactor);
                        List<Line> isolines = islines(pt0, pt1, faceANormal, faceBNormal, l_plate);

                        //call the denticulation method
                        List<Polyline> polyseg = denticulation(isoplanes, isolines);

                        //c_AB, c_AT, c_BB, c_BT
                        PlatesList[cfaces[0]].ContourB.Add(polyseg[0]);
                        PlatesList[cfaces[0]].ContourT.Add(polyseg[1]);
                        PlatesList[cfaces[1]].ContourB.Add(polyseg[2]);
                        PlatesList[cfaces[1]].ContourT.Add(polyseg[3]);
                    }
                    else //if not a potential bounding edge then the edge is merely straight on both plates
                    {
                        Polyline top = new Polyline();
                        Polyline bot = new Polyline();
                        // The bisector of the two normals is scaled by half the thickness over the
                        // cosine of the half angle, so its tip lies on both half-thickness offset
                        // planes. With thickness 21 and a half angle of 10 degrees, that length is
                        // about 10.66.
                        Vector3d miterDirection = (faceANormal + faceBNormal) / 2;
                        miterDirection.Unitize();
                        miterDirection = miterDirection * (l_plate / 2) / Math.Cos(angleradians);

                        // Each end is shortened by this fraction of the edge; an edge of 500 with
                        // factor 0.1 loses 50 at each end, leaving 400.
                        edgevec = edgevec * scalefactor;


                        top.Add(pt0 + miterDirection + edgevec);
                        top.Add(pt1 + miterDirection - edgevec);
                        bot.Add(pt0 - miterDirection + edgevec);
                        bot.Add(pt1 - miterDirection - edgevec);

                        // Both faces receive the same two segments, so their outlines meet along
                        // the shared mitre.
                        PlatesList[cfaces[0]].ContourT.Add(bot);
                        PlatesList[cfaces[0]].ContourB.Add(top);
                        PlatesList[cfaces[1]].ContourT.Add(bot);
                        PlatesList[cfaces[1]].ContourB.Add(top);

                    }
                }
                else //this is a boundary edge
                {
                    // A boundary edge gets two segments offset half the thickness to either side
                    // of face A along its normal, each shortened by a fixed tenth of the edge at
                    // both ends.
                    Polyline top = new Polyline();
                    Polyline bot = new Polyline();
                    edgevec = edgevec * 0.1;
                    faceANormal = faceANormal * (l_plate / 2);
                    bot.Add(pt0 - faceANormal + edgevec);
                    bot.Add(pt1 - faceANormal - edgevec);
                    top.Add(pt0 + faceANormal + edgevec);
                    top.Add(pt1 + faceANormal - edgevec);
                    PlatesList[cfaces[0]].ContourT.Add(bot);
                    PlatesList[cfaces[0]].ContourB.Add(top);

                }
            }


            //fill out the 4 edge contour limits.
            foreach (PlateTools.Plate plt in PlatesList)
            {
                // Only plates flagged valid are processed here and in the later loops.
                if (plt.valid)
                {

                    // connect returns one corner polyline for each matched pair of segment ends;
                    // appending them lets the join below form a closed loop.
                    List<Polyline> topPerimeter = connect(plt.ContourT, holesBool);
                    List<Polyline> bttmPerimeter = connect(plt.ContourB, holesBool);

                    foreach (Polyline p in topPerimeter)
                    {
                        plt.ContourT.Add(p);
                    }
                    foreach (Polyline p in bttmPerimeter)
                    {
                        plt.ContourB.Add(p);
                    }
                }
            }


            //geometric and graphic representations for visualization of boolean operation as well as text rep of the plate/face on output layers
            edgel.Sort();                                                               //sort the list smallest to largest (by index)
            // With sorted lengths 1, 2, 3, 4, index Count/2 = 2 gives a median of 3, and the last
            // entry gives a maximum of 4. The median sets the text size and the maximum sets the
            // grid spacing.
            double size = edgel[edgel.Count / 2];
            double rowsize = edgel[edgel.Count - 1];
            foreach (PlateTools.Plate plt in PlatesList)
            {
                if (plt.valid)
                {
                    List<PolylineCurve> plCurve = new List<PolylineCurve>();
                    List<PolylineCurve> plCurve2 = new List<PolylineCurve>();
                    // ContourT and ContourB are read in pairs by index, which relies on both lists
                    // holding the same number of polylines.
                    for (int i = 0; i != plt.ContourT.Count; i++)
                    {
                        plCurve.Add(new PolylineCurve(plt.ContourT[i]));
                        plCurve2.Add(new PolylineCurve(plt.ContourB[i]));
                    }
                    // Only the first curve from the join is kept, so all of a plate's pieces are
                    // expected to join into one outline.
                    Curve JPlCrvT = Curve.JoinCurves(plCurve)[0];
                    Curve JPlCrvB = Curve.JoinCurves(plCurve2)[0];

                    plt.joinedcrvT = JPlCrvT;
                    plt.joinedcrvB = JPlCrvB;

                    outpolylines.Add(JPlCrvT);
                    outpolylines.Add(JPlCrvB);

                    //Convert each plate into its mesh form
                    if (MeshBool)
                    {
                        meshplate.Add(plt.CreateMeshPlate());
                    }

                }
            }

            //loop through each plate object
            foreach (PlateTools.Plate plt in PlatesList)
            {
                //check to see if this plate was marked valid (has content)
                if (plt.valid)
                {
                    if (CTRBool)
                    {
                        // Each plate's label and flat outline sit on a world-XY plane at the grid
                        // cursor, spaced 1.2 times the longest edge.
                        Plane textpln = new Plane(new Point3d(xstart, ystart, 0), Plane.WorldXY.Normal);
                        xstart = xstart + rowsize * 1.2;


                        // count reaches 9 on the tenth plate of a row, so each row holds 10 plates
                        // before the cursor moves up one spacing and back to x = 0.
                        if (count == 9)
                        {
                            ystart = ystart + rowsize * 1.2;
                            xstart = 0;
                            count = 0;
                        }
                        else
                        {
                            count = count + 1;
                        }

                        TextEntity text = new TextEntity();
                        text.Plane = textpln;
                        // The label height is a tenth of the median edge length.
                        text.TextHeight = size / 10;
                        text.Text = plt.ID.ToString();

                        // Exploding turns the label into curves so it can go out with the outline
                        // curves.
                        Curve[] txtcrvs = text.Explode();

                        foreach (Curve t in txtcrvs) outpolylines.Add(t);

                        //flatten the plate onto its layout plane
                        PlateTools.Plate flatted = plt.Flatten(textpln, new ObjectAttributes());

                        //assemble the closed polylines
                        outpolylines.Add(flatted.joinedcrvB);
                        outpolylines.Add(flatted.joinedcrvT);
                        if (MeshBool)
                        {
                            meshplate.Add(flatted.MeshplateFlat);
                        }
                    }
                }
            }

            //transform the insertion vectors easier visual debugging in rhino.
            for (int i = 0; i < insertvecs.Length; i++) insertvecs[i] *= size / 10;

            //output
            DA.SetDataList(0, outpolylines);                    //joined contour polylines
            DA.SetDataList(1, meshplate);                       //output the geometry as meshes
            DA.SetDataList(2, telPts);                          //insertion vector debug pt (check for end-seg geometry)
            DA.SetDataList(3, insertvecs);                      //show all insertion vectors to be modified
        }

        /// <summary>
        /// For each cutting plane, gets eight line indices from Sequence and intersects those lines
        /// with the plane. The points are appended pairwise to four lists, which become the four
        /// polylines of one edge joint.
        /// </summary>
        private List<Polyline> denticulation(List<Plane> pls, List<Line> lns)
        {
            List<Polyline> outPolyLines = new List<Polyline>();                                                 //two plate with height/multiple polylines
            List<Point3d> inpointsA = new List<Point3d>();
            List<Point3d> inpointsB = new List<Point3d>();
            List<Point3d> inpointsC = new List<Point3d>();
            List<Point3d> inpointsD = new List<Point3d>();
            List<int> sequencelist = new List<int>();
            int sequenceCounter = 0;

            //denticulation algorithm for drawing the contours.
            for (int i = 0; i != pls.Count; i++)
            {
                //here is the point where we decide whether a sequence is reversed or normal for a single denticulation
                //the point index for each plate is specified as a 9 site list of all possible intersections
                //the for strcutrue insures each list corresponds to a valid intersection point -- and the logic figures out 
                //the exact standard for the drawing of the sequecne lines.
                if (sequenceCounter % 2 == 0) sequencelist = Sequence(true, i, pls); else sequencelist = Sequence(false, i, pls);


                // Each list takes up to two points per plane, from the matching pair in
                // sequencelist; an index of 9 adds nothing.
                AddIntersecPt(sequencelist[0], lns, pls[i], inpointsA);
                AddIntersecPt(sequencelist[1], lns, pls[i], inpointsA);

                AddIntersecPt(sequencelist[2], lns, pls[i], inpointsB);
                AddIntersecPt(sequencelist[3], lns, pls[i], inpointsB);

                AddIntersecPt(sequencelist[4], lns, pls[i], inpointsC);
                AddIntersecPt(sequencelist[5], lns, pls[i], inpointsC);

                AddIntersecPt(sequencelist[6], lns, pls[i], inpointsD);
                AddIntersecPt(sequencelist[7], lns, pls[i], inpointsD);

                sequenceCounter = sequenceCounter + 1;
            }

            //create the four outer contour lines from the denticulation ... these will be merged with the end
            outPolyLines.Add(new Polyline(inpointsA));
            outPolyLines.Add(new Polyline(inpointsB));
            outPolyLines.Add(new Polyline(inpointsC));
            outPolyLines.Add(new Polyline(inpointsD));

            return outPolyLines;
        }
        /// <summary>
        /// Intersects one line with the plane and appends the point to listin, treating index 9 as
        /// no point. The callers ignore the returned list.
        /// </summary>
        private List<Point3d> AddIntersecPt(int lineIndex, List<Line> lines, Plane plane, List<Point3d> listin)
        {
            List<Point3d> outpoints = new List<Point3d>();
            if (lineIndex == 9) { }
            else
            {
                double lparam = 0;
                // LinePlane solves on the infinite line through the segment, and PointAt accepts
                // parameters outside 0 to 1, so points beyond the segment ends are kept.
                Intersection.LinePlane(lines[lineIndex], plane, out lparam);
                Point3d pt = lines[lineIndex].PointAt(lparam);
                listin.Add(pt);
                outpoints = listin;
            }
            return outpoints;
        }
        /// <summary>
        /// Returns eight line indices, read in pairs as the A, B, C and D points for plane i. Even
        /// and odd planes use mirrored orders, and the first two and last two planes are overridden
        /// so the joint can start and end cleanly.
        /// </summary>
        private List<int> Sequence(bool boolALT, int i, List<Plane> pls)
        {
            //the density list is populated w/ 9 sites initially -- 8 id's for intersected lines -- one is repeated.
            List<int> densitylist = new List<int>(new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });


            if (boolALT == true)
            {
                densitylist[0] = 3;
                densitylist[1] = 0;
                densitylist[2] = 2;
                densitylist[3] = 1;
                densitylist[4] = 0;
                densitylist[5] = 1;
                densitylist[6] = 3;
                densitylist[7] = 2;
            }
            else
            {
                densitylist[0] = 0;
                densitylist[1] = 3;
                densitylist[2] = 1;
                densitylist[3] = 2;
                densitylist[4] = 1;
                densitylist[5] = 0;
                densitylist[6] = 2;
                densitylist[7] = 3;
            }

            //exemption for the first or last isoplanes needs adjustment to allow overhangs
            if (i == 0)
            {
                densitylist[0] = densitylist[3] = densitylist[6] = densitylist[5] = 9;
            }
            else if (i == 1)
            {
                densitylist[2] = 2;
                densitylist[3] = 5;
                densitylist[4] = 7;
            }
            else if (i == pls.Count - 2)
            {

                densitylist[3] = 2;
                densitylist[2] = 5;
                densitylist[5] = 7;
            }
            else if (i == pls.Count - 1)
            {
                // The last plane drops one point per list, mirroring the first plane.
                densitylist[1] = densitylist[2] = densitylist[4] = densitylist[7] = 9;
            }
            return densitylist;
        }
        /// <summary>
        /// Trims both ends of p0-p1 by factor times its length, splits the rest into an odd number
        /// of segments close to ltab long, and returns a plane at each interior division point.
        /// Each plane is tilted by the flank angle about xv, alternating sign.
        /// </summary>
        private List<Plane> isplanes(Point3d p0, Point3d p1, double ltab, Vector3d xv, double f, double factor)
        {
            //mimics the mat joint in the isoplanar case 
            //stacks the planes
            if (ltab == 0)
            {
                return null;
            }
            else
            {
                List<Plane> outplanes = new List<Plane>();
                // Because of the negation, the odd planes below use the entered angle and the even
                // planes use its negative.
                f = f * -1;
                Vector3d AB = p1 - p0;
                // With an edge of 1000 and factor 0.1, p0 and p1 each move in by 100, leaving 800.
                p0 = p0 + (AB * (factor));
                p1 = p1 - (AB * (factor));
                AB = p1 - p0;
                Vector3d BA = p1 - p0;
                BA.Unitize();
                // 800 / 80 = 10 is even, so it becomes 11 segments of about 72.7, which gives 10
                // planes. Math.Round rounds halves to even, so 2.5 gives 2 and then 3.
                double numberofjoints = AB.Length / ltab;
                double roundjoints = Math.Round(numberofjoints);
                if (roundjoints % 2 == 0) roundjoints++;

                double lentj = AB.Length / roundjoints;

                for (int i = 0; i != roundjoints; i++)                                                     //for each segment here we want to generate an attitude in a planar face
                {
                    double faceangle = f;
                    // xv crossed with the edge is perpendicular to both, so before rotation the
                    // plane spanned with xv is square to the edge.
                    Vector3d inplanevec = Vector3d.CrossProduct(xv, AB);
                    // Index 0 emits no plane and only advances one segment, so planes fall on
                    // division points 1 to roundjoints - 1.
                    if (i == 0 || i == roundjoints)
                    {
                        faceangle = 0;
                        p0 = p0 + BA * lentj;
                    }
                    else
                    {
                        if (i % 2 != 0) faceangle = faceangle * -1;                                                            //from plate p0
                        double rotangle = Math.PI * faceangle / 180;
                        // The rotation is about the insertion vector, so every plane keeps
                        // containing it; this alternating tilt forms the flanks.
                        inplanevec.Rotate(rotangle, xv);                                                                    //rotate
                        Plane inplane = new Plane(p0, inplanevec, xv);

                        outplanes.Add(inplane);
                        p0 = p0 + BA * lentj;
                    }
                }
                return outplanes;
            }
        }

        /// <summary>
        /// Builds two planes at half thickness on either side of face A through p0 and the same for
        /// face B through p1, plus copies shifted by the document tolerance. It intersects pairs of
        /// them into lines along the edge, in a fixed order that Sequence's indices refer to.
        /// </summary>
        private List<Line> islines(Point3d p0, Point3d p1, Vector3d n0, Vector3d n1, double t)
        {
            //returns the 8 intersection lines for the two faces of the mat joint. 
            //planes are offset by 'epsilon' or infinitesimally small values to create overlap for boolean

            //Get the Rhino document tolerance
            //needed so the overhang intersection lines are the above/below the plane respectively
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            List<Line> outLines = new List<Line>();

            List<Plane> plnA = new List<Plane>();
            plnA.Add(new Plane(p0 + n0 * (-t / 2), n0));             //0 outside face -plane
            plnA.Add(new Plane(p0 + n0 * (t / 2), n0));              //1 outside face +plane
            plnA.Add(new Plane(p0 + n0 * (-t / 2 - tol), n0));         //2 inside face -plane
            plnA.Add(new Plane(p0 + n0 * (t / 2 - tol), n0));        //3 inside face +plane

            List<Plane> plnB = new List<Plane>();
            // Face B's planes follow the same index scheme as face A's.
            plnB.Add(new Plane(p1 - n1 * (t / 2), n1));
            plnB.Add(new Plane(p1 + n1 * (t / 2), n1));
            plnB.Add(new Plane(p1 - n1 * (t / 2 + tol), n1));
            plnB.Add(new Plane(p1 + n1 * (t / 2 - tol), n1));


            Line lineOut = new Line();

            Intersection.PlanePlane(plnA[1], plnB[1], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[0], plnB[1], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[0], plnB[0], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[1], plnB[0], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[1], plnB[3], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[0], plnB[2], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[2], plnB[0], out lineOut);
            outLines.Add(lineOut);

            Intersection.PlanePlane(plnA[3], plnB[1], out lineOut);
            outLines.Add(lineOut);

            return outLines;
        }

        /// <summary>
        /// Pairs every polyline end with the nearest end of a different polyline. For each distinct
        /// pair, it returns a short corner polyline through the intersection of the two ends' chord
        /// lines, optionally notched short of that intersection.
        /// </summary>
        private List<Polyline> connect(List<Polyline> arrplys, Boolean Vholes)
        {
            //matches up vertcies to make perimeter closed for boolean operations (adding of the contours together)
            List<IDpair> idpoints = new List<IDpair>();
            List<Polyline> result = new List<Polyline>();
            List<idlist> vars = new List<idlist>();
            int i = 0;
            int id = 0;

            // Each polyline yields two records, IDs 2k and 2k+1, one for its start and one for its
            // end, so a record's ID equals its index in idpoints.
            foreach (Polyline ply in arrplys)
            {
                Point3d[] pts = ply.ToArray();
                IDpair res = new IDpair();
                res.ID = id;
                res.i = i;
                id++;
                res.point0 = pts[0];
                res.point1 = pts[pts.Length - 1];
                idpoints.Add(res);
                IDpair res1 = new IDpair();
                res1.ID = id;
                res1.i = i;
                id++;
                res1.point0 = pts[pts.Length - 1];
                res1.point1 = pts[0];
                idpoints.Add(res1);
                i++;
            }


            foreach (IDpair ptid in idpoints)
            {
                // A match is taken only within a distance of 10000; if no end lies that close,
                // match stays 0. With <=, ties go to the later record.
                double small = 10000;
                int match = 0;
                Point3d firstpt = ptid.point0;
                foreach (IDpair ptid0 in idpoints)
                {
                    if (ptid0.i == ptid.i) { continue; }
                    else
                    {
                        double n = firstpt.DistanceTo(ptid0.point0);
                        if (n <= small)
                        {
                            small = n;
                            match = ptid0.ID;
                        }
                    }
                }

                idlist result0 = new idlist();
                result0.a = match;
                result0.b = ptid.ID;

                // The pair is skipped if it is already stored in either order, so two ends that
                // find each other give one corner.
                bool unique = true;
                foreach (idlist finalresult in vars)
                {
                    if ((finalresult.a == match) & (finalresult.b == ptid.ID)) { unique = false; }
                    if ((finalresult.b == match) & (finalresult.a == ptid.ID)) { unique = false; }
                }
                if (unique == true) vars.Add(result0);
            }

            foreach (idlist vars0 in vars)
            {
                // Each line runs from the matched end to the other end of its polyline, so for a
                // zigzag this is the chord between its endpoints rather than its last segment.
                Line tempLine = new Line(idpoints[vars0.a].point0, idpoints[vars0.a].point1);
                Line tempLine2 = new Line(idpoints[vars0.b].point0, idpoints[vars0.b].point1);
                double st1 = 0, st2 = 0;
                Intersection.LineLine(tempLine, tempLine2, out st1, out st2);
                Point3d intpt = tempLine.PointAt(st1);

                // Equals (3 intpt + end) / 4, three quarters of the way from the end to the
                // intersection; an end at 0 and an intersection at 4 give 3.
                Point3d halway = ((intpt + idpoints[vars0.a].point0) / 2 + intpt) / 2;
                Point3d halway2 = ((intpt + idpoints[vars0.b].point0) / 2 + intpt) / 2;

                Polyline crv = new Polyline();



                // With holes, the corner stops short of the intersection and leaves a notch;
                // without holes, it runs through the intersection itself.
                if (Vholes == true)
                {
                    //this is for the condition of where we want a "hole" created at the vertex of two edges
                    crv.AddRange(new Point3d[] { idpoints[vars0.a].point0, halway, halway2, idpoints[vars0.b].point0 });
                }
                else
                {
                    //this is the normal condition where a hole is not created.
                    crv.AddRange(new Point3d[] { idpoints[vars0.a].point0, intpt, idpoints[vars0.b].point0 });
                }
                result.Add(crv);
            }
            return result;
        }

        /// <summary>
        /// The component has no icon.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }
        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it has to
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{25AF1F2A-F85A-4E03-992E-5F4FD6B11C34}"); } }
    }
}
