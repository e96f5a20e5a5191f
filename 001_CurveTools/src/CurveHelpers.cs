/*
 * Static helpers for Rhino and Grasshopper that draw geometry into the active document, clean up
 * networks of edge curves, compare groups of curves, and keep track of the objects they add. The
 * curve cleanup follows a fixed sequence: extend the curves, intersect every ordered pair, trim or
 * split each curve at the points found, optionally keep only pieces that overlap reference curves
 * by a length ratio, and join the result. The AddToLayer overloads pair with the document string
 * table. Each call reads the object ids saved under a section by the previous call, deletes those
 * objects, adds the new geometry and saves the new ids in their place. The only shared state is
 * the active RhinoDoc and the static DrawOverlaps switch.
 */
using App.Resources;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using UIAndProjectManager;

namespace CurveTools
{
    /// <summary>
    /// Keeps no per-call state; most methods reach the model through RhinoDoc.ActiveDoc, so they
    /// assume a document is open.
    /// </summary>
    public static class CurveHelpers
    {
        /// <summary>
        /// This is an overload of point on curve that allows user to specify a tolerence
        /// </summary>
        /// <param name="curve">curve to check</param>
        /// <param name="point">Point3d to try and find on the curve</param>
        /// <param name="tol">acceptable distance from the curve to be considered on the curve</param>
        /// <returns>True or False based on if the point is on the curve</returns>
        public static bool IsPointNearCurve(Curve curve, Point3d point, double tol)
        {
            double t;
            // The bool returned by ClosestPoint is ignored, so t is used even if the search
            // reports failure. The test is strict: with tol 0.01, a point exactly 0.01 away counts
            // as not near.
            curve.ClosestPoint(point, out t);
            return curve.PointAt(t).DistanceTo(point) < tol;
        }
        
        #region Draw Geometry

        /// <summary>
        /// Draw a list of curves in Rhino
        /// </summary>
        /// <param name="col"> display color </param>
        public static void AddCurves(Color col, List<Curve> allCurves)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            // In RhinoCommon a wire density of -1 shows only boundary wires with no interior
            // isocurves. ColorFromObject makes ObjectColor, not the layer colour, drive the
            // display.
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;

