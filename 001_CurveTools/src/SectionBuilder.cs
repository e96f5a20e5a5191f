/*
 * Collects curves whose object ids are stored in the active document's string table, hides most of
 * them, and uses them to split a set of breps into side-by-side sections, then draws divider
 * curves across those sections. Load must run before BuildSections, because the primary curves it
 * loads are the X boundaries that BuildSections groups breps by. BuildSections turns each brep
 * group into a PieceAssembler and computes dividers for the positive distances that have a
 * matching piece. It places the dividers on a pink layer and appends them to ExtraCurves and
 * ResultCurves. Each loader catches its own exceptions, so a bad entry leaves that list partly
 * filled instead of failing the call.
 */
using App.Resources;
using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.UI;

namespace CurveTools
{
    public class SectionBuilder
    {
        public List<Curve> PrimaryCurves { get; set; } = new List<Curve>();
        public List<Curve> SecondaryCurves { get; set; } = new List<Curve>();
        /// <summary>
        /// Filled only by appending the primary and then the secondary curves; this class never
        /// clears it, so each Load call adds them again.
        /// </summary>
        public List<Curve> AllCurves { get; set; } = new List<Curve>();
        /// <summary>
        /// Holds the raw curves, not their ValuedCurve wrappers, whose user string matches the
        /// marker; like AllCurves it is appended to and never cleared here.
        /// </summary>
        public List<Curve> MarkedCurves { get; set; } = new List<Curve>();
        public List<Curve> TertiaryCurves { get; set; } = new List<Curve>();
        /// <summary>
        /// Receives the loaded extra curves and later every divider from BuildSections; neither
        /// path clears it first.
        /// </summary>
        public List<Curve> ExtraCurves { get; set; } = new List<Curve>();
        public List<ValuedCurve> ValuedCurves { get; set; } = new List<ValuedCurve>();
        public List<double> Weights { get; set; } = new List<double>();
        /// <summary>
        /// Only this assembly can replace the list; BuildSections appends to it, so dividers from
        /// repeated calls accumulate.
        /// </summary>
        public List<Curve> ResultCurves { get; internal set; } = new List<Curve>();

        public SectionBuilder(List<double> weights)
        {
            // The list is copied, so later edits to the caller's list do not change Weights; a
            // null argument throws here.
            this.Weights = new List<double>(weights);
        }

        public void Load()
        {
            var doc = RhinoDoc.ActiveDoc;
            LoadExtraCurves(doc);
            LoadValuedCurves(doc);
            LoadTertiaryCurves(doc);
            // AllCurves receives the primary and secondary curves only when both of their loops
            // finish without an exception.
            LoadPrimaryAndSecondaryCurves(doc);
        }

        void LoadPrimaryAndSecondaryCurves(RhinoDoc doc)
        {
            // An object that is no longer in the document, or geometry that is not a curve, is
            // skipped. An id that fails to parse ends this loader silently; entries read before
            // it are kept.
            try
            {
                var docId = StringTable.GetCachedString021();
                string[] strArray = doc.Strings.GetEntryNames(docId);
                this.PrimaryCurves = new List<Curve>();
                for (int j = 0; j < strArray.Length; j++)
                {
                    string id = doc.Strings.GetValue(docId, strArray[j]);
                    // The object is hidden before its geometry is checked, so it stops being
                    // displayed even when it turns out not to be a curve.
                    doc.Objects.Hide(Guid.Parse(id), true);
                    if (doc.Objects.FindId(Guid.Parse(id))?.Geometry is Curve primary)
                    {
                        PrimaryCurves.Add(primary);
                    }
                }

                docId = StringTable.GetCachedString023();
                strArray = doc.Strings.GetEntryNames(docId);
                // A failure in the primary loop jumps past this block, leaving SecondaryCurves as
                // it was and AllCurves unchanged.
                this.SecondaryCurves = new List<Curve>();
                for (int j = 0; j < strArray.Length; j++)
                {
                    string id = doc.Strings.GetValue(docId, strArray[j]);
                    doc.Objects.Hide(Guid.Parse(id), true);
                    if (doc.Objects.FindId(Guid.Parse(id))?.Geometry is Curve secondary)
                    {
                        SecondaryCurves.Add(secondary);
                    }
                }
                AllCurves.AddRange(PrimaryCurves);
                AllCurves.AddRange(SecondaryCurves);
            }
            catch (Exception)
            {
            }
        }

