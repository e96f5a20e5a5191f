/*
 * Loads panel breps and several curve sets from the active Rhino document, using object ids given
 * directly or stored under string-table sections. Each brep is wrapped in a BrepProfile, and the
 * projection curves are pulled onto each profile's first face. Each naked edge is then tagged by
 * how it overlaps the source curves, and all profile bodies are joined. LoadAll must run before
 * Build, since Build reads the loaded lists and the offsets stored on the instance. Results such
 * as Pieces, JoinedBreps, Anchor, Origin and Area stay on the instance, and CenterPieces and
 * Translate later move the pieces in the XY plane.
 */
namespace CurveTools
{
    using System;

    using System.Linq;



    using System.Collections.Generic;

    using System.Drawing;

    using System.Runtime.InteropServices;



    using Grasshopper;

    using Grasshopper.Kernel;

    using Rhino.Geometry;


    using Rhino;

    using Rhino.DocObjects;

    using Rhino.Collections;

    using App.Resources;





    /// <summary>
    /// Groups loaded panel surfaces and guide curves, turns them into BrepProfile pieces, tags
    /// their edges, and joins them. Instances order by the X of their anchor, so set Anchor (Build
    /// does this) before sorting a list of assemblers.
    /// </summary>
    public class PieceAssembler : IComparable<PieceAssembler>

    {

        /// <summary>
        /// Supplies ValuedCurves and AllCurves for edge classification in Build and ResultCurves
        /// for LoadProjectionCurves.
        /// </summary>
        public SectionBuilder Source;

        /// <summary>
        /// Captured from the active document when the instance is created, so later changes to the
        /// document tolerance are not seen. Half of it is the threshold below which a pose is
        /// treated as already aligned.
        /// </summary>
        private double modelTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        /// <summary>
        /// Centroid of the joined result, written by JoinPieces only when the pieces join into
        /// exactly one brep.
        /// </summary>
        private Point3d origin;

        private double area;

        /// <summary>
        /// Center of the bounding box of the first sorted piece. CompareTo uses its X as the only
        /// sort key.
        /// </summary>
        private Point3d anchor;

        /// <summary>
        /// Filled by LoadBreps, and CreatePieces makes one BrepProfile from each entry.
        /// </summary>
        private List<Brep> sourceBreps = new List<Brep>();

        private List<BrepProfile> pieces = new List<BrepProfile>();

        private List<Curve> workCurves = new List<Curve>();

        /// <summary>
        /// Curves from one string-table section plus Source.ResultCurves. CreatePieces pulls each
        /// of them onto every piece.
        /// </summary>
        private List<Curve> projectionCurves = new List<Curve>();

        public List<Point3d> StartPoints = new List<Point3d>();

        public List<Point3d> EndPoints = new List<Point3d>();

        /// <summary>
        /// Replaced by a new list on each JoinPieces call, and moved together with the pieces by
        /// Translate.
        /// </summary>
        public List<Brep> JoinedBreps = new List<Brep>();

        private List<Curve> layoutCurves = new List<Curve>();

        private List<Curve> seams = new List<Curve>();

        private List<Curve> rails = new List<Curve>();

        private List<Curve> sections = new List<Curve>();

        private List<Curve> frames = new List<Curve>();

        private List<Curve> caps = new List<Curve>();

        private bool isFlipped;

        /// <summary>
        /// Boundary and inner curves are tested together in CheckBoundaryOverlap. AssignNearPoints
        /// also combines them with the extra and outer lists.
        /// </summary>
        private List<Curve> boundaryCurves = new List<Curve>();

        private List<Curve> innerCurves = new List<Curve>();

        private List<Curve> outerCurves = new List<Curve>();

        private List<Curve> extraCurves = new List<Curve>();

        /// <summary>
        /// Used as the offset of edges that match AllCurves in ClassifyEdges and as the start
        /// parameter in CheckBoundaryOverlap.
        /// </summary>
        private double primaryOffset;

