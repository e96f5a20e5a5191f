/*
 * Builds a layout of neighbouring plan pieces from Rhino breps. LoadObjects reads breps by id into
 * the source list and guide curves from the document string table; Build then does the rest. Build
 * wraps each brep as a BrepProfile piece, gives each extra curve to the piece it overlaps most,
 * sorts the pieces, and rebuilds each piece's outer edges as ValuedCurve items. Then it turns and
 * moves earlier pieces to line up with the next one, joins them into breps, and draws a connecting
 * line per neighbouring pair. Every step reads and changes the one shared piece list, so the order
 * of steps inside Build matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;
using App.Resources;

namespace CurveTools
{
    /// <summary>
    /// Layouts compare by the Y of the centroid stored through SetCentroid, so a sorted list of
    /// layouts runs from low Y to high Y. The centroid stays at the default point until Build sets
    /// it from the first sorted piece.
    /// </summary>
    public class PanelLayout : IComparable<PanelLayout>
    {
        public IGH_DataAccess DataAccess;

        /// <summary>
        /// The SectionBuilder whose curve lists the constructor hands to the setters below.
        /// </summary>
        public SectionBuilder Input;
        private Point3d _anchor;
        private double _area;
        private Point3d _centroid;
        private bool _hasStart;
        private bool _hasEnd;
        private bool _hasClosure;
        private List<Curve> _sourceCurves;
        private List<double> _heights;
        private List<CurveItem> _panels;
        private double _spacing;
        /// <summary>
        /// Read from the active document when the object is created, so a Rhino document must be
        /// open at that point. ComputePose uses half of this value as its "already aligned"
        /// threshold.
        /// </summary>
        private double _tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
        /// <summary>
        /// Filled by LoadBreps and read by CreatePieces, so LoadObjects has to run before Build to
        /// give Build any pieces to work on.
        /// </summary>
        private List<Brep> _surfaces = new List<Brep>();
        /// <summary>
        /// The piece list shared by every Build step. CreatePieces adds to it and does not replace
        /// it, and SetCentroidFromFirstPiece sorts it in place.
        /// </summary>
        private List<BrepProfile> _pieces = new List<BrepProfile>();
        private List<Curve> _lowerCurves = new List<Curve>(), _guides = new List<Curve>();
        /// <summary>
        /// AlignPieces replaces both point lists with new empty lists each time it runs with two or
        /// more pieces.
        /// </summary>
        public List<Point3d> StartPoints = new List<Point3d>();
        public List<Point3d> EndPoints = new List<Point3d>();
        /// <summary>
        /// Set by JoinPieces; ComputeCentroid reads its first entry and TranslateAll moves every
        /// entry.
        /// </summary>
        public List<Brep> JoinedBreps = new List<Brep>();
        /// <summary>
        /// Read by AdjustAllSiteLowerCurves, which sends the leftmost and rightmost entries (by
        /// bounding-box centre X) to the rails unless the end flags hold them back.
        /// </summary>
        private List<Curve> _siteLowerCurves = new List<Curve>(), _boundary = new List<Curve>();
        private List<Curve> _outlines = new List<Curve>(), _trims = new List<Curve>();
        private List<Curve> _extras = new List<Curve>(), _rails = new List<Curve>();
        private List<Guid> _ids = new List<Guid>();
        private List<ValuedCurve> _valuedCurves = new List<ValuedCurve>();
        private List<Curve> _results = new List<Curve>();
        private List<Curve> _profiles = new List<Curve>();
        private List<Curve> _sections = new List<Curve>();

        /// <summary>
        /// Spacing comes from the first height, or 0 when the list is empty. For example, heights
        /// {3.5, 7} give a spacing of 3.5. The heights list itself must not be null, because Count
        /// is read.
        /// </summary>
        public PanelLayout(IGH_DataAccess da, SectionBuilder pu, List<double> heights)
        {
            DataAccess = da;
            Input = pu;

            SetSourceCurves(pu.AllCurves);
            SetProfiles(pu.PrimaryCurves);
            SetSections(pu.SecondaryCurves);
            SetValuedCurves(pu.ValuedCurves);
            SetResults(pu.ExtraCurves);

            SetHeights(heights);
            if (heights.Count > 0)
            {
                SetSpacing(heights[0]);
            }
            else
            {
                SetSpacing(0d);
            }
        }

        /// <summary>
        /// Returns the sign of this centroid Y minus the other's. For example, Y 10 against Y 4 is
        /// positive, so this layout sorts after the other. The other layout must not be null.
        /// </summary>
        public int CompareTo(PanelLayout other)
        {
            Point3d thisCentroid = this.GetCentroid();
            double thisY = thisCentroid.Y;
            return thisY.CompareTo(other.GetCentroid().Y);
        }

        public Point3d GetAnchor()
        {
            return _anchor;
        }

        public void SetAnchor(Point3d anchor)
        {
            _anchor = anchor;
        }

        public double GetArea()
        {
            return _area;
        }

        public void SetArea(double area)
        {
            _area = area;
        }

        public Point3d GetCentroid()
        {
            return _centroid;
        }

        public void SetCentroid(Point3d centroid)
        {
            _centroid = centroid;
        }

        private double GetTolerance()
        {
            return _tolerance;
        }

        private void SetTolerance(double tolerance)
        {
            _tolerance = tolerance;
        }

        private List<Brep> GetSourceBreps()
        {
            return _surfaces;
        }

        private void SetSourceBreps(List<Brep> breps)
        {
            _surfaces = breps;
        }

        public List<BrepProfile> GetPieces()
        {
            return _pieces;
        }

        public void SetPieces(List<BrepProfile> pieces)
        {
            _pieces = pieces;
        }

        private List<Curve> GetLowerCurves()
        {
            return _lowerCurves;
        }

        private void SetLowerCurves(List<Curve> curves)
        {
            _lowerCurves = curves;
        }

        public List<Curve> GetGuides()
        {
            return _guides;
        }

        public void SetGuides(List<Curve> curves)
        {
            _guides = curves;
        }

        public List<Curve> GetBoundary()
        {
            return _boundary;
        }

        public void SetBoundary(List<Curve> curves)
        {
            _boundary = curves;
        }

        public List<Curve> GetOutlines()
        {
            return _outlines;
        }

        /// <summary>
        /// Sets the list that GetOutlines returns.
        /// </summary>
        public void SetProfilesOutlines(List<Curve> curves)
        {
            _outlines = curves;
        }

        public List<Curve> GetTrims()
        {
            return _trims;
        }

        public void SetTrims(List<Curve> curves)
        {
            _trims = curves;
        }

        public List<Curve> GetExtras()
        {
            return _extras;
        }

        public void SetExtras(List<Curve> curves)
        {
            _extras = curves;
        }

        public List<Curve> GetRails()
        {
            return _rails;
        }

        public void SetRails(List<Curve> curves)
        {
            _rails = curves;
        }

        public bool GetHasStart()
        {
            return _hasStart;
        }

        public void SetHasStart(bool value)
        {
            _hasStart = value;
        }

        public bool GetHasEnd()
        {
            return _hasEnd;
        }

        public void SetHasEnd(bool value)
        {
            _hasEnd = value;
        }

        public bool GetHasClosure()
        {
            return _hasClosure;
        }

        public void SetHasClosure(bool value)
        {
            _hasClosure = value;
        }

        public List<Guid> GetObjectIds()
        {
            return _ids;
        }

        public void SetObjectIds(List<Guid> ids)
        {
            _ids = ids;
        }

        public List<Curve> GetSourceCurves()
        {
            return _sourceCurves;
        }

        internal void SetSourceCurves(List<Curve> curves)
        {
            _sourceCurves = curves;
        }

        public List<ValuedCurve> GetValuedCurves()
        {
            return _valuedCurves;
        }

        public void SetValuedCurves(List<ValuedCurve> valuedCurves)
        {
            _valuedCurves = valuedCurves;
        }

        public List<Curve> GetResults()
        {
            return _results;
        }

        private void SetResults(List<Curve> curves)
        {
            _results = curves;
        }

        public List<double> GetHeights()
        {
            return _heights;
        }

        private void SetHeights(List<double> heights)
        {
            _heights = heights;
        }

        public List<CurveItem> GetPanels()
        {
            return _panels;
        }

        private void SetPanels(List<CurveItem> panels)
        {
            _panels = panels;
        }

        public double GetSpacing()
        {
            return _spacing;
        }

        public void SetSpacing(double spacing)
        {
            _spacing = spacing;
        }

        public List<Curve> GetProfiles()
        {
            return _profiles;
        }

        private void SetProfiles(List<Curve> curves)
        {
            _profiles = curves;
        }

        public List<Curve> GetSections()
        {
            return _sections;
        }

        private void SetSections(List<Curve> curves)
        {
            _sections = curves;
        }

        // Rhinoオブジェクトの選択をし、保存する
        public bool LoadObjects(List<string> surfaceIds, Color color)
        {
            // For bools, &= evaluates both sides, so LoadGuides always runs even after LoadBreps
            // returns false. The result is true only when both loads succeed.
            bool success = LoadBreps(surfaceIds, color);
            success &= LoadGuides();
            return success;
        }

        /// <summary>
        /// The step order is required. Pieces must exist before sorting. The centroid is taken from
        /// the first piece after sorting. Edge classification and alignment need neighbouring
        /// pieces next to each other in the list, and joining and connecting lines use the aligned
        /// positions. With no source breps, the centroid step indexes an empty list and throws.
        /// When it finishes, the method always returns true.
        /// </summary>
        public bool Build()
        {
            CreatePieces();
            SetCentroidFromFirstPiece();
            ClassifyEdges(GetPieces(), GetValuedCurves(), GetSourceCurves());
            AlignPieces();
            JoinPieces();
            CreateConnectingLines();
            return true;
        }

        /// <summary>
        /// Finds the area centroids of all pieces and takes the leftmost and rightmost by X. It
        /// then tests the leftmost upper curve against the left centroid and the rightmost lower
        /// curve against the right centroid. A curve that lies further out becomes a side curve;
        /// otherwise it is appended to the caller's remainingCurves. Both curve lists are sorted in
        /// place. The pieces and both curve lists must be non-empty.
        /// </summary>
        private List<Curve> CreateSideCurves(List<Curve> remainingCurves, List<Curve> lowerCurves, List<Curve> upperCurves, List<BrepProfile> preParceles)
        {
            List<Point3d> siteCentroidList = new List<Point3d>();
            List<Curve> prevSiteLowerCurves = new List<Curve>();
            List<Curve> prevSiteUpperCurves = new List<Curve>();
            Point3d left, right;

            for (int i = 0; i < preParceles.Count; i++)
            {
                Point3d centroid = AreaMassProperties.Compute(preParceles[i].Body()).Centroid;
                siteCentroidList.Add(centroid);
            }
            siteCentroidList.Sort((p1, p2) => p1.X.CompareTo(p2.X)); // X座標に基づいて昇順にソート

            // After the sort, left has the smallest centroid X and right has the largest. With one
            // piece, both are the same point.
            left = siteCentroidList[0];
            right = siteCentroidList[siteCentroidList.Count - 1];

            lowerCurves.Sort((p1, p2) => p1.PointAtNormalizedLength(0.5).X.CompareTo(p2.PointAtNormalizedLength(0.5).X)); // X座標に基づいて昇順にソート
            upperCurves.Sort((p1, p2) => p1.PointAtNormalizedLength(0.5).X.CompareTo(p2.PointAtNormalizedLength(0.5).X)); // X座標に基づいて昇順にソート

            // After the sorts by mid-length X, second is the leftmost upper curve and fourth is
            // the rightmost lower curve.
            Curve second = upperCurves[0];
            Curve fourth = lowerCurves[lowerCurves.Count - 1];

            // Example: left centroid X = 10. A nearest point at X = 4 makes second a side curve; a
            // nearest point at X = 12 sends it to remainingCurves.
            second.ClosestPoint(left, out double t2);
            Point3d closestPoint = second.PointAt(t2);
            // The first upper curve is a side curve only when its point nearest the leftmost
            // centroid lies further left; otherwise it is added to remainingCurves.
            if (closestPoint.X < left.X)
            {
                prevSiteUpperCurves.Add(second);
            }
            else
            {
                remainingCurves.Add(second);
            }

            // Mirror of the left test. The lower curve counts as a side curve only when its point
            // nearest the rightmost centroid lies further right.
            fourth.ClosestPoint(right, out double t4);
            closestPoint = fourth.PointAt(t4);
            if (closestPoint.X > right.X)
            {
                prevSiteLowerCurves.Add(fourth);
            }
            else
            {
                remainingCurves.Add(fourth);
            }

            // The returned list holds zero, one or two curves, with the upper side curve first.
            prevSiteUpperCurves.AddRange(prevSiteLowerCurves);

            return prevSiteUpperCurves;
        }

        /// <summary>
        /// Rebuilds each piece's item list from its outer naked edges. For each edge the first
        /// match wins, in this order. Side curves give a selected, flagged item offset by the
        /// spacing. Remaining curves give a hidden, unflagged item with offset 0. Valued curves
        /// give a paired, flagged item that takes the valued curve's offset. An edge that matches
        /// nothing becomes a plain flagged item with offset 0.
        /// </summary>
        private void ClassifyEdges(List<BrepProfile> preParcels, List<ValuedCurve> valuedCurves, List<Curve> allCurves)
        {
            // A fixed matching distance for the overlap tests, separate from the document
            // tolerance held in _tolerance.
            double tol = 5.0;
            double overlap = 0.1; // Constant for overlap

            // Profile curves and section curves are each turned into the trimmed parts of piece
            // edges that overlap them, then joined. These two lists feed the lower and upper sides
            // of CreateSideCurves.
            List<Curve> leftCurves = this.ExtractMatchingCurves(preParcels, this.GetProfiles(), tol, overlap);
            List<Curve> rightCurves = this.ExtractMatchingCurves(preParcels, this.GetSections(), tol, overlap);

            // Both lists are sorted by X in place; the leftmost profile curve and the rightmost
            // section curve are left out of remainingCurves.
            this.JoinCurvesUntilPreParcels(leftCurves, out var remainingLeftCurves);
            // JoinCurvesUntilPreParcels leaves the rightmost profile curve out of its remaining
            // list, and JoinCurvesFromEnd leaves the leftmost section curve out. Their return
            // values are not used here.
            this.JoinCurvesFromEnd(rightCurves, out var remainingRightCurves);

            // When a side has fewer than two curves, its whole list goes into remainingCurves
            // without sorting.
            List<Curve> remainingCurves = new List<Curve>();
            remainingCurves.AddRange(remainingLeftCurves);
            remainingCurves.AddRange(remainingRightCurves);

            // Profile-derived curves fill the lower-curve parameter and section-derived curves
            // fill the upper one. CreateSideCurves adds any excluded curve that fails its outward
            // test back into remainingCurves.
            List<Curve> sideCurves = this.CreateSideCurves(remainingCurves, leftCurves, rightCurves, preParcels);

            foreach (var preParcel in preParcels)
            {
                var externalCurves = preParcel.Body().DuplicateNakedEdgeCurves(true, false); // exclude holes
                // Cleared first, so a second classification replaces the piece's items instead of
                // adding to them.
                preParcel.CurveItems().Clear();
                foreach (var edge in externalCurves)
                {
                    ValuedCurve item = null;
                    foreach (var sideCurve in sideCurves)
                    {
                        if (CurveHelpers.HasOverlapLength(edge, sideCurve, tol, overlap))
                        {
                            item = new ValuedCurve(edge);
                            item.IsSelected = true;
                            item.IsFlagged(true);
                            item.Offset(this.GetSpacing());
                            // Runs once for each edge of this piece that matches a side curve,
                            // with every source curve as input.
                            preParcel.CollectNearPoints(allCurves);
                            break;
                        }
                    }

                    if (item == null)
                    {
                        foreach (var remaining in remainingCurves)
                        {
                            if (CurveHelpers.HasOverlapLength(edge, remaining, tol, overlap))
                            {
                                item = new ValuedCurve(edge);
                                item.IsHidden = true;
                                item.IsFlagged(false);
                                item.Offset(0d);
                                break;
                            }
                        }
                    }

                    if (item == null)
                    {
                        foreach (var valued in valuedCurves)
                        {
                            if (CurveHelpers.HasOverlapLength(edge, valued.Curve(), tol, overlap))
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
                        preParcel.CurveItems().Add(item);
                    }
                    else
                    {
                        ValuedCurve plain = new ValuedCurve(edge);
                        plain.Offset(0d);
                        plain.IsFlagged(true);
                        preParcel.CurveItems().Add(plain);
                    }
                }
            }
        }

        /// <summary>
        /// Every outer edge of every piece is trimmed against every given curve. A trimmed part is
        /// kept unless an already kept part matches that given curve end to end within 0.1. The
        /// check compares the kept parts with the given curve, not with the new part. The kept
        /// parts are joined at 0.01 into a new list.
        /// </summary>
        private List<Curve> ExtractMatchingCurves(List<BrepProfile> preParcels, List<Curve> sideCurves, double tol, double overlap)
        {
            List<Curve> matchedCurves = new List<Curve>();
            foreach (var preParcel in preParcels)
            {
                var externalCurves = preParcel.Body().DuplicateNakedEdgeCurves(true, false);
                foreach (var curve in externalCurves)
                {
                    foreach (var sideCurve in sideCurves)
                    {
                        if (CurveHelpers.TrimOverlapCurve(curve, sideCurve, tol, overlap, out Curve matchedCurve)
                            && !matchedCurves.Any(x => AreCurvesMatching(x, sideCurve, 0.1)))
                        {
                            matchedCurves.Add(matchedCurve);
                        }
                    }
                }
            }
            return new List<Curve>(Curve.JoinCurves(matchedCurves, 0.01));
        }

        /// <summary>
        /// Sorts the list in place by mid-length X and returns only the rightmost curve; every
        /// other curve goes to remainingCurves. For example, mid X values 5, 1, 9 give remaining
        /// [1, 5] and return [9]. With fewer than two curves, the list is returned as is and
        /// remaining is a copy of it.
        /// </summary>
        private List<Curve> JoinCurvesUntilPreParcels(List<Curve> curves, out List<Curve> remainingCurves)
        {
            remainingCurves = new List<Curve>(curves);

            if (curves.Count < 2)
            {
                return curves;
            }

            curves.Sort((p1, p2) => p1.PointAtNormalizedLength(0.5).X.CompareTo(p2.PointAtNormalizedLength(0.5).X));
            remainingCurves = new List<Curve>(curves.GetRange(0, curves.Count - 1));

            return new List<Curve> { curves[curves.Count - 1] };
        }

        /// <summary>
        /// Mirror of JoinCurvesUntilPreParcels. After the same in-place sort it returns only the
        /// leftmost curve and puts the rest in remainingCurves. For example, mid X values 5, 1, 9
        /// give remaining [5, 9] and return [1].
        /// </summary>
        private List<Curve> JoinCurvesFromEnd(List<Curve> curves, out List<Curve> remainingCurves)
        {
            remainingCurves = new List<Curve>(curves);

            if (curves.Count < 2)
            {
                return curves;
            }

            curves.Sort((p1, p2) => p1.PointAtNormalizedLength(0.5).X.CompareTo(p2.PointAtNormalizedLength(0.5).X));
            remainingCurves = new List<Curve>(curves.GetRange(1, curves.Count - 1));

            return new List<Curve> { curves[0] };
        }

        /// <summary>
        /// Two curves match when their bounding-box centres lie within tol and their ends pair up
        /// within tol, either start-to-start and end-to-end or crossed for reversed direction.
        /// </summary>
        private bool AreCurvesMatching(Curve curve1, Curve curve2, double tol)
        {
            Point3d centroid1 = curve1.GetBoundingBox(false).Center;
            Point3d centroid2 = curve2.GetBoundingBox(false).Center;

            if (centroid1.DistanceTo(centroid2) > tol)
            {
                return false;
            }

            if (curve1.PointAtStart.DistanceTo(curve2.PointAtStart) < tol && curve1.PointAtEnd.DistanceTo(curve2.PointAtEnd) < tol)
            {
                return true;
            }

            if (curve1.PointAtStart.DistanceTo(curve2.PointAtEnd) < tol && curve1.PointAtEnd.DistanceTo(curve2.PointAtStart) < tol)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks neighbouring curves after sorting and orienting them. When a pair's ends come
        /// within 100 of each other, both curves are cut short near the joining ends and a tangent
        /// blend is added from the end of A to the start of B. The cut pieces and blends that
        /// ExtractUniqueCurves keeps against upperCurves come out through blendedItems, each marked
        /// as a conflict.
        /// </summary>
        private List<Curve> BlendConsecutiveCurves(List<Curve> curves, List<Curve> upperCurves, out List<CurveItem> blendedItems)
        {
            List<Curve> blendedCurves = new List<Curve>();
            double overlap = 0.2;
            List<Curve> corrected = new List<Curve>();
            List<Curve> joinedCurves = SortAndOrientCurves(curves);
            double minimumDistance = 100;

            if (joinedCurves.Count > 1)
            {
                for (int i = 0; i < joinedCurves.Count - 1; i++)
                {
                    Curve curveA = joinedCurves[i];
                    Curve curveB = joinedCurves[i + 1];

                    Point3d point = curveA.PointAtStart;
                    // Skips the pair unless A's start is near B's end or A's end is near B's
                    // start.
                    if (!(point.DistanceTo(curveB.PointAtEnd) < minimumDistance))
                    {
                        point = curveA.PointAtEnd;
                        if (!(point.DistanceTo(curveB.PointAtStart) < minimumDistance))
                        {
                            continue;
                        }
                    }

                    // When A's start is near B's end, A is cut at 20% and B at 80%; otherwise the
                    // other way round. This drops the short span at the joining ends. For example,
                    // on a curve of length 10, a cut at 0.2 keeps the 8-long part.
                    point = curveA.PointAtStart;
                    if (point.DistanceTo(curveB.PointAtEnd) < minimumDistance)
                    {
                        curveA = SplitKeepLonger(curveA, overlap);
                        curveB = SplitKeepLonger(curveB, 1d - overlap);
                    }
                    else
                    {
                        curveA = SplitKeepLonger(curveA, 1d - overlap);
                        curveB = SplitKeepLonger(curveB, overlap);
                    }

                    Curve curveC = Curve.CreateBlendCurve(curveA, curveA.Domain[1], false, BlendContinuity.Tangency, curveB, curveB.Domain[0], true, BlendContinuity.Tangency);
                    blendedCurves.Add(curveA);
                    blendedCurves.Add(curveB);
                    blendedCurves.Add(curveC);
                }
            }

            List<Curve> resultCurves = CurveHelpers.ExtractUniqueCurves(blendedCurves, upperCurves);

            blendedItems = new List<CurveItem>();
            for (int i = 0; i < resultCurves.Count; i++)
            {
                CurveItem item = new CurveItem(resultCurves[i]);
                item.IsConflict = true;
                blendedItems.Add(item);
            }

            return corrected;
        }

        /// <summary>
        /// Splits at the given fraction of arc length and returns the longer piece. It returns null
        /// when the split does not produce more than one piece.
        /// </summary>
        private static Curve SplitKeepLonger(Curve curve, double ratio)
        {
            Curve result = null;
            curve.NormalizedLengthParameter(ratio, out double t);
            Curve[] pieces = curve.Split(t);
            if (pieces.Length > 1)
            {
                List<Curve> sorted = new List<Curve>(pieces);
                sorted.Sort((p1, p2) => p2.GetLength().CompareTo(p1.GetLength()));
                result = sorted[0];
            }
            return result;
        }

        /// <summary>
        /// Sorts copies by midpoint using Point3d ordering (X, then Y, then Z). It reverses any
        /// curve that runs toward smaller X so that all run left to right, then returns duplicates.
        /// The reversal happens on the caller's curve objects before they are duplicated.
        /// </summary>
        private List<Curve> SortAndOrientCurves(List<Curve> curves)
        {
            List<Curve> sorted = new List<Curve>(curves);
            List<Curve> result = new List<Curve>();
            sorted.Sort((p1, p2) => p1.PointAtNormalizedLength(0.5).CompareTo(p2.PointAtNormalizedLength(0.5)));
            foreach (Curve curve in sorted)
            {
                if (curve.PointAtStart.X > curve.PointAtEnd.X)
                {
                    curve.Reverse();
                }
                result.Add(curve.DuplicateCurve());
            }
            return result;
        }

        /// <summary>
        /// Flattens the outlines of all pieces, in the current piece order.
        /// </summary>
        public List<Curve> CollectAllCurves()
        {
            List<Curve> result = new List<Curve>();
            for (int i = 0; i < GetPieces().Count; i++)
            {
                for (int j = 0; j < GetPieces()[i].Outline.Count; j++)
                {
                    result.Add(GetPieces()[i].Outline[j]);
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps each source brep as a piece. For each extra curve it flattens a fresh duplicate to
        /// Z = 0, pulls it onto the first face of every piece, and sums the pulled lengths per
        /// piece. All pulled fragments, from every piece, are then joined into the outline of the
        /// piece with the largest sum.
        /// </summary>
        private void CreatePieces()
        {
            for (int i = 0; i < GetSourceBreps().Count; i++)
            {
                BrepProfile parcel = new BrepProfile(GetSourceBreps()[i]);
                GetPieces().Add(parcel);
            }

            for (int i = 0; i < GetResults().Count; i++)
            {
                List<double> distances = new List<double>();
                List<Curve> edgesOnZero = new List<Curve>();

                Curve[] pulledCurves = null;
                for (int j = 0; j < GetPieces().Count; j++)
                {
                    Curve projectedCurve = GetResults()[i].DuplicateCurve();
                    Transform horizontalTransform = Transform.PlanarProjection(Plane.WorldXY);
                    projectedCurve.Transform(horizontalTransform);

                    pulledCurves = projectedCurve.PullToBrepFace(GetPieces()[j].Body().Faces[0], 1.0);

                    double totalLength = 0;
                    if (pulledCurves.Length != 0)
                    {
                        foreach (var pulled in pulledCurves)
                        {
                            totalLength += pulled.ToNurbsCurve().GetLength();
                            edgesOnZero.Add(pulled);
                        }
                    }
                    distances.Add(totalLength);
                }

                // Example: sums [0, 12.5, 3] select piece 1. The strict > keeps the first piece on
                // a tie, and all-zero sums leave piece 0 selected.
                double maxLength = 0;
                int maxIndex = 0;

                for (int j = 0; j < distances.Count; j++)
                {
                    if (distances[j] > maxLength)
                    {
                        maxLength = distances[j];
                        maxIndex = j;
                    }
                }

                foreach (var joinedCurve in Curve.JoinCurves(edgesOnZero))
                {
                    GetPieces()[maxIndex].Outline.Add(joinedCurve);
                }
            }
        }

        /// <summary>
        /// Sorts the pieces by their own comparison and stores the bounding-box centre of the first
        /// one as the layout centroid. It needs at least one piece, and it always returns true.
        /// </summary>
        private bool SetCentroidFromFirstPiece()
        {
            GetPieces().Sort();
            SetCentroid(GetPieces()[0].Body().GetBoundingBox(true).PointAt(0.5, 0.5, 0.5));
            return true;
        }

        /// <summary>
        /// With fewer than two pieces, nothing is aligned. Otherwise it works out one pose sample
        /// for each neighbouring pair (piece i against piece i - 1), all before any piece moves,
        /// and hands them to TranslateSites.
        /// </summary>
        private bool AlignPieces()
        {
            if (GetPieces().Count < 2)
            {
                return false;
            }

            StartPoints = new List<Point3d>();
            EndPoints = new List<Point3d>();
            List<PoseSample> siteMoveXY = new List<PoseSample>();

            for (int i = 1; i < GetPieces().Count; i++)
            {
                siteMoveXY.Add(ComputePose(GetPieces()[i].VertexPoints, GetPieces()[i - 1].VertexPoints)); // find move
            }

            TranslateSites(siteMoveXY);

            return true;
        }

        /// <summary>
        /// Moves everything the layout owns by (first, second) in plan: pieces, joined breps,
        /// panels and extra curves. _panels has no initializer, so the null check covers a layout
        /// whose panels were never set.
        /// </summary>
        public void TranslateAll(double first, double second)
        {
            for (int i = 0; i < GetPieces().Count; i++)
            {
                GetPieces()[i].Translate(first, second);
            }

            for (int i = 0; i < JoinedBreps.Count; i++)
            {
                JoinedBreps[i].Translate(first, second, 0);
            }

            if (GetPanels() != null)
            {
                for (int i = 0; i < GetPanels().Count; i++)
                {
                    GetPanels()[i].Move(first, second);
                }
            }

            if (GetExtras() != null)
            {
                foreach (Curve crv in GetExtras())
                {
                    crv.Translate(first, second, 0);
                }
            }
        }

        /// <summary>
        /// Needs at least one joined brep. It overwrites the anchor with that brep's bounding-box
        /// centre.
        /// </summary>
        public Point3d ComputeCentroid()
        {
            this.SetAnchor(this.JoinedBreps[0].GetBoundingBox(true).PointAt(0.5, 0.5, 0.5));
            return this.GetAnchor();
        }

        /// <summary>
        /// Builds every vertex pair between the two pieces. With more than two pairs, the chosen
        /// max and min segments decide the pose. With two or fewer, the sample gets IsValid = true,
        /// which TranslateSites treats as needing no move.
        /// </summary>
        private PoseSample ComputePose(List<Point3d> site1, List<Point3d> site2)
        {
            PoseSample newline = new PoseSample();
            var crosses = BuildSegments(site1, site2);
            if (crosses.Count > 2)
            {
                EdgeSegment max, min;
                GetMaxAndMinCrossPoints(crosses, out max, out min);

                newline = ComputePose(max, min);
            }
            else
            {
                newline.IsValid = true;
            }

            return newline;
        }

        /// <summary>
        /// Replaces the extras with one line for each neighbouring pair of pieces, drawn from the
        /// start of the max segment to the start of the min segment. Each pair must yield at least
        /// two segments, because the selection falls back to indices 0 and 1.
        /// </summary>
        private void CreateConnectingLines()
        {
            SetExtras(new List<Curve>());
            if (GetPieces().Count >= 2)
            {
                for (int i = 1; i < GetPieces().Count; i++)
                {
                    List<EdgeSegment> crosses = BuildSegments(GetPieces()[i].VertexPoints, GetPieces()[i - 1].VertexPoints);
                    EdgeSegment max, min;
                    GetMaxAndMinCrossPoints(crosses, out max, out min);
                    LineCurve line = new LineCurve(max.StartPoint(), min.StartPoint());
                    GetExtras().Add(line);
                }
            }
        }

        /// <summary>
        /// Pairs every vertex of site1 with every vertex of site2 and gives each segment the source
        /// curves. For example, 4 and 5 vertices give 20 segments.
        /// </summary>
        private List<EdgeSegment> BuildSegments(List<Point3d> site1, List<Point3d> site2)
        {
            List<EdgeSegment> segments = new List<EdgeSegment>();
            for (int i = 0; i < site1.Count; i++)
            {
                for (int j = 0; j < site2.Count; j++)
                {
                    EdgeSegment segment = new EdgeSegment(site1[i], site2[j], GetSourceCurves());
                    segments.Add(segment);
                }
            }
            return segments;
        }

        /// <summary>
        /// After sorting, the first connected segment starting within 40 of the first sorted
        /// segment's start becomes the first choice. A later connected segment starting within 40
        /// of the second sorted segment's start becomes the second choice. Unfilled choices fall
        /// back to indices 0 and 1. Of the two, the one whose start has the larger Y is max; on
        /// equal Y, the second choice is max.
        /// </summary>
        private void GetMaxAndMinCrossPoints(List<EdgeSegment> crosses, out EdgeSegment max, out EdgeSegment min)
        {
            crosses.Sort();
            int firstIndex = -1;
            int secondIndex = -1;
            for (int i = 0; i < crosses.Count; i++)
            {
                if (crosses[i].IsConnected)
                {
                    if (firstIndex == -1)
                    {
                        if (crosses[i].StartPoint().DistanceTo(crosses[0].StartPoint()) < 40d)
                        {
                            firstIndex = i;
                        }
                    }
                    else if (secondIndex == -1)
                    {
                        if (crosses[i].StartPoint().DistanceTo(crosses[1].StartPoint()) < 40d)
                        {
                            secondIndex = i;
                        }
                    }
                }
            }

            if (firstIndex == -1)
            {
                firstIndex = 0;
            }
            if (secondIndex == -1)
            {
                secondIndex = 1;
            }

            if (crosses[firstIndex].StartPoint().Y > crosses[secondIndex].StartPoint().Y)
            {
                max = crosses[firstIndex];
                min = crosses[secondIndex];
                return;
            }
            max = crosses[secondIndex];
            min = crosses[firstIndex];
        }

        /// <summary>
        /// When both segments are shorter than half the document tolerance, the pieces already
        /// touch and the sample is marked IsValid so no move is made. For example, with tolerance
        /// 0.01, both must be under 0.005.
        /// </summary>
        private PoseSample ComputePose(EdgeSegment max, EdgeSegment min)
        {
            PoseSample move = new PoseSample();
            if (max.Length < GetTolerance() / 2d && min.Length < GetTolerance() / 2d)
            {
                move.IsValid = true;
                return move;
            }

            // Translation moves min's end onto min's start, Center is the rotation centre, and
            // Angle turns the end-side span onto the start-side span.
            move.Translation = min.StartPoint() - min.EndPoint();
            Vector3d startVector = max.StartPoint() - min.StartPoint();
            Vector3d endVector = max.EndPoint() - min.EndPoint();
            // The angle is in radians, measured in plan only, from endVector to startVector.
            move.Angle = AngleBetweenVectors(endVector, startVector);
            move.Center = min.EndPoint();
            return move;
        }

        /// <summary>
        /// Works only when there is one sample per neighbouring pair. For each sample that needs a
        /// move, pieces 0 through i are rotated about its centre and then translated. Moves add up:
        /// with three pieces needing both samples, piece 0 gets sample 0 and then sample 1, piece 1
        /// gets sample 1 only, and piece 2 stays put.
        /// </summary>
        private bool TranslateSites(List<PoseSample> siteMoveXY)
        {
            if (siteMoveXY.Count + 1 == GetPieces().Count)
            {
                for (int i = 0; i < siteMoveXY.Count; i++)
                {
                    if (!siteMoveXY[i].IsValid)
                    {
                        for (int j = 0; j <= i; j++)
                        {
                            // Rotation comes before translation because Center was measured at the
                            // pieces' positions before the move.
                            GetPieces()[j].Rotate(siteMoveXY[i].Angle, siteMoveXY[i].Center);
                            GetPieces()[j].Translate(siteMoveXY[i].Translation.X, siteMoveXY[i].Translation.Y);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins all piece bodies with a join tolerance of 10. Pieces that do not meet within that
        /// distance stay as separate breps in JoinedBreps.
        /// </summary>
        private void JoinPieces()
        {
            JoinedBreps = new List<Brep>();
            List<Brep> mergedBreps = new List<Brep>();
            for (int i = 0; i < GetPieces().Count; i++)
            {
                mergedBreps.Add(GetPieces()[i].Body());
            }

            var mergedBrepsResult = Brep.JoinBreps(mergedBreps, 10);
            foreach (Brep mergedBrep in mergedBrepsResult)
            {
                this.JoinedBreps.Add(mergedBrep);
            }

            // Anchor and Area are set only when the join yields a single brep;
            // otherwise they keep earlier values.
            if (this.JoinedBreps.Count == 1)
            {
                this.SetAnchor(this.JoinedBreps[0].GetBoundingBox(true).PointAt(0.5, 0.5, 0.5));
                this.SetArea(this.JoinedBreps[0].GetArea());
            }
        }

        /// <summary>
        /// Returns the outer naked edges, holes excluded, only when the pieces joined into a single
        /// brep; otherwise it returns an empty list.
        /// </summary>
        private List<Curve> GetBuildingLowerCurves()
        {
            List<Curve> buildingLowerCurves = new List<Curve>();
            Curve[] nakedEdges = null;
            if (this.JoinedBreps.Count == 1)
            {
                nakedEdges = this.JoinedBreps[0].DuplicateNakedEdgeCurves(true, false);
            }

            if (nakedEdges == null)
            {
                return buildingLowerCurves;
            }

            foreach (Curve edge in nakedEdges)
            {
                buildingLowerCurves.Add(edge);
            }

            return buildingLowerCurves;
        }

        /// <summary>
        /// Sets the end flags, sends the outermost site lower curves to the rails, and joins the
        /// rest at 0.1. When either flag is set, only the joined curves that ExtractUniqueCurves
        /// keeps against the outer vertex points are returned.
        /// </summary>
        private List<Curve> AdjustSiteLowerCurve()
        {
            SetEndFlags();
            List<Curve> lowerCurves = AdjustAllSiteLowerCurves();
            List<Curve> adjustedCurves = new List<Curve>();

            Curve[] joinedCurves = Curve.JoinCurves(lowerCurves, 0.1);

            if (this.GetHasEnd() || this.GetHasStart())
            {
                List<Point3d> outerPoints = GetOuterPoints();
                List<Curve> outerCurves = new List<Curve>();
                outerCurves = CurveHelpers.ExtractUniqueCurves(new List<Curve>(joinedCurves), outerPoints);
                adjustedCurves.AddRange(outerCurves);
            }
            else
            {
                adjustedCurves.AddRange(joinedCurves);
            }

            return adjustedCurves;
        }

        /// <summary>
        /// A first piece with fewer than four vertices sets HasEnd, and a last piece with fewer
        /// than four sets HasStart; a triangle, for example, sets its flag. Both flags are cleared
        /// first. The piece list must not be empty.
        /// </summary>
        private void SetEndFlags()
        {
            this.SetHasStart(false);
            this.SetHasEnd(false);
            if (GetPieces()[0].VertexPoints.Count < 4)
            {
                this.SetHasEnd(true);
            }
            if (GetPieces()[GetPieces().Count - 1].VertexPoints.Count < 4)
            {
                this.SetHasStart(true);
            }
        }

        /// <summary>
        /// The leftmost curve goes to the rails unless HasEnd is set, and the rightmost unless
        /// HasStart is set. With one curve, both indices are 0. The rails list is added to, not
        /// reset, and every other curve is returned.
        /// </summary>
        private List<Curve> AdjustAllSiteLowerCurves()
        {
            List<Curve> remainingCurves = new List<Curve>();

            int leftIndex = 0, rightIndex = 0;
            getLeftRightIndexOfTheCurves(ref leftIndex, ref rightIndex);

            for (int j = 0; j < _siteLowerCurves.Count; j++)
            {
                // && binds tighter than ||, so each index is tested only with its own flag.
                if (j == leftIndex && !this.GetHasEnd() || j == rightIndex && !this.GetHasStart())
                {
                    GetRails().Add(_siteLowerCurves[j]);// if it's first or last index, add to curve info
                }
                else
                {
                    remainingCurves.Add(_siteLowerCurves[j]);
                }
            }

            return remainingCurves;
        }

        /// <summary>
        /// Finds the entries with the smallest and largest bounding-box centre X. For example,
        /// centres 3, -1, 7 give left = 1 and right = 2. Strict comparisons keep the earlier index
        /// on ties, and an empty list leaves both indices as passed in.
        /// </summary>
        private void getLeftRightIndexOfTheCurves(ref int leftIndex, ref int rightIndex)
        {
            double minX = 0.0, maxX = 0.0;

            for (int i = 0; i < _siteLowerCurves.Count; i++)
            {
                Curve joinedCurve = _siteLowerCurves[i];
                BoundingBox boundingBox = joinedCurve.GetBoundingBox(false);
                Point3d centroid = boundingBox.PointAt(0.5, 0.5, 0.5);

                if (i == 0)
                {
                    rightIndex = i;
                    leftIndex = i;
                    minX = centroid.X;
                    maxX = minX;
                }
                else
                {
                    if (centroid.X > maxX)
                    {
                        maxX = centroid.X;
                        rightIndex = i;
                    }
                    if (centroid.X < minX)
                    {
                        minX = centroid.X;
                        leftIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the leftmost vertex of the first piece when HasEnd is set, then the rightmost
        /// vertex of the last piece when HasStart is set. A piece with no vertices yields the
        /// origin.
        /// </summary>
        private List<Point3d> GetOuterPoints()
        {
            List<Point3d> results = new List<Point3d>();

            if (this.GetHasEnd())
            {
                Point3d leftmostPoint = new Point3d();
                double minX = Double.MaxValue;

                for (int i = 0; i < GetPieces()[0].VertexPoints.Count; i++)
                {
                    if (GetPieces()[0].VertexPoints[i].X < minX)
                    {
                        minX = GetPieces()[0].VertexPoints[i].X;
                        leftmostPoint = GetPieces()[0].VertexPoints[i];
                    }
                }

                results.Add(leftmostPoint);
            }

            if (this.GetHasStart())
            {
                Point3d rightmostPoint = new Point3d();
                double maxX = double.MinValue;

                for (int i = 0; i < GetPieces()[GetPieces().Count - 1].VertexPoints.Count; i++)
                {
                    if (GetPieces()[GetPieces().Count - 1].VertexPoints[i].X > maxX)
                    {
                        maxX = GetPieces()[GetPieces().Count - 1].VertexPoints[i].X;
                        rightmostPoint = GetPieces()[GetPieces().Count - 1].VertexPoints[i];
                    }
                }

                results.Add(rightmostPoint);
            }

            return results;
        }

        /// <summary>
        /// Gives each found object a colour that comes from the object itself and records its id.
        /// It returns false as soon as an id has no object, keeping breps and ids added before that
        /// point. A malformed id or non-brep geometry throws inside the try, and that entry is
        /// skipped. Earlier source breps are not cleared.
        /// </summary>
        private bool LoadBreps(List<string> surfaceIds, Color c)
        {
            RhinoDoc d = RhinoDoc.ActiveDoc;
            ObjectAttributes attributes = new ObjectAttributes();
            this.SetObjectIds(new List<Guid>());
            attributes.ObjectColor = c;
            attributes.ColorSource = ObjectColorSource.ColorFromObject;
            attributes.WireDensity = -1;

            for (int i = 0; i < surfaceIds.Count; i++)
            {
                Brep buildings = null;
                bool none = false;
                try
                {
                    if (d.Objects.FindId(Guid.Parse(surfaceIds[i])) == null)
                    {
                        return false;
                    }
                    // The cast comes before ModifyAttributes, so an object whose geometry is not a
                    // Brep is neither recolored nor recorded.
                    buildings = (Brep)d.Objects.FindId(Guid.Parse(surfaceIds[i])).Geometry;
                    d.Objects.ModifyAttributes(Guid.Parse(surfaceIds[i]), attributes, true);
                    this.GetObjectIds().Add(Guid.Parse(surfaceIds[i]));
                }
                catch
                {
                    none = true;
                }

                if (none == false)
                {
                    GetSourceBreps().Add(buildings);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads every entry under a document string section named from StringTable, parses each
        /// value as an object id, and appends that object's curve to the guides. Any failure (bad
        /// id, missing object or non-curve geometry) stops the loop and returns false, keeping the
        /// guides added before it.
        /// </summary>
        private bool LoadGuides()
        {
            RhinoDoc d = RhinoDoc.ActiveDoc;
            string s = StringTable.GetCachedString019();
            try
            {
                string[] t = d.Strings.GetEntryNames(s);
                List<string> ids = new List<string>();
                for (int i = 0; i < t.Length; i++)
                {
                    string id = d.Strings.GetValue(s, t[i]);

                    this.GetGuides().Add((Curve)d.Objects.FindId(Guid.Parse(id)).Geometry);
                    ids.Add(id);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // util
        private double AngleBetweenVectors(Vector3d vectorA1, Vector3d vectorB)
        {
            Vector3d vectorA = new Vector3d(vectorA1);
            Vector3d vectorBCopy = new Vector3d(vectorB);

            // Normalize both vectors
            vectorA.Unitize();
            vectorBCopy.Unitize();

            // Calculate the angle between the two vectors
            double angleForA = Math.Atan2(vectorA.Y, vectorA.X);
            return Math.Atan2(vectorBCopy.Y, vectorBCopy.X) - angleForA;
        }
    }
}