        void LoadTertiaryCurves(RhinoDoc doc)
        {
            try
            {
                var docId = StringTable.GetCachedString027();
                string[] strArray = doc.Strings.GetEntryNames(docId);
                this.TertiaryCurves = new List<Curve>();
                for (int j = 0; j < strArray.Length; j++)
                {
                    string id = doc.Strings.GetValue(docId, strArray[j]);
                    doc.Objects.Hide(Guid.Parse(id), true);
                    // Unlike the primary loader, a missing object or non-curve geometry throws
                    // here; the catch then ends the loop and keeps the curves added before it.
                    this.TertiaryCurves.Add((Curve)(doc.Objects.FindId(Guid.Parse(id)).Geometry));
                }
            }
            catch (Exception)
            {
            }
        }

        void LoadValuedCurves(RhinoDoc doc)
        {
            try
            {
                // Each entry needs a numeric offset stored in a curve user string. An object that
                // is gone or not a curve, or a curve with a missing or non-numeric value, is skipped.
                var docId = StringTable.GetCachedString380();

                string[] strArray = doc.Strings.GetEntryNames(docId);
                this.ValuedCurves = new List<ValuedCurve>();
                for (int j = 0; j < strArray.Length; j++)
                {
                    string id = doc.Strings.GetValue(docId, strArray[j]);
                    doc.Objects.Hide(Guid.Parse(id), true);
                    Curve curve = doc.Objects.FindId(Guid.Parse(id))?.Geometry as Curve;
                    if (curve == null || !Double.TryParse(curve.GetUserString(StringTable.GetCachedString472()), out double value))
                    {
                        continue;
                    }
                    // A kept entry is flagged as paired and given the parsed number through Offset
                    // before it is stored.
                    var item = new ValuedCurve(curve);
                    item.IsPaired = true;
                    item.Offset(value);
                    ValuedCurves.Add(item);
                    // This check runs only after the value parsed, so every marked curve also has
                    // an entry in ValuedCurves.
                    if (curve.GetUserString(StringTable.GetCachedString473()) == StringTable.GetCachedString474())
                    { MarkedCurves.Add(curve); }

                }
            }
            catch (Exception)
            {
            }
        }

        void LoadExtraCurves(RhinoDoc doc)
        {
            // This loader neither hides the objects nor resets ExtraCurves, so entries are
            // appended to whatever the list already holds.
            var docId = StringTable.GetCachedString019();
            try
            {
                string[] strArray = doc.Strings.GetEntryNames(docId);
                for (int j = 0; j < strArray.Length; j++)
                {
                    string id = doc.Strings.GetValue(docId, strArray[j]);
                    ExtraCurves.Add((Curve)(doc.Objects.FindId(Guid.Parse(id)).Geometry));
                }
            }
            catch (Exception)
            {
            }
        }

        internal void BuildSections(List<double> distances)
        {
            var doc = RhinoDoc.ActiveDoc;
            List<PieceAssembler> pieces = new List<PieceAssembler>();

            // With no primary curves loaded, every brep that still exists lands in a single group
            // and becomes one piece.
            var brepIds = CurveHelpers.LoadGuidsFromDocument(StringTable.GetCachedString017(), doc);
            // Grouping sorts PrimaryCurves and SecondaryCurves in place, so they keep that order
            // after this call.
            foreach (var group in GroupBrepsBySection(brepIds, PrimaryCurves, SecondaryCurves, doc))
            {
                var piece = CreatePiece(group);
                pieces.Add(piece);

            }

            var dividers = CreateDividerCurves(distances, pieces);
            // The dividers are handed to CurveHelpers.AddToLayer in pink before they are recorded
            // in the two lists.
            CurveHelpers.AddToLayer(Color.Pink, StringTable.GetCachedString475(), StringTable.GetCachedString476(), dividers, StringTable.GetCachedString279(), -1);


            ExtraCurves.AddRange(dividers);

            ResultCurves.AddRange(dividers);
        }

        PieceAssembler CreatePiece(List<string> ids)
        {
            // The assembler is set up in a fixed sequence: offset 0, then the brep ids with an
            // empty color, then Build. CreateDividerCurves then reads its joined breps, boundary
            // and inner curves and sub-pieces.
            PieceAssembler piece = new PieceAssembler(this);
            piece.PrimaryOffset(0.0);
            piece.LoadAll(ids, default(Color));
            piece.Build();
            return piece;
        }