        /// <summary>
        /// Set as the end parameter by CheckOuterOverlap and passed second to OffsetBoundaryCurves.
        /// </summary>
        private double secondaryOffset;

        /// <summary>
        /// Holds only the ids whose brep was found, and is rebuilt on each LoadBreps call.
        /// </summary>
        public List<Guid> ObjectIds = new List<Guid>();

        /// <summary>
        /// Only stores the source; every geometry list starts empty until LoadAll fills it.
        /// </summary>
        public PieceAssembler(SectionBuilder source)
        {
            Source = source;
        }

        /// <summary>
        /// Only the anchor X is compared. Anchors with equal X compare equal whatever their Y or Z,
        /// so their relative order after a sort is not fixed.
        /// </summary>
        public int CompareTo(PieceAssembler other)
        {
            return Anchor().X.CompareTo(other.Anchor().X);
        }

        /// <summary>
        /// Each value is exposed as a pair of methods: the overload with no arguments reads it and
        /// the one-argument overload replaces it.
        /// </summary>
        public Point3d Origin()
        {
            return origin;
        }

        public void Origin(Point3d value)
        {
            origin = value;
        }

        public double Area()
        {
            return area;
        }

        public void Area(double value)
        {
            area = value;
        }

        public Point3d Anchor()
        {
            return anchor;
        }

        public void Anchor(Point3d value)
        {
            anchor = value;
        }

        private double ModelTolerance()
        {
            return modelTolerance;
        }

        private void ModelTolerance(double value)
        {
            modelTolerance = value;
        }

        private List<Brep> SourceBreps()
        {
            return sourceBreps;
        }

        private void SourceBreps(List<Brep> value)
        {
            sourceBreps = value;
        }

        /// <summary>
        /// List accessors return the live list, so adding to the returned list changes this
        /// instance's state directly.
        /// </summary>
        public List<BrepProfile> Pieces()
        {
            return pieces;
        }

        public void Pieces(List<BrepProfile> value)
        {
            pieces = value;
        }

        private List<Curve> WorkCurves()
        {
            return workCurves;
        }

        private void WorkCurves(List<Curve> value)
        {
            workCurves = value;
        }

        public List<Curve> ProjectionCurves()
        {
            return projectionCurves;
        }

        public void ProjectionCurves(List<Curve> value)
        {
            projectionCurves = value;
        }

        public List<Curve> Seams()
        {
            return seams;
        }

        public void Seams(List<Curve> value)
        {
            seams = value;
        }

        public List<Curve> Rails()
        {
            return rails;
        }

        public void Rails(List<Curve> value)
        {
            rails = value;
        }

        public List<Curve> Sections()
        {
            return sections;
        }

        public void Sections(List<Curve> value)
        {
            sections = value;
        }

        public List<Curve> Frames()
        {
            return frames;
        }

        public void Frames(List<Curve> value)
        {
            frames = value;
        }

        public List<Curve> Caps()
        {
            return caps;
        }

        public void Caps(List<Curve> value)
        {
            caps = value;
        }

        public bool IsFlipped()
        {
            return isFlipped;
        }

        public void IsFlipped(bool value)
        {
            isFlipped = value;
        }

        public List<Curve> BoundaryCurves()
        {
            return boundaryCurves;
        }

        public void BoundaryCurves(List<Curve> value)
        {
            boundaryCurves = value;
        }

        public List<Curve> InnerCurves()
        {
            return innerCurves;
        }

        public void InnerCurves(List<Curve> value)
        {
            innerCurves = value;
        }

        public List<Curve> OuterCurves()
        {
            return outerCurves;
        }

        public void OuterCurves(List<Curve> value)
        {
            outerCurves = value;
        }

        public List<Curve> ExtraCurves()
        {
            return extraCurves;
        }

        public void ExtraCurves(List<Curve> value)
        {
            extraCurves = value;
        }

        public double PrimaryOffset()
        {
            return primaryOffset;
        }

        public void PrimaryOffset(double value)
        {
            primaryOffset = value;
        }