            // A null list adds nothing and skips the redraw; null entries are filtered out inside
            // Add2Doc.
            if (allCurves != null)
            {
                foreach (Curve thisCrvs in allCurves)
                {
                    Add2Doc(doc, objAtt, thisCrvs);
                    // The views redraw once per curve, so a long list triggers that many redraws.
                    doc.Views.Redraw();
                }
            }
        }
        /// <summary>
        /// Draws a Curve
        /// </summary>
        /// <param name="col">The Color of the geometry</param>
        /// <param name="crv">Curve to be added</param>
        public static void AddCurve(Color col, Curve crv)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            // A null curve adds nothing, but the views still redraw.
            Add2Doc(doc, objAtt, crv);
            doc.Views.Redraw();
        }

        /// <summary>
        /// Shared by the two curve-drawing methods; it quietly skips null curves.
        /// </summary>
        private static void Add2Doc(RhinoDoc doc, ObjectAttributes objAtt, Curve thisCrvs)
        {
            if (thisCrvs != null)
            {
                doc.Objects.Add(thisCrvs, objAtt);
            }
        }
        /// <summary>
        /// Draws a brep face
        /// </summary>
        /// <param name="col">Display color for the face</param>
        /// <param name="face"> The face to be drawn </param>
        public static void AddBrepFace(Color col, BrepFace face)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;

            if (face != null)
            {
                // Unlike the curve methods, this one does not redraw the views; the face appears
                // on the next redraw.
                doc.Objects.Add(face, objAtt);
            }
        }
        /// <summary>
        /// Draws am individual brep, with an assigned display color 
        /// </summary>
        /// <param name="col">The display color of the brep</param>
        /// <param name="brp"> the brep to be drawn</param>
        public static void AddBrep(Color col, Brep brp)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;


            // No redraw follows here either.
            if (brp != null)
            {
                doc.Objects.Add(brp, objAtt);
            }
        }
        /// <summary>
        /// Method to draw multiple breps
        /// </summary>
        /// <param name="col"> display color</param>
        /// <param name="breps"> a list of breps to draw</param>
        public static void AddBreps(Color col, List<Brep> breps)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;

            // Null entries are skipped, but the list itself must not be null. The views are not
            // redrawn.
            foreach (Brep brep in breps)
            {
                if (brep != null)
                {
                    doc.Objects.Add(brep, objAtt);
                }
            }
        }
        /// <summary>
        /// Draw an indivdual point
        /// </summary>
        /// <param name="col">the display color</param>
        /// <param name="p">the point to be drawn</param>
        public static void AddPoint(Color col, Point3d p)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            // The point is added without a redraw.
            doc.Objects.AddPoint(p, objAtt);
        }
        /// <summary>
        /// Intersect a curve with an infinite line
        /// </summary>
        /// <param name="crv">Curve to be intersected</param>
        /// <param name="p">Point on the line</param>
        /// <param name="v">Vector that represents the direction of the line</param>
        /// <param name="factor">Value to extend the line by into infinity(ish)</param>
        /// <returns></returns>
        public static Point3d IntersectCurveWithRay(Curve crv, Point3d p, Vector3d v, int factor)
        {
            // The direction is scaled before the line is built. Line(p, v) runs from p to p + v,
            // so the search covers only that finite segment in one direction. Example: a unit v
            // with factor 1000 gives a segment 1000 long.
            v *= factor;
            // (-100000, -100000, -100000) is the "no hit" result. Callers must compare against it,
            // because no null or flag is returned.
            Point3d pt = new Point3d(-100000, -100000, -100000);
            Line line1 = new Line(p, v);
            // Uses a point tolerance of 0.01 and an overlap tolerance of 0.1.
            CurveIntersections CrvIntrsctns = Intersection.CurveLine(crv, line1, 0.01, 0.1);
            if (CrvIntrsctns != null)
            {
                if (CrvIntrsctns.Count != 0)
                {
                    // Only the first event is read, and only if it is a point. If the first event
                    // is an overlap, the sentinel stays even when later events are points.
                    if (CrvIntrsctns[0].IsPoint) pt = CrvIntrsctns[0].PointA;
                }
                else pt = new Point3d(-100000, -100000, -100000);
            }
            else pt = new Point3d(-100000, -100000, -100000);

            return pt;
        }
        /// <summary>
        /// Returns the last point event found, not the first. With no point events it returns the
        /// default Point3d, the origin (0,0,0), which cannot be told apart from a real hit at the
        /// origin.
        /// </summary>
        public static Point3d GetCurveIntersectionPoint(Curve crv1, Curve crv2)
        {
            Point3d intersect = new Point3d();
            //Intersect curves, obtaining intersection events
            foreach (IntersectionEvent intEvent in Intersection.CurveCurve(crv1, crv2, 0.01, 0.01))
            {
                if (intEvent.IsPoint)
                {
                    intersect = intEvent.PointA;
                }
            }
            return intersect;
        }
        /// <summary>
        /// Method to draw multiple points
        /// </summary>
        /// <param name="col"> display color</param>
        /// <param name="points"> a list of points to draw</param>
        public static void AddPoints(Color col, List<Point3d> points)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = -1;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;

            foreach (Point3d p in points)
            {
                doc.Objects.AddPoint(p,objAtt);
            }
            // Redraws once after every point is added, unlike AddCurves.
            doc.Views.Redraw();
        }
        #endregion
        #region Cable
        /// <summary>
        /// Adds each curve with the given wire density and colour. There is no null check, no layer
        /// and no id bookkeeping, unlike AddToLayer.
        /// </summary>
        public static void AddCurvesWithAttributes(int wiredensity, Color col, string matName, string layerName, List<Curve> curveList)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            for (int i = 0; i < curveList.Count; i++)
            {
                Curve crv = curveList[i];
                doc.Objects.Add(crv, objAtt);
            }
        }
        private static Curve RebuildAndExtend(Curve thisItem, double distance, double extend)
        {
            // Rebuilds to 50 control points at the same degree, keeping end tangents. It then
            // extends both ends smoothly by distance and then straight by extend. A null from
            // Rebuild or Extend would throw here.
            return thisItem.Rebuild(50, thisItem.Degree, true).Extend(CurveEnd.Both, distance, CurveExtensionStyle.Smooth).Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line);
        }

        /// <summary>
        /// Extends both ends of the curve while keeping the original geometry in the middle. A
        /// rebuilt, extended copy supplies only the two tail pieces, cut at the original start and
        /// end, and these are joined back onto the original curve. If the join does not yield one
        /// curve, the original curve is returned.
        /// </summary>
        private static Curve ExtendKeepingOriginal(Curve thisItem, double distance, double extend)
        {
            Point3d start = thisItem.PointAtStart;
            Point3d end = thisItem.PointAtEnd;
            // The 100-point rebuild may drift from the original shape. That is why only its tails
            // beyond the original ends are kept, while the original curve stays in the middle.
            Curve start1 = thisItem.Rebuild(100, thisItem.Degree, true).Extend(CurveEnd.Both, distance, CurveExtensionStyle.Smooth);
            start1 = start1.Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line);
            // t05 and t15 are the parameters on the extended copy nearest the original start and
            // end. Trimming from the domain start to t05, and from t15 to the domain end, gives
            // the two added tails.
            start1.ClosestPoint(start, out double t05);
            start1.ClosestPoint(end, out double t15);
            Curve c05 = start1.Trim(start1.Domain.T0, t05);
            Curve c15 = start1.Trim(t15, start1.Domain.T1);
            // Joining uses the document's absolute tolerance. Tails that drift from the original
            // ends by more than that stay separate, and then the original curve is returned.
            Curve[] joined = Curve.JoinCurves(new Curve[3] { c05, thisItem, c15 }, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            if (joined.Length != 1)
            {
                return thisItem;
            }
            return joined[0];
        }
        /// <summary>
        /// Trim or extend a list of curves
        /// </summary>
        /// <param name="edgeCrvs"></param>
        /// <param name="distance"></param>
        /// <param name="extend"></param>
        /// <returns></returns>
        /// <remarks>boolExtend - extends the curves themselves, otherwise the previous curves are extended by extend</remarks>
        public static List<Curve> ExtendAndTrimCurves(List<Curve> edgeCrvs, List<Curve> prevCrvs, double extend = 500, bool boolExtend = true)
        {
            // Note that edgeCrvs is modified in place, so the caller's list ends up holding the
            // extended curves, not the originals.
            List<Curve> edges = new List<Curve>();
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                // With boolExtend true, the extend argument is ignored: each curve gets 50 units
                // of smooth and 450 of straight extension. With false, prevCrvs[i] is extended
                // instead, so prevCrvs must have at least as many entries as edgeCrvs.
                if (boolExtend) { edgeCrvs[i] = ExtendKeepingOriginal(edgeCrvs[i], 50, 450); }
                else { edgeCrvs[i] = prevCrvs[i].Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line); }
            }
            // Each curve is intersected with every other curve in both orders, so the work grows
            // with the square of the count.
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                List<Point3d> thesePts = new List<Point3d>();
                for (int j = 0; j < edgeCrvs.Count; j++)
                {
                    if (i != j)
                    {
                        Curve thisCrv = edgeCrvs[i];
                        Curve thatCrv = edgeCrvs[j];
                        // Only point events are collected, at 0.001 tolerance; overlaps between
                        // collinear curves add nothing.
                        foreach (IntersectionEvent intEvent in Intersection.CurveCurve(thisCrv, thatCrv, 0.001, 0.001))
                        {
                            if (intEvent.IsPoint)
                            {
                                thesePts.Add(intEvent.PointA);
                            }
                        }
                    }
                }
                // Curves that cross fewer than two others are dropped. Example: four sides of a
                // rectangle extended 500 each. Every side crosses its two neighbours, so it is
                // trimmed to run corner to corner. Parallel opposite sides add no points.
                if (thesePts.Count >= 2)
                {
                    Curve TrimCurve = TrimExtendCurve(edgeCrvs[i], thesePts);
                    edges.Add(TrimCurve);
                }
            }
            // The output can be shorter than the input and loses index correspondence with it.
            return new List<Curve>(edges);
        }
        
        /// <summary>
        /// Trims or extnends a list of curves if they they intersect 
        /// 
        /// </summary>
        /// <param name="edgeCrvs"></param>
        /// <param name="extend"></param>
        /// <returns></returns>
        public static List<Curve> ExtendJoinCurves(List<Curve> edgeCrvs, double extend = 500)
        {
            // Same extend, intersect and trim sequence as ExtendAndTrimCurves, but always a
            // straight extension by extend. It also modifies the caller's list in place.
            List<Curve> edges = new List<Curve>();
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                // Every curve is extended, so a curve that was already closed or already met its
                // neighbours still gains straight tails before the intersection step.
                edgeCrvs[i] = edgeCrvs[i].Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line);
            }
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                List<Point3d> thesePts = new List<Point3d>();
                for (int j = 0; j < edgeCrvs.Count; j++)
                {
                    if (i != j)
                    {
                        Curve thisCrv = edgeCrvs[i];
                        Curve thatCrv = edgeCrvs[j];
                        // Point events only, at 0.001 tolerance.
                        foreach (IntersectionEvent intEvent in Intersection.CurveCurve(thisCrv, thatCrv, 0.001, 0.001))
                        {
                            if (intEvent.IsPoint)
                            {
                                thesePts.Add(intEvent.PointA);
                            }
                        }
                    }
                }
                // Curves with fewer than two hits are dropped before joining.
                if (thesePts.Count >= 2)
                {
                    Curve TrimCurve = TrimExtendCurve(edgeCrvs[i], thesePts);
                    edges.Add(TrimCurve);
                }
            }
            // Joins with RhinoCommon's default join tolerance. The number of returned curves is
            // the number of joined chains, not the number of input curves.
            return new List<Curve>(Curve.JoinCurves(edges));
        }

        /// <summary>
        /// When set, ExtendAndFilterCurves draws each overlap it finds into the document, to
        /// inspect its filter. Off, it leaves the user's model as it is.
        /// </summary>
        public static bool DrawOverlaps = false;

        /// <summary>
        /// Extends every curve, splits each extended curve at all its crossings, and keeps only the
        /// pieces that overlap one of the unextended curves by a large enough share. Those pieces
        /// are then joined, which drops the tails that the extension added.
        /// </summary>
        public static List<Curve> ExtendAndFilterCurves(List<Curve> edgeCrvs, double extend = 500)
        {
            List<Curve> edges = new List<Curve>();
            // This snapshot is taken before extension, so it holds the original curves. Extend
            // returns new curves that replace the entries in edgeCrvs.
            List<Curve> originalCrvs = new List<Curve>(edgeCrvs);
            List<Curve> analysisCurvesNew;
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                // Like the other extend helpers, this overwrites the caller's list entries.
                edgeCrvs[i] = edgeCrvs[i].Extend(CurveEnd.Both, extend, CurveExtensionStyle.Line);
            }
            for (int i = 0; i < edgeCrvs.Count; i++)
            {
                List<Point3d> thesePts = new List<Point3d>();
                for (int j = 0; j < edgeCrvs.Count; j++)
                {
                    if (i != j)
                    {
                        Curve thisCrv = edgeCrvs[i];
                        Curve thatCrv = edgeCrvs[j];
                        foreach (IntersectionEvent intEvent in Intersection.CurveCurve(thisCrv, thatCrv, 0.001, 0.001))
                        {
                            if (intEvent.IsPoint)
                            {
                                thesePts.Add(intEvent.PointA);
                            }
                        }
                    }
                }
                if (thesePts.Count >= 2)
                {
                    // Splits at every hit lying within 1 unit of the curve, rather than trimming
                    // to the outer two. The pieces between interior crossings survive to the
                    // filter below.
                    List<Curve> TrimCurve = SplitCurveAtPoints(edgeCrvs[i], thesePts);
                    edges.AddRange(TrimCurve);
                }
            }

            analysisCurvesNew = new List<Curve>();
            for (int i = 0; i < edges.Count; i++)
            {
                bool intersection = false;

                for (int j = 0; j < originalCrvs.Count; j++)
                {

                    // Uses a point tolerance of 0.1 and a looser overlap tolerance of 0.5 when
                    // testing each piece against each original curve.
                    var intersects = Intersection.CurveCurve(edges[i], originalCrvs[j], 0.1, 0.5);
                    if (intersects != null)
                    {
                        if (intersects.Any(event2 => event2.IsOverlap))
                        {
                            foreach (var event2 in intersects)
                            {
                                if (event2.IsOverlap)
                                {
                                    // With DrawOverlaps set, each overlap found is also drawn
                                    // into the document as two black end points and a blue piece.
                                    Point3d a1 = event2.PointA;
                                    Point3d a2 = event2.PointA2;
                                    if (DrawOverlaps)
                                    {
                                        AddPoint(Color.Black, a1);
                                        AddPoint(Color.Black, a2);
                                        AddCurve(Color.Blue, edges[i]);
                                    }

                                    // The overlap size is the straight distance between the
                                    // overlap's end points, not its arc length. On a curved
                                    // overlap it is shorter than the real overlapping length.
                                    double distance = a1.DistanceTo(a2);
                                    double length1 = edges[i].GetLength();

                                    double min = length1;
                                    double max = distance;

                                    // min and max hold the smaller and larger of the overlap
                                    // distance and the piece length, so the ratio below always
                                    // lies in 0..1.
                                    if (length1 > distance)
                                    {
                                        min = distance;
                                        max = length1;
                                    }

                                    double ratio = 0.15;

                                    // A piece is kept when the shorter of the two exceeds 15% of
                                    // the longer. Example: a piece 100 long overlapping an
                                    // original along a 90 chord gives 0.9, so it is kept. A
                                    // 500-long extension tail that touches an original over 20
                                    // gives 0.04, so it is dropped.
                                    if (min / max > ratio)
                                    {
                                        intersection = true;
                                    }
                                }
                            }
                            // Once one qualifying overlap is found, the remaining original curves
                            // are not tested for this piece.
                            if (intersection)
                                break; // No need to check other curves
                        }
                    }
                }

                if (intersection)
                {
                    analysisCurvesNew.Add(edges[i]);
                }
            }
            // Joined with the default tolerance, so neighbouring kept pieces merge into chains.
            return new List<Curve>(Curve.JoinCurves(analysisCurvesNew));
        }


        #endregion

        #region AnalysisForceDiagram

        /// <summary>
        /// 
        /// </summary>
        /// <param name="stringLocation"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<Guid> LoadGuidsFromDocument(string stringLocation, RhinoDoc doc)
        {
            // Reads every entry name under the section stringLocation of the given document and
            // parses each value as a Guid. Unlike ReadGuidEntries, it does not null-check the
            // document.
            List<Guid> GuidsToReturn = new List<Guid>();
            string[] entries = doc.Strings.GetEntryNames(stringLocation);
            if (entries.Length > 0)
            {
                for (int i = 0; i < entries.Length; i++)
                {
                    string storedString = doc.Strings.GetValue(stringLocation, entries[i]);
                    // Values that are not valid Guid text are skipped silently, so the result may
                    // be shorter than the number of entries.
                    try
                    {
                        Guid newGuid = Guid.Parse(storedString);
                        GuidsToReturn.Add(newGuid);
                    }
                    catch
                    {

                    }
                }
            }
            return GuidsToReturn;
        }
        /// <summary>
        /// Responsible for storing the guids from the previous radial analysis for deletion
        /// </summary>
        /// <param name="guids">List of guids to store on the document as a string</param>
        /// <param name="stringLocation">the storage location to save the abstract document strings to.</param>
        /// <param name="stringName">the name of the string item. a number will be added to ensure unique names</param>
        public static void SaveGuidsToDocument(List<Guid> guids, string stringLocation, string stringName)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // The section is cleared first, so entries left over from a longer earlier list do not
            // remain next to the new ones. An empty list therefore leaves the section empty.
            DeleteDocString(stringLocation);
            if (guids.Count > 0)
            {
                for (int i = 0; i < guids.Count; i++)
                {
                    // Entry names are stringName followed by the index. Example: stringName "Item"
                    // with three ids gives Item0, Item1 and Item2.
                    string guidNameLoc = stringName + i.ToString();
                    doc.Strings.SetString(stringLocation, guidNameLoc, guids[i].ToString());
                }
            }
        }
        /// <summary>
        /// Private helper function, this removes the entries in a string location to ensure cleanliness of the strings
        /// </summary>
        /// <param name="stringLocation"></param>
        private static void DeleteDocString(string stringLocation)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            // Removes every entry under the section one by one. A section with no entries is left
            // as is.
            string[] arr = doc.Strings.GetEntryNames(stringLocation);
            if (arr.Length > 0)
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    doc.Strings.Delete(stringLocation, arr[i]);
                }
            }
        }

        /// <summary>
        /// This function joins the input curves, closing the gaps between them.
        /// All the parameters are passed off to the curve joiner
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="maxDistance"></param>
        /// <param name="extendToSurface"></param>
        /// <returns></returns>
        public static List<Curve> ProcessCurves(List<Curve> curves, double maxDistance = 500, bool extendToSurface = false)
        {
            return CurveJoiner.JoinGaps(curves, maxDistance, extendToSurface);
        }
        /// <summary>
        /// Turns a set of edge curves into closed outlines. A single curve goes to FillGaps.
        /// Otherwise the curves are extended and trimmed. If no point has three or more pieces
        /// meeting, the result is just joined; if such junctions exist, the pieces around them are
        /// filtered.
        /// </summary>
        static List<Curve> CreateRectangles(List<Curve> curves, List<Curve> pullCurves, double maxDistance, bool extendToSurface)
        {
            // One curve has nothing to intersect with, so its gap is closed using its own extended
            // ends.
            if (curves.Count == 1)
            {
                return FillGaps(curves[0], maxDistance);
            }
            // extendToSurface is passed as boolExtend. When true, maxDistance is ignored and the
            // fixed 50 and 450 extension is used. The input list curves is overwritten in place.
            List<Curve> extendedCurves = ExtendAndTrimCurves(curves, pullCurves, maxDistance, extendToSurface);
            List<Point3d> intersectPts = JunctionPoints(extendedCurves);

            // No junction where three pieces meet means a plain loop, such as a rectangle whose
            // corners each join two sides. Joining is then enough.
            if (intersectPts.Count == 0)
            {
                Curve[] joined = Curve.JoinCurves(extendedCurves);
                List<Curve> joinedCrvs = new List<Curve>();
                joinedCrvs.AddRange(joined);
                return joinedCrvs;
            }
            // Junctions exist, so ExtractCurves decides which pieces around them to keep.
            return ExtractCurves(extendedCurves, pullCurves, intersectPts);
        }
        /// <summary>
        /// Extends the curve by maxDistance on both ends and finds where the extended curve crosses
        /// itself. The original curve is then extended to the first such point and closed. An empty
        /// list is returned when there is no self-crossing.
        /// </summary>
        static List<Curve> FillGaps(Curve curve, double maxDistance)
        {
            List<Curve> crvs = new List<Curve>();
            // The self-intersection tolerance is 0.5; only point events are used below.
            CurveIntersections intersections = Intersection.CurveSelf(curve.Extend(CurveEnd.Both, maxDistance, CurveExtensionStyle.Line), 0.5);
            List<Point3d> intersectPts = new List<Point3d>();
            foreach (IntersectionEvent intEvent in intersections)
            {
                if (intEvent.IsPoint)
                {
                    intersectPts.Add(intEvent.PointA);
                }
            }
            if (intersectPts.Count > 0)
            {
                Point3d p = intersectPts[0];
                // Extends both ends of the unextended curve to the first crossing point found.
                // Only the first of several crossings is used.
                Curve trimCrv = curve.Extend(CurveEnd.Both, CurveExtensionStyle.Line, p);
                // MakeClosed with tolerance 0.5 closes the curve if its ends lie within that
                // distance. Its bool result is ignored, so an open curve may still be returned.
                trimCrv.MakeClosed(0.5);
                crvs.Add(trimCrv);
            }
            return crvs;
        }
        /// <summary>
        /// Every unordered pair of curves is tested once (l starts at k + 1). A point shared by
        /// several curves is found by several pairs and may appear more than once in the result.
        /// </summary>
        private static List<Point3d> JunctionPoints(List<Curve> curves)
        {
            List<Point3d> interPts = new List<Point3d>();
            for (int k = 0; k < curves.Count; k++)
            {
                for (int l = k + 1; l < curves.Count; l++)
                {
                    // A 20-unit straight extension lets ends that stop just short of another curve
                    // still register a crossing.
                    Curve curve = curves[k].Extend(CurveEnd.Both, 20, CurveExtensionStyle.Line);
                    Curve curve1 = curves[l].Extend(CurveEnd.Both, 20, CurveExtensionStyle.Line);
                    foreach (IntersectionEvent intEvent in Intersection.CurveCurve(curve, curve1, 0.1, 0.1))
                    {
                        if (intEvent.IsPoint)
                        {
                            Point3d p = intEvent.PointA;
                            // A crossing is a junction only when at least three curve pieces pass
                            // through or end within 0.01 of it. Two curves meeting at a plain
                            // corner do not qualify.
                            if (IntersectionCount(curves, p) >= 3)
                            {
                                interPts.Add(p);
                            }
                        }
                    }
                }
            }
            return interPts;

        }
        /// <summary>
        /// Splits every curve at p (through ExtractUniqueCurves) and counts the resulting pieces
        /// that pass within mindistance of p. A curve running through p becomes two pieces, both
        /// touching p, so it counts twice.
        /// </summary>
        private static int IntersectionCount(List<Curve> curves, Point3d p, double mindistance = 0.01)
        {
            int count = 0;
            List<Point3d> points = new List<Point3d>();
            points.Add(p);
            // Each call re-splits the whole list, so the cost grows with the number of curves
            // times the number of candidate points.
            foreach (Curve item in ExtractUniqueCurves(curves, points))
            {
                double t = 0;
                if (item.ClosestPoint(p, out t))
                {
                    if (item.PointAt(t).DistanceTo(p) < mindistance)
                    {
                        count += 1;
                    }
                }
            }
            return count;
        }
        /// <summary>
        /// Splits all curves at the junction points into pieces, then collects piece indices in a
        /// set so no piece is added twice. At a junction where three or more pieces end, only
        /// pieces that overlap pullCurves by ratio are kept. At other points every piece ending
        /// there is kept, and any piece that ends at no junction is kept as well.
        /// </summary>
        static List<Curve> ExtractCurves(List<Curve> curves, List<Curve> pullCurves, List<Point3d> points)
        {
            List<Curve> currentCurves = ExtractUniqueCurves(curves, points);
            HashSet<int> usedIndices = new HashSet<int>();
            List<Curve> neighborCurves;
            foreach (Point3d i in points)
            {
                List<int> tempI = CurveIndicesAtPoint(currentCurves, i);
                // Where three or more pieces end, the overlap test with pullCurves at ratio 0.15
                // decides which branches stay.
                if (tempI.Count >= 3)
                {
                    foreach (int j in tempI)
                    {
                        if (OverlapsByRatio(currentCurves[j], pullCurves, 0.15))
                        {
                            usedIndices.Add(j);
                        }
                    }

                }
                else
                {
                    // Fewer than three pieces end here, so they are kept without testing.
                    foreach (int j in tempI)
                    {
                        usedIndices.Add(j);
                    }
                }
            }
            // Pieces touching no junction with either end are always kept.
            for (int i = 0; i < currentCurves.Count; i++)
            {
                if (!PointConnectedToEnd(currentCurves[i], points))
                {
                    usedIndices.Add(i);
                }
            }

            neighborCurves = new List<Curve>();
            foreach (int i in usedIndices)
            {
                neighborCurves.Add(currentCurves[i]);
            }
            // The kept pieces are joined with a 0.5 tolerance. The set's order of enumeration
            // decides the input order to JoinCurves.
            return new List<Curve>(Curve.JoinCurves(neighborCurves, 0.5));
        }
        /// <summary>
        /// Returns the indices of curves whose start or end lies within tol of p. Points that lie
        /// only on a curve's interior do not count.
        /// </summary>
        static List<int> CurveIndicesAtPoint(List<Curve> curves, Point3d p, double tol = 0.01)
        {
            List<int> records = new List<int>();
            for (int i = 0; i < curves.Count; i++)
            {
                if (curves[i].PointAtStart.DistanceTo(p) < tol || curves[i].PointAtEnd.DistanceTo(p) < tol)
                {
                    records.Add(i);
                }
            }
            return records;
        }
        /// <summary>
        /// This function Checks if an input curve is connected to any other curves
        /// that are overlapping that curve, the overlap is determined based on the ratio
        /// provided as an input variable, connected to input curves intersect curve from the list
        /// and overlap such that the shortest curves length is equal to or greater than the ratio provided
        /// its considered connected and returns true
        /// Sample: ratio = 0.15; is true if the shorter of overlap length and curve length is more than 15% of the longer
        /// </summary>
        /// <param name="thisCurve"></param>
        /// <param name="curves"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        static bool OverlapsByRatio(Curve thisCurve, List<Curve> curves, double ratio = 0.15)
        {
            foreach (Curve c in curves)
            {
                var intersect = Intersection.CurveCurve(thisCurve, c, 0.1, 0.5);
                if (intersect != null)
                {
                    if (intersect.Any(intevent => intevent.IsOverlap == true))
                    {
                        foreach (var intevent in intersect)
                        {
                            if (intevent.IsOverlap)
                            {
                                double intersectingDistance = intevent.PointA.DistanceTo(intevent.PointA2);
                                double thisCurveDistance = thisCurve.GetLength();
                                // The overlap is measured as the chord between the overlap's end
                                // points. Example: a 40 chord on a curve 200 long gives 0.2 >
                                // 0.15, so true. The method returns on the first curve and event
                                // that qualify, and returns false for an empty list.
                                if (Math.Min(intersectingDistance, thisCurveDistance) / Math.Max(intersectingDistance, thisCurveDistance) > ratio)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// True when either end of the curve lies within tol of any point in the list; an empty
        /// list gives false.
        /// </summary>
        static bool PointConnectedToEnd(Curve thisCurve, List<Point3d> interPts, double tol = 0.01)
        {
            foreach (Point3d pt in interPts)
            {
                if (thisCurve.PointAtStart.DistanceTo(pt) < tol || thisCurve.PointAtEnd.DistanceTo(pt) < tol)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Trims each curve to the span between its outermost crossings. When a curve crosses no
        /// other curve, or only one, the crossings with pullCurves are added to make up the two
        /// ends. A curve still short of two points is dropped from the result.
        /// </summary>
        public static List<Curve> ExtractUniqueCurves(List<Curve> curves, List<Curve> pullCurves)
        {
            List<Curve> newList = new List<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                List<Point3d> intersectionList = new List<Point3d>();
                for (int j = 0; j < curves.Count; j++)
                {
                    if (i != j)
                    {
                        Curve crv = curves[i];
                        Curve crv2 = curves[j];
                        foreach (IntersectionEvent intEvent in Intersection.CurveCurve(crv, crv2, 0.001, 0.001))
                        {
                            if (intEvent.IsPoint)
                            {
                                intersectionList.Add(intEvent.PointA);
                            }
                        }

                    }
                }
                // An isolated curve is kept only if it crosses pullCurves at least twice.
                if (intersectionList.Count == 0)
                {
                    Curve crv = curves[i];
                    List<Point3d> pts;
                    if (IntersectionCurveWithList(crv, pullCurves, out pts) && pts.Count >= 2)
                    {
                        Curve newCurve = TrimExtendCurve(crv, pts);
                        newList.Add(newCurve);
                    }

                }
                else if (intersectionList.Count == 1)
                {
                    // The single crossing with another curve is combined with every crossing
                    // against pullCurves. The outermost of these bound the trim.
                    Curve crv = curves[i];
                    List<Point3d> intPts = new List<Point3d>();
                    intPts.Add(intersectionList[0]);
                    List<Point3d> pts;
                    if (IntersectionCurveWithList(crv, pullCurves, out pts))
                    {
                        intPts.AddRange(pts);
                        if (intPts.Count >= 2)
                        {
                            Curve newCurve = TrimExtendCurve(crv, intPts);
                            newList.Add(newCurve);
                        }
                    }
                }
                else if (intersectionList.Count >= 2)
                {
                    // Two or more crossings with the other curves are enough; pullCurves are not
                    // consulted.
                    Curve newCurve = TrimExtendCurve(curves[i], intersectionList);
                    newList.Add(newCurve);
                }
            }
            return newList;
        }
        /// <summary>
        /// Collects the point events of curve against every curve in the list at 0.001 tolerance.
        /// It returns true when at least one point is found, and pts is always a new list, never
        /// null.
        /// </summary>
        static bool IntersectionCurveWithList(Curve curve, List<Curve> curves, out List<Point3d> pts)
        {
            bool isIntersected = false;
            pts = new List<Point3d>();
            for (int i = 0; i < curves.Count; i++)
            {
                foreach (IntersectionEvent intEvent in Intersection.CurveCurve(curve, curves[i], 0.001, 0.001))
                {
                    if (intEvent.IsPoint)
                    {
                        isIntersected = true;
                        pts.Add(intEvent.PointA);
                    }
                }

            }

            return isIntersected;
        }
        /// <summary>
        /// Returns the part of curve between the two points whose closest parameters are the
        /// smallest and largest. With fewer than two points it returns null. If no split piece
        /// matches those ends, it returns the original curve.
        /// </summary>
        static Curve TrimExtendCurve(Curve curve, List<Point3d> pts)
        {
            Curve trimmedCurve = null;
            if (pts.Count >= 2)
            {
                // Point3d.Unset marks "not yet found".
                Point3d start = Point3d.Unset;
                Point3d end = Point3d.Unset;
                // Starting at MaxValue and MinValue makes the first point set both start and end.
                // Example: on domain [0,10], points projecting to t = 5, 2 and 7 give start at t=2
                // and end at t=7.
                double tS = double.MaxValue;
                double tE = double.MinValue;
                for (int i = 0; i < pts.Count; i++)
                {
                    double t;
                    curve.ClosestPoint(pts[i], out t);
                    if (t < tS)
                    {
                        tS = t;
                        start = pts[i];
                    }
                    if (t > tE)
                    {
                        tE = t;
                        end = pts[i];
                    }
                }
                if (end.IsValid && start.IsValid)
                {
                    List<Point3d> pts2 = new List<Point3d>(2);
                    pts2.Add(start);
                    pts2.Add(end);
                    // Continuing the example, splitting at t=2 and t=7 gives pieces [0,2], [2,7]
                    // and [7,10].
                    List<Curve> tempCrvs = SplitAtAllPoints(curve, pts2);
                    bool isTransformed = false;
                    for (int i = 0; i < tempCrvs.Count; i++)
                    {
                        // A piece is accepted when its ends match start and end within 0.1 in
                        // either direction, so [2,7] is returned. Points lying off the curve
                        // project onto it, so the 0.1 match can fail and the original curve comes
                        // back.
                        if (tempCrvs[i].PointAtStart.DistanceTo(start) < 0.1 && tempCrvs[i].PointAtEnd.DistanceTo(end) < 0.1)
                        {
                            trimmedCurve = tempCrvs[i];
                            isTransformed = true;
                        }
                        else if (tempCrvs[i].PointAtStart.DistanceTo(end) < 0.1 && tempCrvs[i].PointAtEnd.DistanceTo(start) < 0.1)
                        {
                            trimmedCurve = tempCrvs[i];
                            isTransformed = true;
                        }
                    }
                    if (isTransformed) { return trimmedCurve; }
                    else { return curve; }
                }
                else
                    return curve;
            }
            // Reached only when fewer than two points were given.
            return trimmedCurve;
        }
        /// <summary>
        /// Splits every curve at whichever of the points lie within 1 unit of it and returns all
        /// the pieces together. Curves no point touches are passed through whole.
        /// </summary>
        public static List<Curve> ExtractUniqueCurves(List<Curve> curves, List<Point3d> points)
        {
            List<Curve> extractedCrvs = new List<Curve>();
            for (int i = 0; i < curves.Count; i++)
            {
                extractedCrvs.AddRange(SplitCurveAtPoints(curves[i], points));
            }
            return extractedCrvs;
        }
        public static List<Curve> SplitCurveAtPoints(Curve curve, List<Point3d> points)
        {
            List<Curve> curves = new List<Curve>();
            List<double> tList = new List<double>();
            for (int i = 0; i < points.Count; i++)
            {
                double t;
                curve.ClosestPoint(points[i], out t);
                // A point counts only when the curve passes within 1 unit of it; more distant
                // points are ignored.
                if (curve.PointAt(t).DistanceTo(points[i]) < 1) { tList.Add(t); }
            }
            // With no usable parameter, the curve itself is returned as a one-element list rather
            // than a copy.
            if (tList.Count > 0) { curves.AddRange(curve.Split(tList)); }
            else { curves.Add(curve); }
            return curves;
        }
        /// <summary>
        /// Same as SplitCurveAtPoints but without the 1-unit distance filter: every point is
        /// projected onto the curve and used as a split parameter, however far away it lies.
        /// </summary>
        static List<Curve> SplitAtAllPoints(Curve curve, List<Point3d> points)
        {
            List<Curve> curves = new List<Curve>();
            List<double> tList = new List<double>();
            for (int i = 0; i < points.Count; i++)
            {
                double t;
                curve.ClosestPoint(points[i], out t);
                tList.Add(t);
            }
            Curve[] splitCRvs = curve.Split(tList);
            curves.AddRange(splitCRvs);
            return curves;
        }
        /// <summary>
        /// Checks if the overlapping parts of two curves are at least the given length
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="other"></param>
        /// <param name="minLength"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public static bool HasOverlapLength(Curve curve, Curve other, double minLength, double tolerance)
        {
            // One tolerance serves both point and overlap detection. No intersection events means
            // false, whatever minLength is.
            CurveIntersections intersections = Intersection.CurveCurve(curve, other, tolerance, tolerance);
            if (intersections == null || intersections.Count == 0)
            {
                return false;
            }
            double overlapLength = 0;
            // Only overlap events add length, measured along the first curve over its OverlapA
            // interval. Example: overlaps of 3 and 4 with minLength 5 sum to 7, so true.
            foreach (IntersectionEvent intEvent in intersections)
            {
                if (intEvent.IsOverlap)
                {
                    Interval overlap = intEvent.OverlapA;
                    Curve overlapCrv = curve.Trim(overlap);
                    if (overlapCrv != null)
                    {
                        overlapLength += overlapCrv.GetLength();
                    }
                }
            }
            return overlapLength >= minLength;
        }
        /// <summary>
        /// Checks if the overlapping parts of two curves are at least the given length
        /// and returns the last overlapping part of the first curve
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="other"></param>
        /// <param name="minLength"></param>
        /// <param name="tolerance"></param>
        /// <param name="overlapCurve"></param>
        /// <returns></returns>
        public static bool TrimOverlapCurve(Curve curve, Curve other, double minLength, double tolerance, out Curve overlapCurve)
        {
            // overlapCurve starts as the input curve itself. If no overlap is found, the out value
            // is that same curve, not null.
            overlapCurve = curve;
            CurveIntersections intersections = Intersection.CurveCurve(curve, other, tolerance, tolerance);
            if (intersections == null || intersections.Count == 0)
            {
                return false;
            }
            double overlapLength = 0;
            foreach (IntersectionEvent intEvent in intersections)
            {
                if (intEvent.IsOverlap)
                {
                    Interval overlap = intEvent.OverlapA;
                    Curve overlapCrv = curve.Trim(overlap);
                    if (overlapCrv != null)
                    {
                        // Each overlap replaces the previous out value, so the last overlap in
                        // event order is returned. The total length still sums all of them.
                        overlapCurve = overlapCrv.DuplicateCurve();
                        overlapLength += overlapCrv.GetLength();
                    }
                }
            }
            return overlapLength >= minLength;
        }
        /// <summary>
        /// Checks if the point is nearer to the mid points of the first group of curves than to those of the second
        /// </summary>
        /// <param name="firstCurves"></param>
        /// <param name="secondCurves"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static bool IsNearerToFirstGroup(List<Curve> firstCurves, List<Curve> secondCurves, Point3d p)
        {
            // Averages the mid-length points of each group and compares p's distance to the two
            // averages. A tie returns true.
            bool isNearer = true;
            Point3d firstCenter = new Point3d();
            for (int i = 0; i < firstCurves.Count; i++)
            {
                firstCenter += firstCurves[i].PointAtNormalizedLength(0.5);
            }
            // An empty group divides 0 by 0 and gives NaN coordinates. The comparison below is
            // then false, so the method returns true whenever either group is empty.
            firstCenter /= firstCurves.Count;
            Point3d secondCenter = new Point3d();
            for (int i = 0; i < secondCurves.Count; i++)
            {
                secondCenter += secondCurves[i].PointAtNormalizedLength(0.5);
            }
            secondCenter /= secondCurves.Count;
            // Only a strictly closer second centre makes the result false.
            if (secondCenter.DistanceTo(p) < firstCenter.DistanceTo(p))
            {
                isNearer = false;
            }
            return isNearer;
        }
        /// <summary>
        /// Checks if the first group of curves lies on the brep with a greater length than the second
        /// </summary>
        /// <param name="firstCurves"></param>
        /// <param name="secondCurves"></param>
        /// <param name="brep"></param>
        /// <returns></returns>
        public static bool CompareCurveLengthsOnBrep(List<Curve> firstCurves, List<Curve> secondCurves, Brep brep)
        {
            double firstLength = LengthOnBrep(firstCurves, brep);
            double secondLength = LengthOnBrep(secondCurves, brep);
            // Strictly greater: equal lengths, including both zero, give false.
            return firstLength > secondLength;
        }
        /// <summary>
        /// Sums the lengths of the pieces of each curve that lie on the brep, found with tolerance
        /// 0.5. Crossing points add nothing, and a brep with no faces gives 0.
        /// </summary>
        private static double LengthOnBrep(List<Curve> curves, Brep brep)
        {
            double length = 0;
            foreach (Curve crv in curves)
            {
                if (brep.Faces.Count > 0)
                {
                    Curve[] overlapCurves;
                    Point3d[] intersectionPoints;
                    // The bool result is not checked; only non-null overlap curves are summed.
                    Intersection.CurveBrep(crv, brep, 0.5, out overlapCurves, out intersectionPoints);
                    if (overlapCurves != null)
                    {
                        foreach (Curve overlapCrv in overlapCurves)
                        {
                            length += overlapCrv.GetLength();
                        }
                    }
                }
            }
            return length;
        }
        #endregion
        #region Store Geometry In Document
        /// <summary>
        /// Replaces the geometry that an earlier call stored under the section matName. The objects
        /// whose ids were saved there are deleted first, and then the new polylines are added.
        /// Their ids are saved under that section with entry names built from layerName plus an
        /// index. Null polylines are skipped and get no id.
        /// </summary>
        public static void AddToLayer(Color col, string matName, string layerName, List<PolylineCurve> plines, string relativeLayer = "", int wiredensity = -1)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            // When relativeLayer differs from StringTable.GetCachedString279(), it is looked up as
            // a layer name. If no layer has that name, LayerIndex is not set.
            if (relativeLayer != StringTable.GetCachedString279())
            {
                Layer foundLayer = doc.Layers.FindName(relativeLayer);
                if (foundLayer != null)
                {
                    objAtt.LayerIndex = foundLayer.Index;
                }
            }
            // Deleting before adding means repeated calls with the same matName replace the
            // earlier output instead of piling up copies.
            List<Guid> GuidsToRemove = ReadGuidEntries(matName);
            if (GuidsToRemove.Count > 0)
            {
                DeleteRhinoItem(GuidsToRemove);
            }
            List<Guid> Guids = new List<Guid>();
            for (int i = 0; i < plines.Count; i++)
            {
                PolylineCurve thisPline = plines[i];
                if (thisPline != null)
                {
                    Guid AddedGeo = doc.Objects.Add(thisPline, objAtt);
                    Guids.Add(AddedGeo);
                }
            }
            
            // SaveGuidsToDocument clears the section before writing, so only the ids from this
            // call remain recorded.
            SaveGuidsToDocument(Guids, matName, layerName);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Same replace-and-record flow as the polyline overload, for points. Point3d is a value
        /// type, so every point in the list is added.
        /// </summary>
        public static void AddToLayer(Color col, string matName, string layerName, List<Point3d> points, string relativeLayer = "", int wiredensity = -1)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            if (relativeLayer != StringTable.GetCachedString279())
            {
                Layer foundLayer = doc.Layers.FindName(relativeLayer);
                if (foundLayer != null)
                {
                    objAtt.LayerIndex = foundLayer.Index;
                }
            }
            List<Guid> GuidsToRemove = ReadGuidEntries(matName);
            if (GuidsToRemove.Count > 0)
            {
                DeleteRhinoItem(GuidsToRemove);
            }
            List<Guid> Guids = new List<Guid>();
            for (int i = 0; i < points.Count; i++)
            {
                Point3d point = points[i];
                Guid AddedGeo = doc.Objects.AddPoint(point, objAtt);
                Guids.Add(AddedGeo);
            }
            SaveGuidsToDocument(Guids, matName, layerName);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Same replace-and-record flow for curves. This overload does not redraw, so the new
        /// curves appear on the next redraw.
        /// </summary>
        public static void AddToLayer(Color col, string matName, string layerName, List<Curve> crvs, string relativeLayer = "", int wiredensity = -1)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            if (relativeLayer != StringTable.GetCachedString279())
            {
                Layer foundLayer = doc.Layers.FindName(relativeLayer);
                if (foundLayer != null)
                {
                    objAtt.LayerIndex = foundLayer.Index;
                }
            }
            List<Guid> GuidsToRemove = ReadGuidEntries(matName);
            if (GuidsToRemove.Count > 0)
            {
                DeleteRhinoItem(GuidsToRemove);
            }
            List<Guid> Guids = new List<Guid>();
            for (int i = 0; i < crvs.Count; i++)
            {
                Curve thisItem = crvs[i];
                if (thisItem != null)
                {
                    Guid AddedGeo = doc.Objects.Add(thisItem, objAtt);
                    Guids.Add(AddedGeo);
                }
            }
            SaveGuidsToDocument(Guids, matName, layerName);
        }
        /// <summary>
        /// Same flow for breps; null entries are skipped and get no recorded id.
        /// </summary>
        public static void AddToLayer(Color col, string matName, string layerName, List<Brep> crvs, string relativeLayer = "", int wiredensity = -1)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            if (relativeLayer != StringTable.GetCachedString279())
            {
                Layer foundLayer = doc.Layers.FindName(relativeLayer);
                if (foundLayer != null)
                {
                    objAtt.LayerIndex = foundLayer.Index;
                }
            }
            List<Guid> GuidsToRemove = ReadGuidEntries(matName);
            if (GuidsToRemove.Count > 0)
            {
                DeleteRhinoItem(GuidsToRemove);
            }
            List<Guid> Guids = new List<Guid>();
            for (int i = 0; i < crvs.Count; i++)
            {
                Brep thisItem = crvs[i];
                if (thisItem != null)
                {
                    Guid AddedGeo = doc.Objects.Add(thisItem, objAtt);
                    Guids.Add(AddedGeo);
                }
            }
            SaveGuidsToDocument(Guids, matName, layerName);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Same flow for line curves, followed by a redraw.
        /// </summary>
        public static void AddToLayer(Color col, string matName, string layerName, List<LineCurve> crvs, string relativeLayer = "", int wiredensity = -1)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            ObjectAttributes objAtt = new ObjectAttributes();
            objAtt.ObjectColor = col;
            objAtt.WireDensity = wiredensity;
            objAtt.ColorSource = ObjectColorSource.ColorFromObject;
            if (relativeLayer != StringTable.GetCachedString279())
            {
                Layer foundLayer = doc.Layers.FindName(relativeLayer);
                if (foundLayer != null)
                {
                    objAtt.LayerIndex = foundLayer.Index;
                }
            }
            List<Guid> GuidsToRemove = ReadGuidEntries(matName);
            if (GuidsToRemove.Count > 0)
            {
                DeleteRhinoItem(GuidsToRemove);
            }
            List<Guid> Guids = new List<Guid>();
            for (int i = 0; i < crvs.Count; i++)
            {
                LineCurve thisItem = crvs[i];
                if (thisItem != null)
                {
                    Guid AddedGeo = doc.Objects.Add(thisItem, objAtt);
                    Guids.Add(AddedGeo);
                }
            }
            SaveGuidsToDocument(Guids, matName, layerName);
            RhinoDoc.ActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Same parsing as LoadGuidsFromDocument, but against the active document. It returns an
        /// empty list when no document is open, and values that fail to parse are skipped.
        /// </summary>
        public static List<Guid> ReadGuidEntries(string stringLocation)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<Guid> GuidsToReturn = new List<Guid>();
            if (doc != null)
            {
                string[] entries = doc.Strings.GetEntryNames(stringLocation);
                if (entries.Length > 0)
                {
                    for (int i = 0; i < entries.Length; i++)
                    {
                        string storedString = doc.Strings.GetValue(stringLocation, entries[i]);

                        try
                        {
                            Guid newGuid = Guid.Parse(storedString);
                            GuidsToReturn.Add(newGuid);
                        }
                        catch
                        {

                        }

                    }
                }
            }
            return GuidsToReturn;
        }
        /// <summary>
        /// Each stored id is made visible and then deleted, both with the true flag. The bool
        /// results are not checked, so ids that no longer match an object are passed over without
        /// error.
        /// </summary>
        static void DeleteRhinoItem(List<Guid> guids)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            for (int i = 0; i < guids.Count; i++)
            {
                doc.Objects.Show(guids[i], true);
                doc.Objects.Delete(guids[i], true);
            }
        }
        
        /// <summary>
        /// Reads one Grasshopper input, looked up by the name from
        /// StringTable.GetCachedString231(), as an object wrapper and casts its Value to SailData.
        /// </summary>
        public static SailData GetSailData(IGH_DataAccess da)
        {
            Grasshopper.Kernel.Types.GH_ObjectWrapper GHobjsWrap = new Grasshopper.Kernel.Types.GH_ObjectWrapper();
            // The bool result of GetData is ignored; if the input is absent, the wrapper created
            // above stays in place with its default Value.
            da.GetData(StringTable.GetCachedString231(), ref GHobjsWrap);
            if (GHobjsWrap != null)
            {
                // A wrapper whose Value is some other non-null type makes this cast throw
                // InvalidCastException.
                SailData sail = (SailData)GHobjsWrap.Value;
                return sail;        
            }
            return null;
        }

        #endregion
    }
}