        //group the brep ids by the section they lie in
        List<List<string>> GroupBrepsBySection(List<Guid> brepIds, List<Curve> curves, List<Curve> secondaryCurves, RhinoDoc doc)
        {
            List<List<string>> groups = new List<List<string>>();

            // The sort key is the X of each curve's point at half its length.
            curves.Sort((a, b) => a.PointAtNormalizedLength(0.5).X.CompareTo(b.PointAtNormalizedLength(0.5).X));
            secondaryCurves.Sort((a, b) => a.PointAtNormalizedLength(0.5).X.CompareTo(b.PointAtNormalizedLength(0.5).X));

            // curveMidX uses the same key in the same ascending order, so curveMidX[i] belongs to
            // curves[i].
            var curveMidX = curves.Select(a => a.PointAtNormalizedLength(0.5).X).OrderBy(a => a).ToList();

            //one extra list for the breps right of the last curve
            for (int i = 0; i < curves.Count + 1; i++)
            {
                groups.Add(new List<string>());
            }

            if (groups.Count - 1 == curveMidX.Count)
            {
                List<Guid> assigned = new List<Guid>();

                // Curves are visited left to right, so a brep that lies left of several curves is
                // claimed by the leftmost one that passes both tests. Example: curve midpoints at
                // X 10 and 20 put centroids at 5, 15 and 25 into group 0, group 1 and the last
                // group, as long as each centroid is also left of the closest point on its curve.
                for (int i = 0; i < groups.Count - 1; i++)
                {
                    var limitX = curveMidX[i];
                    foreach (var id in brepIds)
                    {
                        var brep = doc.Objects.FindId(id)?.Geometry as Brep;
                        if (brep != null)
                        {
                            var centroid = AreaMassProperties.Compute(brep).Centroid;

                            double centroidX = centroid.X;


                            if (centroidX < limitX)
                            {

                                curves[i].ClosestPoint(centroid, out double t);
                                Point3d closest = curves[i].PointAt(t);

                                // The midpoint test is only a filter. The brep is taken only when
                                // its centroid is also left of the closest point on the curve, so
                                // a slanted curve is judged where it passes the brep. A centroid
                                // that fails here is tried again against the next curve.
                                if (centroidX < closest.X)
                                {

                                    // The same id can enter assigned more than once, but only the
                                    // first hit adds it to a group.
                                    if (!assigned.Contains(id))
                                    {
                                        groups[i].Add(id.ToString());
                                    }
                                    assigned.Add(id);

                                }

                            }
                        }
                    }
                }

                // Breps that are not left of any curve go to the last group, the section right of
                // the last curve; ids whose objects are gone are dropped.
                for (int j = 0; j < brepIds.Count; j++)
                {
                    if (!assigned.Contains(brepIds[j]))
                    {
                        if (doc.Objects.FindId(brepIds[j]) != null)
                        {
                            groups[groups.Count - 1].Add(brepIds[j].ToString());
                        }
                    }
                }
            }
            // Empty sections are removed, so a group's index need not match its curve's index, and
            // the result may be empty.
            groups = groups.Where(a => a.Count > 0).ToList();
            return groups;
        }

        /// <summary>
        /// Checks every edge and keeps the strictly nearest point, so a tie goes to the earlier
        /// edge; a brep with no edges returns e unchanged.
        /// </summary>
        Point3d ClosestEdgePoint(Point3d e, Brep f)
        {
            //closest point on the brep edges
            double mindist = double.MaxValue;

            Point3d minPt = e;

            foreach (var edge in f.Edges)
            {
                double t;
                edge.ClosestPoint(e, out t);
                Point3d pt = edge.PointAt(t);

                double dist = e.DistanceTo(pt);
                if (dist < mindist)
                {
                    mindist = dist;
                    minPt = pt; // Update the closest point
                }
            }
            return minPt;
        }