        public double SecondaryOffset()
        {
            return secondaryOffset;
        }

        public void SecondaryOffset(double value)
        {
            secondaryOffset = value;
        }

        /// <summary>
        /// Order matters. Projection curves must be loaded before Build pulls them onto the faces.
        /// Every step runs, and the result is false when any of them failed.
        /// </summary>
        public bool LoadAll(List<string> ids, Color color)
        {
            bool loaded = LoadBreps(ids, color);
            // The non-short-circuit &= makes each loader run even after an earlier one has failed.
            loaded &= LoadProjectionCurves();
            loaded &= LoadOuterAndExtraCurves();
            // Putting this call to the left of && keeps it running even when loaded is already
            // false, whereas loaded && LoadBoundaryAndInnerCurves() would skip it.
            return LoadBoundaryAndInnerCurves() && loaded;
        }

        /// <summary>
        /// Order matters. CreatePieces fills Pieces, the sort inside SetAnchorFromFirstPiece
        /// reorders it, and then edges are classified and the pieces joined. Calling Build twice
        /// appends a second set of pieces to the existing list. With no piece, Build returns false.
        /// </summary>
        public bool Build()
        {
            CreatePieces();
            if (!SetAnchorFromFirstPiece())
            {
                return false;
            }
            // Gives each profile near points from the four loaded lists before edges are
            // classified. ClassifyEdges can then add more points from AllCurves.
            AssignNearPoints();
            // Edges are tested against all curves before the valued curves. An edge that overlaps
            // both gets the selected flag with PrimaryOffset as its offset, never the valued offset.
            ClassifyEdges(Pieces(), Source.ValuedCurves, Source.AllCurves);
            JoinPieces();
            return true;
        }

