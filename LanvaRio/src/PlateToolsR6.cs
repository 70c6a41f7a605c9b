/*
 * Turns Rhino meshes whose faces are grouped into n-gons into planar cells, dual cells, rebuilt
 * n-gon meshes and per-side beam data. Cell corners come from intersecting three planes at a time.
 * OffsetNgon does this for a ring of side planes plus a cap plane, and both the tangent-plane
 * routine and the beam routine rely on the same idea. The n-gon helpers walk each n-gon's boundary
 * vertex loop as consecutive topology edges, which gives the neighbouring n-gon across each shared
 * edge. NGMeshFromPolylineCells works the other way, fanning closed polylines into triangles and
 * grouping them back into n-gons. Every method that takes a mesh sorts its topology vertex edges
 * first, and most also recompute its face normals in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Display;
using Rhino.Collections;
using Rhino;
using Rhino.Geometry.Collections;
using Rhino.DocObjects;
using Rhino.Commands;

namespace LanvaRio
{
    /// <summary>
    /// Holds static geometry routines plus the nested Beam record; no state is kept between calls,
    /// and each method works only from its arguments.
    /// </summary>
    public class PlateToolsR6
    {
      

        /// <summary>
        /// Corner i is where side plane i, the next side plane (the last wraps to the first) and
        /// the cap plane hpln meet, so it sits between side i and side i+1. Three side planes give
        /// four points, the last repeating the first; at least one side plane is needed.
        /// </summary>
        public static Polyline OffsetNgon(List<Plane>sidepln, Plane hpln)
        {
            Polyline _ng = new Polyline();
            for (int i = 0; i < sidepln.Count; i++)
            {
                Point3d _ip = new Point3d();
                if (i == sidepln.Count - 1)
                {
                    Intersection.PlanePlanePlane(sidepln[i], sidepln[0], hpln, out _ip);
                }
                else
                {
                    Intersection.PlanePlanePlane(sidepln[i], sidepln[i + 1], hpln, out _ip);
                }
                _ng.Add(_ip);
            }
            // Repeating the first corner closes the loop; MeshFromPolyline skips this last point,
            // and the beam outline loop uses it to reach the wrap-around segment.
            _ng.Add(_ng[0]);

            return _ng;
        }

        /// <summary>
        /// Builds a triangle fan from a closed polyline around the average of its corners; the
        /// polyline is expected to end on its first point.
        /// </summary>
        public static  Mesh MeshFromPolyline(Polyline poly)
        {
            var mesh = new Mesh();

            Point3d _collectivePoint = new Point3d();
            for (int i = 0; i < poly.Count - 1; i++)
            {
                _collectivePoint += poly[i];
            }
            // The centroid averages the corners, leaving out the repeated closing point of the
            // closed polyline.
            _collectivePoint /= poly.Count - 1;

            List<Point3d> _temppoints = new List<Point3d>();
            List<MeshFace> _meshFaces = new List<MeshFace>();

            // Vertex 0 is the centre and vertices 1 to Count are the polyline points, so the
            // closing point is stored a second time as the last vertex.
            _temppoints.Add(_collectivePoint);
            _temppoints.AddRange(poly);

            mesh.Vertices.AddVertices(_temppoints);

            int _id = 1;
            // Each face joins one side of the loop to the centre: a closed square of five points
            // gives faces (1,2,0), (2,3,0), (3,4,0) and (4,5,0), the last using the duplicate of
            // corner 1.
            for (int i = 0; i < poly.Count - 1; i++)
            {

                _meshFaces.Add(new MeshFace(_id, _id + 1, 0));
                _id++;
            }

            mesh.Faces.AddFaces(_meshFaces);
            // The tolerance is about pi radians, close to 180 degrees, so coincident vertices of
            // faces meeting at almost any crease can be shared.
            mesh.Weld(3.14159);

            return mesh;
        }


        /// <summary>
        /// Builds one closed loop per n-gon that has no naked boundary edge. Each n-gon first gets
        /// a plane fitted to its boundary points and centred on their average. Corner i of its loop
        /// is then where its own plane meets the planes of neighbours i and i+1. Only n-gons that
        /// succeed are output, so list positions need not match n-gon indices.
        /// </summary>
        public static List<PolylineCurve> TPSNGMeshTPI(Mesh meshIN)
        {
            MeshVertexList _vertices = meshIN.Vertices;
            MeshFaceList _faces = meshIN.Faces;
            MeshVertexNormalList _normals = meshIN.Normals;
            MeshTopologyEdgeList _edges = meshIN.TopologyEdges;
            MeshTopologyVertexList _topvertices = meshIN.TopologyVertices;
            MeshNgonList _ngons = meshIN.Ngons;
            MeshFaceNormalList _faceNormals = meshIN.FaceNormals;

            _topvertices.SortEdges();
            _faceNormals.ComputeFaceNormals();

            List<PolylineCurve> _outPolylines = new List<PolylineCurve>();

            int _ctg = 0;
            List<Plane> _ngonPlanes = new List<Plane>();

            // Enumerated twice. The planes list is filled in enumeration order, but the second
            // pass reads it by the index NgonIndexFromFaceIndex returns, so the lookup relies on
            // enumeration position and n-gon index matching.
            var _ngonEnumerableAndFaces = meshIN.GetNgonAndFacesEnumerable();
            foreach (var _ngonFace in _ngonEnumerableAndFaces)
            {
                List<Point3d> _pts = new List<Point3d>();
                uint[] _myvertices = _ngonFace.BoundaryVertexIndexList();

                Point3d _avgpt = new Point3d();

                for (int i = 0; i < _myvertices.Length; i++)
                {
                    int _fid = (int)_myvertices[i];
                    _pts.Add(_vertices[_fid]);
                    _avgpt += _vertices[_fid];
                }
                _avgpt /= _myvertices.Length;

                Plane tpln;
                Plane.FitPlaneToPoints(_pts, out tpln);
                // The fitted orientation is kept, but the origin becomes the plain average of the
                // boundary vertices; a square at (0,0,0), (2,0,0), (2,2,0), (0,2,0) gets origin
                // (1,1,0).
                tpln.Origin = _avgpt;
                try
                {
                    uint[] _fid = _ngonFace.FaceIndexList();
                    // Reads the first face of the n-gon, which every n-gon and lone face has, so
                    // no plane is skipped and _ctg always equals Count.
                    uint _myval = _fid[0];
                    int _facengonid = _ngons.NgonIndexFromFaceIndex(Convert.ToInt32(_myval));
                    _ngonPlanes.Insert(_ctg, tpln);
                }
                catch
                {
                    // no op
                }
                _ctg++;
            }

            _ctg = 0;
            foreach(var nn in _ngonEnumerableAndFaces)
            {
                uint[] _fid = nn.FaceIndexList();
                uint _myval = _fid[0];
                int _facengonid = _ngons.NgonIndexFromFaceIndex(Convert.ToInt32(_myval));

                // Neighbour ids follow boundary-edge order, so neighbours i and i+1 border this
                // n-gon along consecutive edges and share the boundary vertex between them; their
                // planes and this n-gon's plane meet near that corner.
                List<int> _neighborIDs = GetNgonNeighborIDs(meshIN, nn);
                // An n-gon with any edge used by only one face is left out, because that side has
                // no neighbour plane to intersect.
                if (nGonHasNeighbors(meshIN, nn))
                {
                    try
                    {
                        List<Point3d> ptt = new List<Point3d>();
                        // Example: a hexagon with neighbour ids (4,7,9,2,5,8) gets corners from
                        // planes (own,4,7), (own,7,9) and so on to (own,8,4), then the first point
                        // is repeated to close the loop.
                        for (int i = 0; i < _neighborIDs.Count; i++)
                        {
                            Point3d _plnip = new Point3d();
                            if (i == _neighborIDs.Count - 1)
                            {
                                Intersection.PlanePlanePlane(_ngonPlanes[_facengonid], _ngonPlanes[_neighborIDs[i]], _ngonPlanes[_neighborIDs[0]], out _plnip);
                            }
                            else
                            {
                                Intersection.PlanePlanePlane(_ngonPlanes[_facengonid], _ngonPlanes[_neighborIDs[i]], _ngonPlanes[_neighborIDs[i + 1]], out _plnip);
                            }
                            ptt.Add(_plnip);
                        }

                        ptt.Add(ptt[0]);
                        var line = new PolylineCurve(new Polyline(ptt));
                        _outPolylines.Add(line);
                    }
                    catch
                    {
                        // no resolution
                    }

                }
                _ctg++;

            }
            return _outPolylines;
        }

        /// <summary>
        /// Builds one loop per topology vertex through the centres of the faces around it, giving
        /// that vertex's dual cell. The centres are ordered by their position on a circle fitted
        /// through them, not by mesh adjacency.
        /// </summary>
        public static List<PolylineCurve> BELLENODual(Mesh meshIN)
        {
            MeshVertexList vertices = meshIN.Vertices;
            MeshFaceList faces = meshIN.Faces;
            MeshVertexNormalList normals = meshIN.Normals;
            MeshTopologyEdgeList edges = meshIN.TopologyEdges;
            MeshTopologyVertexList topvertices = meshIN.TopologyVertices;
            MeshNgonList ngons = meshIN.Ngons;
            MeshFaceNormalList _faceNormals = meshIN.FaceNormals;

            _faceNormals.ComputeFaceNormals();

            topvertices.SortEdges();


            //list output

               List<PolylineCurve> outputPolylines = new List<PolylineCurve>();


            for (int i = 0; i < topvertices.Count; i++)
            {
               
                    // Indices into meshIN.Faces of every face touching topology vertex i.
                    int[] connfaces = topvertices.ConnectedFaces(i);
                    List<Point3d> gravitypoints = new List<Point3d>();
                    Point3d gravityaverage = new Point3d();
                    for (int j = 0; j < connfaces.Length; j++)
                    {
                var _fc = faces.GetFaceCenter(connfaces[j]);
                        gravitypoints.Add(_fc);
                        gravityaverage += _fc;
                    }

                    Circle circle;
                    Circle.TryFitCircleToPoints(gravitypoints, out circle);

                    List<double> tParameters = new List<double>();

                    // Each centre's parameter on the fitted circle serves as its angle around the
                    // vertex. Sorting the parameters and mapping each back to a centre lists the
                    // centres going round from the circle's seam; parameters 0.3, 4.1, 1.9 and 2.8
                    // come out as 0.3, 1.9, 2.8, 4.1.
                    for (int j = 0; j < gravitypoints.Count; j++)
                    {
                        Point3d _cpt = circle.ClosestPoint(gravitypoints[j]);
                        double tPara = 0;
                        circle.ClosestParameter(gravitypoints[j], out tPara);
                        tParameters.Add(tPara);
                    }
                    tParameters.Sort();
                    List<Point3d> orderedCNGPoints = new List<Point3d>();

                    foreach (double pp in tParameters)
                    {
                        Point3d cp = circle.PointAt(pp);
                        // The point on the circle is not itself a centre; ClosestPointInList
                        // returns the real face centre nearest to it, so the loop's corners are
                        // original face centres.
                        orderedCNGPoints.Add(Point3dList.ClosestPointInList(gravitypoints, cp));
                    }

                    orderedCNGPoints.Add(orderedCNGPoints[0]);
                    var line = new PolylineCurve(new Polyline(orderedCNGPoints));
                    // Invalid curves are dropped, so the output can hold fewer loops than there
                    // are topology vertices, and list positions need not match vertex indices.
                    if (line.IsValid)
                        outputPolylines.Add(line);

            }
            return outputPolylines;
        }


        /// <summary>
        /// Returns false if any boundary edge has exactly one connected face, and true otherwise.
        /// Edges shared by three or more faces do not make it false, and an n-gon with an empty
        /// boundary list counts as having neighbours.
        /// </summary>
        public static bool nGonHasNeighbors(Mesh meshIN, MeshNgon mNg)
        {
            bool _hasNeighbors = true;

            MeshVertexList vertices = meshIN.Vertices;
            MeshFaceList faces = meshIN.Faces;
            MeshVertexNormalList normals = meshIN.Normals;
            MeshTopologyEdgeList edges = meshIN.TopologyEdges;
            MeshTopologyVertexList topvertices = meshIN.TopologyVertices;
            MeshNgonList ngons = meshIN.Ngons;
            MeshFaceNormalList _faceNormals = meshIN.FaceNormals;

            _faceNormals.ComputeFaceNormals();

            topvertices.SortEdges();


            // These are mesh vertex indices; each is converted to its topology vertex before the
            // edge lookup, because GetEdgeIndex works on topology vertices, where coincident mesh
            // vertices count as one.
            uint[] _boundaryVertices = mNg.BoundaryVertexIndexList();

            for (int i = 0; i < _boundaryVertices.Length; i++)
            {
                int _fid;
                int _tid;
                // Pairs vertex i with i+1 and the last with the first, so every side of the loop,
                // including the closing side, is tested.
                if (i == _boundaryVertices.Length - 1)
                {
                    _fid = (int)_boundaryVertices[i];
                    _tid = (int)_boundaryVertices[0];
                }
                else
                {
                    _fid = (int)_boundaryVertices[i];
                    _tid = (int)_boundaryVertices[i + 1];
                }
                int edgeCID = edges.GetEdgeIndex(topvertices.TopologyVertexIndex(_fid), topvertices.TopologyVertexIndex(_tid));
                var _facesArray = edges.GetConnectedFaces(edgeCID);
        

                if (_facesArray.Length == 1)
                    _hasNeighbors = false;

            }

            return _hasNeighbors;
        }

        /// <summary>
        /// Returns, in boundary order, the n-gon index across each boundary edge shared by exactly
        /// two faces. Naked and non-manifold edges add nothing, so the list can be shorter than the
        /// edge count, and a neighbour sharing two edges appears twice.
        /// </summary>
        public static List<int> GetNgonNeighborIDs(Mesh meshIN, MeshNgon mNg)
        {
            MeshTopologyEdgeList edges = meshIN.TopologyEdges;
            MeshTopologyVertexList topvertices = meshIN.TopologyVertices;
            topvertices.SortEdges();

            uint[] _thisngonfaces = mNg.FaceIndexList();

            //reference ids
            List<int> _myngonfaceIDs = new List<int>();
            foreach (uint _f in _thisngonfaces)
                _myngonfaceIDs.Add((int)_f);
            //reference ids

            
            int[] _boundaryEdgeIDs = GetNgonBoundaryEdgeIDs(meshIN, mNg);
            List<int> _neighboringngids = new List<int>();


            for (int i = 0; i < _boundaryEdgeIDs.Length; i++)
            {
                var _facesArray = edges.GetConnectedFaces(_boundaryEdgeIDs[i]);


                if (_facesArray.Length == 2)
                {
                    // Only the first face is tested against mNg's faces: if it belongs to mNg the
                    // second face is the neighbour, otherwise the first face is taken as the
                    // neighbour.
                    if (_myngonfaceIDs.Contains(_facesArray[0]))
                    {
                        _neighboringngids.Add(meshIN.Ngons.NgonIndexFromFaceIndex(_facesArray[1]));
                    }                       
                    else
                    {
                        _neighboringngids.Add(meshIN.Ngons.NgonIndexFromFaceIndex(_facesArray[0]));
                    }
                }


            }

            return _neighboringngids;
        }

        /// <summary>
        /// Returns one topology edge index per boundary vertex: entry i joins vertex i to vertex
        /// i+1 and the last entry joins back to vertex 0, so a pentagon gives five entries in walk
        /// order.
        /// </summary>
        public static int[] GetNgonBoundaryEdgeIDs(Mesh meshIN, MeshNgon mNg)
        {
            MeshTopologyEdgeList edges = meshIN.TopologyEdges;
            MeshTopologyVertexList topvertices = meshIN.TopologyVertices;
            topvertices.SortEdges();


            uint[] _boundaryVertices = mNg.BoundaryVertexIndexList();
            int[] _edges = new int[_boundaryVertices.Length];

            for (int i = 0; i < _boundaryVertices.Length; i++)
            {
                int _fid;
                int _tid;
                if (i == _boundaryVertices.Length - 1)
                {
                    _fid = (int)_boundaryVertices[i];
                    _tid = (int)_boundaryVertices[0];
                }
                else
                {
                    _fid = (int)_boundaryVertices[i];
                    _tid = (int)_boundaryVertices[i + 1];
                }
                int edgeCID = edges.GetEdgeIndex(topvertices.TopologyVertexIndex(_fid), topvertices.TopologyVertexIndex(_tid));

                _edges[i] = edgeCID;
            }
            return _edges;
        }

        /// <summary>
        /// Builds a mesh in which each valid closed polyline becomes one n-gon made of its triangle
        /// fan. Each fan from MeshFromPolyline is copied with three private vertices per triangle.
        /// After the weld, each polyline corner is matched to the closest mesh vertex to form the
        /// n-gon boundary.
        /// </summary>
        public static Mesh NGMeshFromPolylineCells(List<Polyline> tpolys, bool UnifyNormals)
        {
            var mesh = new Mesh();

            List<Point3d> Point3ds = new List<Point3d>();
            List<MeshFace> MeshFaces = new List<MeshFace>();

            int _CurrentIndex = 0;
            int _CurrentID = 0;

            List<List<int>> _NGonIDs = new List<List<int>>();

            foreach (var _poly in tpolys)
            {
                List<int> _idsets = new List<int>();
                // Invalid or open polylines add an empty entry to _NGonIDs, so the loop below,
                // which walks every polyline, pairs each cell with its own faces.
                if (_poly.IsValid)
                { if (_poly.IsClosed)
                    {
                        var _newmesh = MeshFromPolyline(_poly);
                        var _vts = _newmesh.Vertices;
                        foreach (var f in _newmesh.Faces)
                        {
                            // Each triangle gets three new vertices. A triangle cell (4 points)
                            // takes faces 0 to 2 and vertices 0 to 8, and a square cell after it
                            // takes faces 3 to 6 and vertices 9 to 20.
                            Point3ds.Add(_vts[f.A]);
                            Point3ds.Add(_vts[f.B]);
                            Point3ds.Add(_vts[f.C]);

                            MeshFaces.Add(new MeshFace(_CurrentIndex, _CurrentIndex + 1, _CurrentIndex + 2));
                            // _CurrentID is the index this face will have once all faces are
                            // added; the ids are collected per cell to become the n-gon's face
                            // list.
                            _idsets.Add(_CurrentID);
                            _CurrentIndex += 3;
                            _CurrentID++;

                        }
                    }
                }
                _NGonIDs.Add(_idsets);
            }
           
          

                mesh.Vertices.AddVertices(Point3ds);
                mesh.Faces.AddFaces(MeshFaces);

            // Optional; when false, each fan keeps the face direction MeshFromPolyline gave it.
            if (UnifyNormals)
                mesh.UnifyNormals();

            mesh.Weld(3.14159);


            List<MeshNgon> ngonList = new List<MeshNgon>();

            var _MVL = mesh.Vertices;
            var _VP3dArray = _MVL.ToPoint3dArray();
            for (int i = 0; i < tpolys.Count; i++)
            {
                if (_NGonIDs[i].Count == 0) continue; // no faces: the polyline was left out
                List<int> _ngonVertices = new List<int>();
                // Walks the corners only, leaving out the closing point, so a polyline with n
                // corners gives n boundary vertices in its own order.
                for (int j = 0; j < tpolys[i].Count -1; j++)
                {

                 
                  
                    // Brute-force nearest search over every vertex, costing corners times
                    // vertices. Only a strictly smaller distance replaces the pick, so ties keep
                    // the lowest index, and with no vertices the pick stays 0.
                    double _dX0 = 999999999999;
                    int _ogID = 0;
                    for (int k = 0; k < _VP3dArray.Length; k++)
                    {
                        var _distnT = tpolys[i][j].DistanceTo(_VP3dArray[k]);

                        if (_distnT < _dX0)
                        {
                            _dX0 = _distnT;
                            _ogID = k;
                        }
                    }
                    _ngonVertices.Add(_ogID);
                }

                try
                {

                    // Pairs these boundary vertices with the faces collected for the same
                    // polyline; a failure is logged, and that cell is left without an n-gon.
                    ngonList.Add(MeshNgon.Create(_ngonVertices, _NGonIDs[i]));
                }
                catch
                {
                    RhinoApp.WriteLine("Error adding n-gon");
                }
            }

            mesh.Ngons.AddNgons(ngonList);

            return mesh;
        }

        /// <summary>
        /// One beam's section sizes and machining planes. BELLENO_MeshToBeams stores the planes in
        /// the beam's local frame, in which the beam frame is WorldXY, and TransformCADPosition
        /// maps that frame back to its place in the world.
        /// </summary>
        public class Beam
        {
            /// <summary>
            /// Running count over every side of every n-gon in one call, so it differs for each
            /// beam in that call's output.
            /// </summary>
            public int ID = 0;
            public double Ywidth = 0;
            public double Zheight = 0;
            /// <summary>
            /// The beam frame after mapping into local coordinates.
            /// </summary>
            public Plane PLN_BeamOrigin = new Plane();
            //cuts of the beam
            public Plane PLN_SawcutS = new Plane();
            public Plane PLN_SawcutE = new Plane();
            public Plane PLN_SawcutChS = new Plane();
            public Plane PLN_SawcutChE = new Plane();
            public Plane PLN_DrillingS = new Plane();
            public Plane PLN_DrillingE = new Plane();
            public Plane PLN_DrillingSide = new Plane();
            public double Xlength = 0;
            public ObjectAttributes att = new ObjectAttributes();
            /// <summary>
            /// Maps WorldXY onto the beam frame, whose origin is the bottom corner at the beam's
            /// start; PointCADPosition holds that same origin.
            /// </summary>
            public Transform TransformCADPosition = new Transform();
            public Point3d PointCADPosition = new Point3d();

        }
        /// <summary>
        /// Builds one BeamModule per n-gon, holding one beam and one plate per boundary side. Each
        /// edge yields a side plane from the normals of its faces and a copy shifted about Wb
        /// across the edge. A bottom plane through the vertex average and a top plane Hb above it
        /// cap these planes, and Ct and Cb are the chamfer sizes for the top and bottom outlines.
        /// </summary>
        public static List<PlateTools.BeamModule> BELLENO_MeshToBeams(Mesh meshIN, double Wb, double Hb, double Ct, double Cb)
        {
            MeshVertexList vertices = meshIN.Vertices;
            MeshFaceList faces = meshIN.Faces;
            MeshVertexNormalList normals = meshIN.Normals;
            MeshTopologyEdgeList edges = meshIN.TopologyEdges;
            MeshTopologyVertexList topvertices = meshIN.TopologyVertices;
            MeshNgonList ngons = meshIN.Ngons;
            MeshFaceNormalList _faceNormals = meshIN.FaceNormals;

            _faceNormals.ComputeFaceNormals();
            topvertices.SortEdges();

            List<PlateTools.BeamModule> BeamAssembly = new List<PlateTools.BeamModule>();

            List<PlateTools.Plate> Plates = new List<PlateTools.Plate>();

            var _ngonEnumerableAndFaces = meshIN.GetNgonAndFacesEnumerable();
            int _brctr = 0;

            foreach (var _ngonFace in _ngonEnumerableAndFaces)
            {
                uint[] _fid = _ngonFace.FaceIndexList();
                uint _myval = _fid[0];
                int _facengonid = ngons.NgonIndexFromFaceIndex((int)_myval);

                List<Plane> _ngonPlanes = new List<Plane>();
                List<Plane> _ngonPlanesAlt = new List<Plane>();
                uint[] _myvertices = _ngonFace.BoundaryVertexIndexList();


                PlateTools.BeamModule recBeam = new PlateTools.BeamModule();
                List<Point3d> _plines = new List<Point3d>();
                Point3d _averagePt = new Point3d();
                for (int i = 0; i < _myvertices.Length; i++)
                {
                    int _fid2;
                    int _tid;
                    if (i == _myvertices.Length - 1)
                    {
                        _fid2 = (int)_myvertices[i];
                        _tid = (int)_myvertices[0];
                    }
                    else
                    {
                        _fid2 = (int)_myvertices[i];
                        _tid = (int)_myvertices[i + 1];
                    }
                    int edgeCID = edges.GetEdgeIndex(topvertices.TopologyVertexIndex(_fid2), topvertices.TopologyVertexIndex(_tid));
                    int[] FidsE = edges.GetConnectedFaces(edgeCID);


                    //Extraction Planes from edges
                    _plines.Add(vertices[_fid2]);
                    _averagePt += vertices[_fid2];
                    Vector3d _vec3 = _faceNormals[FidsE[0]];
                    var _edLine = edges.EdgeLine(edgeCID);
                    Point3d _Ed0pt = vertices[_fid2];
                    Point3d _Ed1pt = vertices[_tid];

                    Point3d _midPt = _edLine.PointAt(0.5);
                    Vector3d _vec3b = _Ed1pt - _Ed0pt;
                    _vec3b.Unitize();

                    Vector3d _outVec = new Vector3d();
                    // On an edge shared by two faces, the normal is the cross product of the
                    // averaged face normal and the edge direction, so it lies in the local tangent
                    // plane and is perpendicular to the edge. Naked or non-manifold edges use only
                    // the first face's normal.
                    if (FidsE.Length == 2)
                    {
                        Vector3d _vec3Alt = _faceNormals[FidsE[1]];
                        var _vecSummed = (_vec3 + _vec3Alt) / 2;
                        _vecSummed.Unitize();
                        _outVec = Vector3d.CrossProduct(_vecSummed, _vec3b);
                    }
                    else
                    {
                        _outVec = Vector3d.CrossProduct(_vec3, _vec3b);
                    }


                    _ngonPlanes.Add(new Plane(_midPt, _outVec));
                    // The shift is Wb times _outVec, which is not unitized. Its length is the sine
                    // of the angle between the normal and the edge, so the shift equals Wb only
                    // when they are perpendicular.
                    _ngonPlanesAlt.Add(new Plane(_midPt + _outVec * Wb, _outVec));


                }

                Plane Pln, PlnAlt;

                _averagePt /= _myvertices.Length;

                Plane.FitPlaneToPoints(_plines, out Pln);
                // Both planes come from the same fit, so they start out identical.
                Plane.FitPlaneToPoints(_plines, out PlnAlt);

               Vector3d _nml = _faceNormals[(int)_myval];

              Point3d _plu0 = _averagePt + _nml;
              Point3d _plu1 = _averagePt + Pln.Normal;

                Plane Pln2, PlnAlt2;

                // Both normals have unit length, so a gap over 0.1 between their tips means the
                // fitted normal is more than about 5.7 degrees off the first face's normal. In
                // that case both planes are replaced by copies with reversed normals.
                if (_plu0.DistanceTo(_plu1) > 0.1)
                {
                    Pln2 = new Plane(PlnAlt.Origin, PlnAlt.Normal * -1);
                    PlnAlt2 = new Plane(Pln.Origin, Pln.Normal * -1);
                    PlnAlt = Pln2;
                    Pln = PlnAlt2;
                }
                   

                // The top cap sits Hb along the (possibly reversed) normal, and the bottom cap
                // sits at the average.
                Pln.Origin = _averagePt + Pln.Normal * Hb;

                PlnAlt.Origin = _averagePt;

                // base1 and base2 are the bottom and top loops from the midpoint planes; base1Alt
                // and base2Alt come from the shifted planes. Corner i lies on side planes i and
                // i+1, so the segment from corner i to i+1 lies on side plane i+1, wrapping at the
                // end.
                var base1 = OffsetNgon(_ngonPlanes, PlnAlt);
                var base2 = OffsetNgon(_ngonPlanes, Pln);
                var base1Alt = OffsetNgon(_ngonPlanesAlt, PlnAlt);
                var base2Alt = OffsetNgon(_ngonPlanesAlt, Pln);


                for (int i = 0; i < base2.Count - 1; i++)
                {
                    var _poly2 = new Polyline();
                    var _poly2Alt = new Polyline();


                    var _vec3 = base1[i + 1] - base1[i];
                    double _plineDistn = _vec3.Length;
                    _vec3.Unitize();

                    // _vec4 points from bottom corner i to its shifted corner, and _vec5 points
                    // from shifted corner i+1 back to corner i+1. Both are taken on the bottom
                    // loop and are reused for the top outline.
                    var _vec4 = base1Alt[i] - base1[i];                   
                    double _plineDistnAlt = _vec4.Length *2;

                    _vec4.Unitize();

                    var _vec5 = base1[i + 1] - base1Alt[i + 1];                   
                    _vec5.Unitize();

                    // Outline order: points 0 and 1 are the segment ends pulled in by Ct along it;
                    // 2 and 5 are the corners moved by Ct toward the shifted line; 3 and 4 are the
                    // shifted corners; 6 repeats 0. The plane code below indexes by this order.
                    _poly2.Add(base2[i] + _vec3 * Ct);
                    _poly2.Add(base2[i + 1] - _vec3 * Ct);
                    _poly2.Add(base2[i + 1] - _vec5 * Ct);
                    _poly2.Add(base2Alt[i + 1]);
                    _poly2.Add(base2Alt[i]);
                    _poly2.Add(base2[i] + _vec4 * Ct);
                    _poly2.Add(base2[i] + _vec3 * Ct);

                    // The same outline on the bottom loop, with chamfer Cb.
                    _poly2Alt.Add(base1[i] + _vec3 * Cb);
                    _poly2Alt.Add(base1[i + 1] - _vec3 * Cb);
                    _poly2Alt.Add(base1[i + 1] - _vec5 * Cb);
                    _poly2Alt.Add(base1Alt[i + 1]);
                    _poly2Alt.Add(base1Alt[i]);
                    _poly2Alt.Add(base1[i] + _vec4 * Cb);
                    _poly2Alt.Add(base1[i] + _vec3 * Cb);

                    // Plate base plane with origin at corner i+1, x toward corner i, and y toward
                    // shifted corner i.
                    var pp = new Plane(base1[i + 1], base1[i] - base1[i + 1], base1Alt[i] - base1[i]);
                    // The running count followed by the local side: if the first n-gon is a
                    // square, a second square gets names 4_0, 5_1, 6_2 and 7_3.
                    string _cds = _brctr.ToString() + "_" + i.ToString();
                    PlateTools.Plate _newbrp = new PlateTools.Plate
                    {
                        joinedcrvT = _poly2.ToNurbsCurve(),
                        joinedcrvB = _poly2Alt.ToNurbsCurve(),
                        Base = pp,
                        Name = _cds
                    };

                    PlateToolsR6.Beam tempBeam = new PlateToolsR6.Beam();
                    tempBeam.ID = _brctr;
                    tempBeam.Ywidth = Wb;
                    tempBeam.Zheight = Hb;
                    Line _lne6 = new Line(base2[i], base2[i + 1]);
                    // _pt0 is the foot of bottom corner i on the unbounded top line, so _xVec
                    // spans the beam's height, and _textPos lands midway up the face above the
                    // segment's midpoint.
                    var _pt0 = _lne6.ClosestPoint(base1[i], false);
                    Vector3d _xVec = _pt0 - base1[i];
                    var _textPos = (base1[i + 1] + base1[i]) / 2 + _xVec / 2;


                    Vector3d xVec = new Vector3d(base1[i + 1] - base1[i]);
                    Vector3d yVec = _pt0 - base1[i];
                    Vector3d zVec = Vector3d.CrossProduct(xVec, -yVec);


                    // The frame's x runs along the bottom segment; the Plane constructor takes y
                    // from zVec, made perpendicular to x.
                    Plane pln = new Plane(base1[i], xVec, zVec);
                    // Maps world coordinates into the beam frame; the outlines, planes and
                    // _textPos below are all expressed in that local frame.
                    var _trans = Transform.PlaneToPlane(pln, Plane.WorldXY);

                    _textPos.Transform(_trans);
                    
                    tempBeam.TransformCADPosition = Transform.PlaneToPlane(Plane.WorldXY, pln);
                    tempBeam.PointCADPosition = pln.Origin;

                    
                    Polyline _poly4 = _poly2Alt.Duplicate();
                    Polyline _poly3 = _poly2.Duplicate();

                    _poly4.Transform(_trans);
                    _poly3.Transform(_trans);

                    Plane _plnAlt2 = pln.Clone();
                   _plnAlt2.Transform(_trans);
                    tempBeam.PLN_BeamOrigin = _plnAlt2;


                    // Each three-point plane takes an origin, a point on its x-axis and a point
                    // fixing y. The start cut passes through top 5, bottom 5 and top 4 at corner
                    // i, and the end cut through points 3 and 2 at corner i+1. The chamfer planes
                    // use points 0 and 5, and 2 and 1.
                    var cuttingPlaneStart = new Plane(_poly3[5], _poly4[5],_poly3[4]);
                    var cuttingPlaneEnd = new Plane(_poly3[3], _poly4[3], _poly3[2]);
                    var ChamferPlaneStart = new Plane(_poly3[0], _poly4[0], _poly3[5]);
                    var ChamferPlaneEnd = new Plane(_poly3[2], _poly4[2], _poly3[1]);


                      tempBeam.PLN_SawcutS = cuttingPlaneStart;
                      tempBeam.PLN_SawcutE = cuttingPlaneEnd;
                      tempBeam.PLN_SawcutChS = ChamferPlaneStart;
                      tempBeam.PLN_SawcutChE = ChamferPlaneEnd;

                    var _drillingPlnS = cuttingPlaneStart.Clone();
                    var _drillingPlnE = cuttingPlaneEnd.Clone();


                    var _polyOrgn1 = new Polyline();
                    _polyOrgn1.Add(_poly4[5]);
                    _polyOrgn1.Add(_poly4[4]);
                    _polyOrgn1.Add(_poly3[4]);
                    _polyOrgn1.Add(_poly3[5]);
                    _polyOrgn1.Add(_poly4[5]);
                    // The drilling planes keep the saw-cut orientation but move their origin to
                    // the centre of the four-corner end-face loop, which is closed by repeating
                    // its first point.
                    _drillingPlnS.Origin = _polyOrgn1.CenterPoint();


                    var _polyOrgn2 = new Polyline();
                    _polyOrgn2.Add(_poly4[2]);
                    _polyOrgn2.Add(_poly4[3]);
                    _polyOrgn2.Add(_poly3[3]);
                    _polyOrgn2.Add(_poly3[2]);
                    _polyOrgn2.Add(_poly4[2]);
                    _drillingPlnE.Origin = _polyOrgn2.CenterPoint();


                    tempBeam.PLN_DrillingS = _drillingPlnS;
                    tempBeam.PLN_DrillingE = _drillingPlnE;

                    // The side drilling plane lies on the face through top points 1 and 0 and
                    // bottom point 1, with its origin at the mid-face point _textPos.
                    var drillingPlaneSide = new Plane(_poly3[1], _poly4[1], _poly3[0]);
                    drillingPlaneSide.Origin = _textPos;

                    tempBeam.PLN_DrillingSide = drillingPlaneSide;


                    recBeam.Beams.Add(tempBeam);
                    recBeam.Plates.Add(_newbrp);
                    _brctr++;


                }
                // One module per n-gon, in enumeration order.
                BeamAssembly.Add(recBeam);
            }

            return BeamAssembly;
        }
         
    }
}