        //divider curve creation
        List<Curve> CreateDividerCurves(List<double> distances, List<PieceAssembler> pieces)
        {
            var dividers = new List<Curve>();

            // Works on a copy so that sorting leaves the caller's list in its order.
            List<PieceAssembler> sortedlist = new List<PieceAssembler>();
            for (int i = 0; i < pieces.Count; i++)
            {
                sortedlist.Add(pieces[i]);
            }

            // Pieces are ordered by the bounding-box center X of their first joined brep, largest
            // first, so index 0 is the rightmost piece.
            sortedlist.Sort((a, b) => b.JoinedBreps[0].GetBoundingBox(true).Center.X.CompareTo(a.JoinedBreps[0].GetBoundingBox(true).Center.X));

            int count = Math.Min(distances.Count, sortedlist.Count); // Ensure count is within the bounds of both lists
            for (int i = 0; i < count; i++)
            {
                double dist = distances[i];
                if (dist > 0)
                {
                    // Distance i goes to the piece at i + 1, the neighbour left of piece i.
                    // Example: with three pieces and distances 2, 0 and 4, piece 1 gets length 2,
                    // the 0 is skipped, and 4 has no piece 3, so the rightmost piece never gets a
                    // divider.
                    var j = i + 1;
                    if (j < sortedlist.Count)
                    {
                        var piece = sortedlist[j];

                        Point3d boundaryPoint = Point3d.Unset;
                        Curve boundaryCrv = null;
                        // The boundary curve is picked by i and the inner curve by j within this
                        // piece's own lists. Each side uses its endpoint with the higher Y, and a
                        // side whose index is out of range stays unset.
                        if (i < piece.BoundaryCurves().Count)
                        {
                            boundaryCrv = piece.BoundaryCurves()[i];
                            boundaryPoint = boundaryCrv.PointAtStart.Y > boundaryCrv.PointAtEnd.Y ? boundaryCrv.PointAtStart : boundaryCrv.PointAtEnd;
                        }

                        Curve currentCrv = null;
                        Point3d topleft = Point3d.Unset;
                        if (j < piece.InnerCurves().Count)
                        {
                            //next contour 
                            currentCrv = piece.InnerCurves()[j];
                            topleft = currentCrv.PointAtStart.Y > currentCrv.PointAtEnd.Y ? currentCrv.PointAtStart : currentCrv.PointAtEnd;
                        }
                        Point3d position;
                        // The start is the midpoint of the two top endpoints, or whichever one
                        // exists; with neither, this distance makes no divider.
                        if (boundaryPoint != Point3d.Unset && topleft != Point3d.Unset)
                        {
                            position = (boundaryPoint + topleft) / 2;
                        }
                        else if (boundaryPoint != Point3d.Unset)
                        {
                            position = boundaryPoint;
                        }
                        else if (topleft != Point3d.Unset)
                        {
                            position = topleft;
                        }
                        else
                        {
                            continue;
                        }

                        if (piece.JoinedBreps.Count > 0)
                        {

                            // The start is snapped to the nearest point on any edge of the piece's
                            // first joined brep.
                            position = ClosestEdgePoint(position, piece.JoinedBreps[0]);
                        }

                        // A curve that is missing gives a zero vector, so the direction comes from
                        // the other one alone.
                        var boundaryHigh = boundaryCrv != null ? boundaryCrv.PointAtEnd : position;
                        var boundaryLow = boundaryCrv != null ? boundaryCrv.PointAtStart : position;

                        //order endpoints so the higher Y point comes first
                        if (boundaryHigh.Y < boundaryLow.Y)
                        {
                            // The swap only happens when boundaryCrv exists, because a missing
                            // curve leaves both points at position with equal Y.
                            boundaryHigh = boundaryCrv.PointAtStart;
                            boundaryLow = boundaryCrv.PointAtEnd;
                        }

                        var innerHigh = currentCrv != null ? currentCrv.PointAtEnd : position;
                        var innerLow = currentCrv != null ? currentCrv.PointAtStart : position;

                        if (innerHigh.Y < innerLow.Y)
                        {
                            innerHigh = currentCrv.PointAtStart;
                            innerLow = currentCrv.PointAtEnd;
                        }

                        // Each vector runs from the lower end to the higher one, so neither points
                        // downward before averaging.
                        var vector1 = boundaryHigh - boundaryLow; //first contour
                        var vector2 = innerHigh - innerLow;

                        //we get vector orientation directions
                        vector1.Unitize();
                        vector2.Unitize();

                        //average of both directions
                        var averageDirectionVector = (vector1 + vector2) / 2;

                        //point the direction downwards
                        if (averageDirectionVector.Y > 0)
                        {
                            averageDirectionVector = -averageDirectionVector;
                        }
                        // After flipping, the average is unitized so that the line is exactly dist
                        // long. Example: (0,1,0) and (0.707,0.707,0) average to (0.354,0.854,0),
                        // flip to (-0.354,-0.854,0) and unitize to (-0.383,-0.924,0). With dist 5,
                        // the end lies at position + (-1.91,-4.62,0).
                        averageDirectionVector.Unitize();

                        var endPosition = position + averageDirectionVector * dist;

                        var directionLine = new LineCurve(position, endPosition);

                        //pull the direction line onto each piece face

                        for (int k = 0; k < piece.Pieces().Count; k++)
                        {
                            if (piece.Pieces()[k].Body().Faces.Count > 0)
                            {
                                // Each sub-piece body with faces gets the line pulled onto its
                                // first face with tolerance 0.01. Only the first resulting curve
                                // is kept, both in that sub-piece's Outline and in dividers, so
                                // one distance can yield several dividers.
                                var pulled = Curve.PullToBrepFace(directionLine, piece.Pieces()[k].Body().Faces[0], .01);
                                if (pulled.Length > 0)
                                {
                                    piece.Pieces()[k].Outline.Add(pulled[0]);
                                    dividers.Add(pulled[0]);
                                }

                            }



                        }

                    }
                }
            }


            return dividers;
        }
    }
}