        /// <summary>
        /// Rebuilds each profile's CurveItems from its naked edges. Every edge gets exactly one
        /// item, flagged, in this order of preference: an overlap with allCurves (offset
        /// PrimaryOffset), an overlap with a valued curve (that curve's offset), or a plain item with
        /// offset 0.
        /// </summary>
        private void ClassifyEdges(List<BrepProfile> profiles, List<ValuedCurve> valuedCurves, List<Curve> allCurves)
        {
            double minLength = 20.0;
            double maxDistance = 0.1;
            foreach (BrepProfile profile in profiles)
            {
                // The arguments (true, false) take outer naked edges only, so the edges of holes
                // in a face get no item.
                Curve[] edges = profile.Body().DuplicateNakedEdgeCurves(true, false);
                // The list is cleared so that reclassifying replaces the items instead of adding
                // to them.
                profile.CurveItems().Clear();
                foreach (Curve edge in edges)
                {
                    ValuedCurve item = null;
                    foreach (Curve candidate in allCurves)
                    {
                        if (CurveHelpers.HasOverlapLength(edge, candidate, minLength, maxDistance))
                        {
                            item = new ValuedCurve(edge);
                            item.IsSelected = true;
                            item.IsFlagged(true);
                            item.Offset(PrimaryOffset());
                            // This runs once for each matching edge, so a profile with three such
                            // edges collects near points from allCurves three times.
                            profile.CollectNearPoints(allCurves);
                            break;
                        }
                    }
                    // Valued curves are consulted only when no curve in allCurves overlapped this
                    // edge.
                    if (item == null)
                    {
                        foreach (ValuedCurve valued in valuedCurves)
                        {
                            if (CurveHelpers.HasOverlapLength(edge, valued.Curve(), minLength, maxDistance))
                            {
                                item = new ValuedCurve(edge);
                                item.IsPaired = true;
                                item.IsFlagged(true);
                                item.Offset(valued.Offset());
                                break;
                            }
                        }
                    }
                    if (item != null)
                    {
                        profile.CurveItems().Add(item);
                    }
                    else
                    {
                        // All three kinds of item are flagged, so only IsSelected or IsPaired, set
                        // in the branches above, tells them apart.
                        ValuedCurve plain = new ValuedCurve(edge);
                        plain.Offset(0.0);
                        plain.IsFlagged(true);
                        profile.CurveItems().Add(plain);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first intersection event of each curve is tested for an overlap longer than 20.
        /// Later overlaps with the same curve are ignored. The flag is overwritten on every call,
        /// and the end parameter is set to SecondaryOffset whether or not an overlap is found.
        /// </summary>
        private bool CheckOuterOverlap(List<Curve> curves, CurveItem item)
        {
            bool overlaps = false;
            for (int i = 0; i < curves.Count; i++)
            {
                // Both the intersection tolerance and the overlap tolerance are 0.3 here.
                Rhino.Geometry.Intersect.CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(item.Geometry, curves[i], 0.3, 0.3);
                // The length is measured along item over the overlap's parameter range on the item
                // side. For example, a 25-unit shared stretch passes this test and a 15-unit one
                // does not.
                if (intersections != null && intersections.Count > 0 && intersections[0].IsOverlap && item.Geometry.GetLength(intersections[0].OverlapA) > 20.0)
                {
                    overlaps = true;
                }
            }
            // The loop does not stop at the first match, so every curve is tested and the flag is
            // the OR of all the tests.
            item.IsFlagged = overlaps;
            item.EndParameter = SecondaryOffset();
            return overlaps;
        }

        /// <summary>
        /// Same test as CheckOuterOverlap, but over the boundary and inner lists together, and it
        /// sets the merged flag and the start parameter to PrimaryOffset. With both lists empty the
        /// result is false.
        /// </summary>
        private bool CheckBoundaryOverlap(List<Curve> boundary, List<Curve> inner, CurveItem item)
        {
            bool overlaps = false;
            for (int i = 0; i < boundary.Count; i++)
            {
                Rhino.Geometry.Intersect.CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(item.Geometry, boundary[i], 0.3, 0.3);
                if (intersections != null && intersections.Count > 0 && intersections[0].IsOverlap && item.Geometry.GetLength(intersections[0].OverlapA) > 20.0)
                {
                    overlaps = true;
                }
            }
            for (int j = 0; j < inner.Count; j++)
            {
                Rhino.Geometry.Intersect.CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(item.Geometry, inner[j], 0.3, 0.3);
                if (intersections != null && intersections.Count > 0 && intersections[0].IsOverlap && item.Geometry.GetLength(intersections[0].OverlapA) > 20.0)
                {
                    overlaps = true;
                }
            }
            // Boundary and inner matches set the same merged flag, so an item cannot tell which
            // list matched it.
            item.IsMerged = overlaps;
            item.StartParameter = PrimaryOffset();
            return overlaps;
        }

        /// <summary>
        /// Collects every piece's Outline curves in piece order into one new list that holds the
        /// same curve objects. CreatePieces extends those Outline lists with the pulled projection
        /// curves.
        /// </summary>
        public List<Curve> CollectAllCurves()
        {
            List<Curve> result = new List<Curve>();
            for (int i = 0; i < Pieces().Count; i++)
            {
                for (int j = 0; j < Pieces()[i].Outline.Count; j++)
                {
                    result.Add(Pieces()[i].Outline[j]);
                }
            }
            return result;
        }

        private void CreatePieces()
        {
            for (int i = 0; i < SourceBreps().Count; i++)
            {
                BrepProfile profile = new BrepProfile(SourceBreps()[i]);
                // Every profile built here is marked closed whatever its brep's shape.
                profile.IsClosed = true;
                Pieces().Add(profile);
            }
            // Each projection curve is pulled onto each piece with tolerance 0.01, for example 3
            // curves and 4 pieces give 12 pulls. Only face 0 is used, so the parts of a multi-face
            // brep on other faces receive nothing.
            for (int c = 0; c < ProjectionCurves().Count; c++)
            {
                for (int p = 0; p < Pieces().Count; p++)
                {
                    Curve[] pulled = ProjectionCurves()[c].PullToBrepFace(Pieces()[p].Body().Faces[0], 0.01);
                    Pieces()[p].Outline.AddRange(pulled);
                }
            }
        }

        /// <summary>
        /// Returns false when Pieces is empty. The anchor is the center of the bounding box of the
        /// piece that sorts first under BrepProfile's ordering.
        /// </summary>
        private bool SetAnchorFromFirstPiece()
        {
            if (Pieces().Count == 0)
            {
                return false;
            }
            // The sort uses BrepProfile's own ordering and reorders Pieces in place.
            // Classification and joining keep this order.
            Pieces().Sort();
            // The box is computed with accuracy enabled, and the parameters (0.5, 0.5, 0.5) give
            // its center.
            Anchor(Pieces()[0].Body().GetBoundingBox(true).PointAt(0.5, 0.5, 0.5));
            return true;
        }

        private void AssignNearPoints()
        {
            // The lists are copied so the loaded lists are not extended. Boundary, inner, extra
            // and outer curves are combined in that order.
            List<Curve> curves = new List<Curve>(BoundaryCurves());
            curves.AddRange(InnerCurves());
            curves.AddRange(ExtraCurves());
            curves.AddRange(OuterCurves());
            for (int i = 0; i < Pieces().Count; i++)
            {
                Pieces()[i].CollectNearPoints(curves);
            }
        }

        private bool AlignPieces()
        {
            // At least two pieces are needed, because poses are computed between consecutive
            // pieces.
            if (Pieces().Count < 2)
            {
                return false;
            }
            StartPoints = new List<Point3d>();
            EndPoints = new List<Point3d>();
            List<PoseSample> poses = new List<PoseSample>();
            // For n pieces this gives n-1 poses, each mapping piece i onto piece i-1 by their
            // vertex points. ApplyPoses needs exactly this count.
            for (int i = 1; i < Pieces().Count; i++)
            {
                poses.Add(ComputePose(Pieces()[i].VertexPoints, Pieces()[i - 1].VertexPoints));
            }
            ApplyPoses(poses);
            return true;
        }

        /// <summary>
        /// Moves pieces and joined breps in X and Y only. Origin and Anchor are not updated.
        /// </summary>
        public void Translate(double dx, double dy)
        {
            for (int i = 0; i < Pieces().Count; i++)
            {
                Pieces()[i].Translate(dx, dy);
            }
            for (int j = 0; j < JoinedBreps.Count; j++)
            {
                JoinedBreps[j].Translate(dx, dy, 0.0);
            }
        }

        private PoseSample ComputePose(List<Point3d> current, List<Point3d> previous)
        {
            PoseSample pose = default;
            List<EdgeSegment> segments = BuildSegments(current, previous);
            // Two or fewer vertex pairings, for example one vertex against two, give a pose marked
            // valid with no angle, center or translation set here.
            if (segments.Count > 2)
            {
                PickShortestSegments(segments, out var first, out var second);
                pose = ComputePose(first, second);
            }
            else
            {
                pose.IsValid = true;
            }
            return pose;
        }

        private List<EdgeSegment> BuildSegments(List<Point3d> current, List<Point3d> previous)
        {
            // Pairs every current vertex with every previous vertex, so 4 vertices against 4 give
            // 16 segments.
            List<EdgeSegment> segments = new List<EdgeSegment>();
            for (int i = 0; i < current.Count; i++)
            {
                for (int j = 0; j < previous.Count; j++)
                {
                    EdgeSegment segment = new EdgeSegment(current[i], previous[j]);
                    segments.Add(segment);
                }
            }
            return segments;
        }

        private void PickShortestSegments(List<EdgeSegment> segments, out EdgeSegment upper, out EdgeSegment lower)
        {
            // Sorts the caller's list in place by EdgeSegment's own ordering, then takes the first
            // two entries. The one whose start point has the greater Y becomes upper.
            segments.Sort();
            if (segments[0].StartPoint().Y > segments[1].StartPoint().Y)
            {
                upper = segments[0];
                lower = segments[1];
            }
            else
            {
                upper = segments[1];
                lower = segments[0];
            }
        }

        private PoseSample ComputePose(EdgeSegment upper, EdgeSegment lower)
        {
            PoseSample pose = default(PoseSample);
            // When both segments are shorter than half the model tolerance, for example under
            // 0.005 with a tolerance of 0.01, the pieces already touch and no motion is returned.
            if (upper.Length < ModelTolerance() / 2.0 && lower.Length < ModelTolerance() / 2.0)
            {
                pose.IsValid = true;
                return pose;
            }
            // The translation runs from the lower segment's end point to its start point.
            pose.Translation = lower.StartPoint() - lower.EndPoint();
            Vector3d startDirection = upper.StartPoint() - lower.StartPoint();
            Vector3d endDirection = upper.EndPoint() - lower.EndPoint();
            // The angle turns the direction between the two end points onto the direction between
            // the two start points. The rotation center is the lower end point.
            pose.Angle = AngleBetween(endDirection, startDirection);
            pose.Center = lower.EndPoint();
            return pose;
        }

        private bool ApplyPoses(List<PoseSample> poses)
        {
            // The value 1.0 is taken off Y on every application, so the pieces are also pushed
            // apart downward.
            double gap = 1.0;
            if (poses.Count + 1 == Pieces().Count)
            {
                for (int i = 0; i < poses.Count; i++)
                {
                    // Pose i is applied to pieces 0 through i, so earlier pieces accumulate every
                    // later pose. With 3 pieces, piece 0 gets both poses and ends 2 units lower
                    // from the gap alone, and piece 2 does not move.
                    for (int j = 0; j <= i; j++)
                    {
                        Pieces()[j].Rotate(poses[i].Angle, poses[i].Center);
                        Pieces()[j].Translate(poses[i].Translation.X, poses[i].Translation.Y - gap);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The join tolerance of 10 is fixed and far looser than the matching tolerances used
        /// elsewhere. The centroid and area are recorded only when everything joins into a single
        /// brep. Otherwise Origin and Area keep their earlier values.
        /// </summary>
        private void JoinPieces()
        {
            JoinedBreps = new List<Brep>();
            List<Brep> bodies = new List<Brep>();
            for (int i = 0; i < Pieces().Count; i++)
            {
                bodies.Add(Pieces()[i].Body());
            }
            // Bodies that do not join stay as separate entries, so JoinedBreps can hold more than
            // one brep.
            foreach (Brep joined in Brep.JoinBreps(bodies, 10.0))
            {
                JoinedBreps.Add(joined);
            }
            if (JoinedBreps.Count == 1)
            {
                // The centroid is the area centroid of the joined surface.
                Origin(AreaMassProperties.Compute(JoinedBreps[0]).Centroid);
                Area(JoinedBreps[0].GetArea());
            }
        }

        private List<Curve> ClassifyBoundaryCurves()
        {
            List<Curve> result = new List<Curve>();
            for (int i = 0; i < Pieces().Count; i++)
            {
                // Outer naked edges are joined at tolerance 0.1, and
                // CurveHelpers.ExtractUniqueCurves then filters them against the piece's near
                // points.
                List<Curve> unique = CurveHelpers.ExtractUniqueCurves(new List<Curve>(Curve.JoinCurves(Pieces()[i].Body().DuplicateNakedEdgeCurves(true, false), 0.1)), Pieces()[i].NearPoints);
                result.AddRange(unique);
                for (int j = 0; j < unique.Count; j++)
                {
                    CurveItem item = new CurveItem(unique[j]);
                    // The outer test runs only when the boundary and inner test fails. An item
                    // matching both keeps the merged flag and start parameter, and never gets the
                    // end parameter.
                    if (!CheckBoundaryOverlap(BoundaryCurves(), InnerCurves(), item))
                    {
                        CheckOuterOverlap(OuterCurves(), item);
                    }
                    // Items are added to the existing Segments without clearing it, so calling
                    // this again adds them twice.
                    Pieces()[i].Segments.Add(item);
                }
                // Offsets are applied only after all of the piece's segments have been added.
                Pieces()[i].OffsetBoundaryCurves(PrimaryOffset(), SecondaryOffset());
            }
            return result;
        }

        /// <summary>
        /// Finds the layout curves whose bounding-box centers have the smallest and largest X. With
        /// an empty list both ref indices stay as passed in.
        /// </summary>
        private void FindExtremeIndices(ref int minIndex, ref int maxIndex)
        {
            double minX = 0.0;
            double maxX = 0.0;
            for (int i = 0; i < layoutCurves.Count; i++)
            {
                Point3d center = layoutCurves[i].GetBoundingBox(false).PointAt(0.5, 0.5, 0.5);
                if (i == 0)
                {
                    maxIndex = i;
                    minIndex = i;
                    minX = center.X;
                    maxX = minX;
                }
                else
                {
                    // Strict comparisons keep the earliest index on ties. For example, centers at
                    // X 5, 2, 5 give maxIndex 0 and minIndex 1.
                    if (center.X > maxX)
                    {
                        maxX = center.X;
                        maxIndex = i;
                    }
                    if (center.X < minX)
                    {
                        minX = center.X;
                        minIndex = i;
                    }
                }
            }
        }

        private bool LoadBreps(List<string> ids, Color color)
        {
            ObjectAttributes attributes = new ObjectAttributes();
            ObjectIds = new List<Guid>();
            bool keepAttributes = false;
            // Passing default(Color) leaves every object's attributes unchanged. Any other color
            // is written to each found object with wire density -1.
            if (color == default(Color))
            {
                color = Color.Gray;
                keepAttributes = true;
            }
            attributes.ObjectColor = color;
            attributes.ColorSource = ObjectColorSource.ColorFromObject;
            attributes.WireDensity = -1;
            RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            for (int i = 0; i < ids.Count; i++)
            {
                Brep brep = null;
                bool failed = false;
                // An id that is not a valid GUID, finds no object, or whose geometry is not a Brep
                // throws here and is skipped. Attributes may already have been modified before a
                // later step throws.
                try
                {
                    brep = (Brep)doc.Objects.FindId(new Guid(ids[i])).Geometry;
                    if (!keepAttributes)
                    {
                        doc.Objects.ModifyAttributes(new Guid(ids[i]), attributes, true);
                    }
                    ObjectIds.Add(new Guid(ids[i]));
                }
                catch
                {
                    failed = true;
                }
                if (!failed)
                {
                    SourceBreps().Add(brep);
                }
            }
            // Skipped ids are not reported, so the result is true even when no id resolves.
            return true;
        }

        private bool LoadProjectionCurves()
        {
            RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            string section = StringTable.GetCachedString019();
            try
            {
                // Each entry's value is an object id string, and each entry yields one curve.
                string[] entries = doc.Strings.GetEntryNames(section);
                List<string> values = new List<string>();
                for (int i = 0; i < entries.Length; i++)
                {
                    string value = doc.Strings.GetValue(section, entries[i]);
                    // A failure stops the loop and returns false. Curves added before it stay in
                    // the list and ResultCurves is not appended.
                    ProjectionCurves().Add((Curve)doc.Objects.FindId(new Guid(value)).Geometry);
                    values.Add(value);
                }
                // The list is never reset here, so calling LoadAll again adds the same curves a
                // second time.
                ProjectionCurves().AddRange(Source.ResultCurves);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool LoadBoundaryAndInnerCurves()
        {
            RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            try
            {
                string section = StringTable.GetCachedString021();
                string[] entries = doc.Strings.GetEntryNames(section);
                List<string> values = new List<string>();
                // The list is replaced before loading, so repeated calls do not add to earlier
                // results.
                BoundaryCurves(new List<Curve>());
                for (int i = 0; i < entries.Length; i++)
                {
                    string value = doc.Strings.GetValue(section, entries[i]);
                    // The object is hidden before its geometry is cast. An id whose geometry is
                    // not a curve stays hidden even though the method returns false.
                    doc.Objects.Hide(new Guid(value), true);
                    BoundaryCurves().Add((Curve)doc.Objects.FindId(new Guid(value)).Geometry);
                    values.Add(value);
                }
                // A failure in the boundary section skips this section, so InnerCurves keeps its
                // earlier list.
                section = StringTable.GetCachedString023();
                entries = doc.Strings.GetEntryNames(section);
                values = new List<string>();
                InnerCurves(new List<Curve>());
                for (int j = 0; j < entries.Length; j++)
                {
                    string value = doc.Strings.GetValue(section, entries[j]);
                    doc.Objects.Hide(new Guid(value), true);
                    InnerCurves().Add((Curve)doc.Objects.FindId(new Guid(value)).Geometry);
                    values.Add(value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool LoadOuterAndExtraCurves()
        {
            RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            try
            {
                string section = StringTable.GetCachedString380();
                string[] entries = doc.Strings.GetEntryNames(section);
                List<string> values = new List<string>();
                // Like the boundary loader, it hides each object, replaces each list, and skips
                // the extra section when the outer section fails.
                OuterCurves(new List<Curve>());
                for (int i = 0; i < entries.Length; i++)
                {
                    string value = doc.Strings.GetValue(section, entries[i]);
                    doc.Objects.Hide(new Guid(value), true);
                    OuterCurves().Add((Curve)doc.Objects.FindId(new Guid(value)).Geometry);
                    values.Add(value);
                }
                section = StringTable.GetCachedString027();
                entries = doc.Strings.GetEntryNames(section);
                values = new List<string>();
                ExtraCurves(new List<Curve>());
                for (int j = 0; j < entries.Length; j++)
                {
                    string value = doc.Strings.GetValue(section, entries[j]);
                    doc.Objects.Hide(new Guid(value), true);
                    ExtraCurves().Add((Curve)doc.Objects.FindId(new Guid(value)).Geometry);
                    values.Add(value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private double AngleBetween(Vector3d from, Vector3d to)
        {
            // Copies are unitized so the caller's vectors are unchanged. A zero vector stays zero
            // and gives Atan2 an angle of 0.
            Vector3d fromUnit = new Vector3d(from);
            Vector3d toUnit = new Vector3d(to);
            fromUnit.Unitize();
            toUnit.Unitize();
            double fromAngle = Math.Atan2(fromUnit.Y, fromUnit.X);
            // Only X and Y are used. The difference is not wrapped into a standard range: 170° to
            // -170° gives about -340° in radians instead of 20°.
            return Math.Atan2(toUnit.Y, toUnit.X) - fromAngle;
        }

        public void CenterPieces()
        {
            double weightedX = 0.0;
            double weightedY = 0.0;
            double totalArea = 0.0;
            // A single piece or no piece is left where it is.
            if (Pieces().Count > 1)
            {
                for (int i = 0; i < Pieces().Count; i++)
                {
                    // Builds the area-weighted centroid of all pieces in X and Y.
                    Point3d centroid = AreaMassProperties.Compute(Pieces()[i].Body()).Centroid;
                    double area = Pieces()[i].Body().GetArea();
                    weightedX += area * centroid.X;
                    weightedY += area * centroid.Y;
                    totalArea += area;
                }
                // When every piece has zero area, nothing is moved, which also avoids dividing by
                // zero.
                if (totalArea > 0.0)
                {
                    Point3d center = new Point3d(weightedX / totalArea, weightedY / totalArea, 0.0);
                    for (int j = 0; j < Pieces().Count; j++)
                    {
                        // The shift uses each piece's bounding-box center rather than its
                        // centroid. Scaling by 1.9 moves a box center at (10, 0), relative to a
                        // center at (0, 0), by (19, 0) to (29, 0).
                        Vector3d shift = Pieces()[j].Body().GetBoundingBox(true).PointAt(0.5, 0.5, 0.5) - center;
                        shift *= 1.9;
                        Pieces()[j].Translate(shift.X, shift.Y);
                    }
                }
            }
        }
    }
}
