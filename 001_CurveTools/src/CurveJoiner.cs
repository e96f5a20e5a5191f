using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CurveTools
{
    /// <summary>
    /// Helpers that extend a set of section curves until they meet and join them into closed
    /// outlines.
    /// </summary>
    public class CurveJoiner
    {
        #region std
        #region section level 
        /// <summary>
        /// With lineExtensionOnly false, joins using the smooth-plus-line extension first and
        /// retries with plain line extension if any result stays open.
        /// </summary>
        public static List<Curve> JoinGaps(List<Curve> crvs, double gap = 500, bool lineExtensionOnly = false)
        {
            // One closed curve is already an outline and is returned unchanged.
            if (crvs.Count == 1 && crvs[0].IsClosed == true)
            {
                return crvs;
            }

            // Snapshot of the inputs; the inner passes overwrite entries of crvs in place, so the
            // retry extends from orgcrvs rather than the already extended curves.
            List<Curve> orgcrvs = new List<Curve>(crvs);

            if (lineExtensionOnly == true)
            {
                return JoinGaps(crvs, orgcrvs, gap, false);
            }
            else
            {
                List<Curve> closedCrvs = JoinGaps(crvs, orgcrvs, gap, true);

                bool IsOpen = false;
                foreach (var item in closedCrvs)
                {
                    if (item.IsClosed == false)
                    {
                        IsOpen = true;
                        break;
                    }
                }

                //compensate for wrong extension of curves 
                if (IsOpen == true && closedCrvs.Count > 0)
                {
                    // re extend the origin level curves
                    closedCrvs = JoinGaps(crvs, orgcrvs, gap, false);
                }
                return closedCrvs;
            }
        }

        /// <summary>
        /// Section level with extension
        /// </summary>
        /// <param name="gap"></param>
        /// <param name="smoothExtension"></param>
        /// <returns></returns>
        private static List<Curve> JoinGaps(List<Curve> crvs, List<Curve> orgcrvs, double gap, bool smoothExtension)
        {
            // A single open curve is closed through its own extended self intersection instead.
            if (crvs.Count == 1)
            {
                return FillGaps(crvs[0], gap);
            }

            List<Curve> extendedCurves = ExtendAndTrimCurves(crvs, orgcrvs, gap, smoothExtension);

            List<Point3d> junctionPoints = JunctionPoints(extendedCurves);


            // With no junction where three or more parts meet, the trimmed curves are just joined
            // as they are.
            if (junctionPoints.Count == 0)
            {
                Curve[] tempCurves01 = Curve.JoinCurves(extendedCurves);
                List<Curve> tempCurves01_list = new List<Curve>();
                tempCurves01_list.AddRange(tempCurves01);
                return tempCurves01_list;
            }
            return ExtractCurves(extendedCurves, orgcrvs, junctionPoints);
        }

        /// <summary>
        /// extend all the curve of a list of curves to reach an intended distance
        /// </summary>
        /// <param name="crvs">list of linear curves</param>
        /// <param name="len"></param>
        /// <returns></returns>
        private static List<Curve> ExtendAndTrimCurves(List<Curve> crvs, List<Curve> orgcrvs, double len = 500, bool smoothExtension = true)
        {
            List<Curve> extendedCurves = new List<Curve>();


            //create space at all extremeties
            for (int i = 0; i < crvs.Count; i++)
            {
                // Overwrites the caller's list entries; smoothExtension rebuilds and adds 50 smooth
                // plus 450 straight units, otherwise the original is extended straight by len.
                if (smoothExtension == true)
                {
                    crvs[i] = ExtendKeepingOriginal(crvs[i], 50, 450);
                }
                else
                {
                    crvs[i] = orgcrvs[i].Extend(CurveEnd.Both, len, CurveExtensionStyle.Line);
                }
            }

            // extend
            for (int i = 0; i < crvs.Count; i++)
            {
                List<Point3d> pointSFromOtherCurves = new List<Point3d>();

                for (int j = 0; j < crvs.Count; j++)
                {
                    if (i != j)
                    {
                        var ci = crvs[i];
                        var cj = crvs[j];

                        // Math.Pow(10, 0) is 1, so both tolerances are 0.001.
                        CurveIntersections ids = Intersection.CurveCurve(ci, cj, Math.Pow(10, 0) * 0.001, Math.Pow(10, 0) * 0.001);

                        foreach (Rhino.Geometry.Intersect.IntersectionEvent item in ids)
                        {
                            if (item.IsPoint)
                            {
                                pointSFromOtherCurves.Add(item.PointA);
                            }
                        }
                    }
                }
                // A curve crossing the others fewer than twice is dropped, so the result can hold
                // fewer curves than the input.
                if (pointSFromOtherCurves.Count >= 2)
                {
                    Curve c = TrimExtendCurve(crvs[i], pointSFromOtherCurves);
                    extendedCurves.Add(c);
                }

            }

            return new List<Curve>(extendedCurves);
        }

        /// <summary>
        /// find intersection points of a list of curve with each other
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        private static List<Point3d> JunctionPoints(List<Curve> curves)
        {
            List<Point3d> pointSFromOtherCurves = new List<Point3d>();

            //iterate to fetch crv1
            for (int i = 0; i < curves.Count; i++)
            {
                //iterate to fetch crv2
                //i+1 to not repeat the same curve pair
                for (int j = i + 1; j < curves.Count; j++)
                {
                    Curve ci = curves[i].Extend(CurveEnd.Both, 20, CurveExtensionStyle.Line);
                    Curve cj = curves[j].Extend(CurveEnd.Both, 20, CurveExtensionStyle.Line);


                    var intersections = Intersection.CurveCurve(ci, cj, 0.1, 0.1);

                    foreach (Rhino.Geometry.Intersect.IntersectionEvent item in intersections)
                    {
                        if (item.IsPoint)
                        {
                            Point3d pt = item.PointA;
                            int counts = IntersectionCount(curves, pt, 0.01);

                            //keep only points where at least three curve parts meet
                            if (counts >= 3)
                            {
                                pointSFromOtherCurves.Add(pt);
                            }
                        }
                    }
                }
            }

            return pointSFromOtherCurves;
        }


        /// <summary>
        /// Splits at the junctions and keeps only the selected parts: at a junction with three or
        /// more parts, those overlapping an original curve by the ratio; at smaller ones, all
        /// touching parts; plus every part with no end on a junction.
        /// </summary>
        private static List<Curve> ExtractCurves(List<Curve> extendedCrvs, List<Curve> orgcrvs, List<Point3d> junctionPoints)
        {
            List<Curve> tempCurves02 = SplitAll(extendedCrvs, junctionPoints);

            HashSet<int> rems = new HashSet<int>();

            foreach (Point3d ri in junctionPoints)
            {
                List<int> indices = CurveIndicesAtPoint(tempCurves02, ri, 0.01);
                if (indices.Count >= 3)
                {
                    foreach (int ii in indices)
                    {
                        if (OverlapsByRatio(tempCurves02[ii], orgcrvs, 0.15))
                        {
                            rems.Add(ii);
                        }
                    }
                }
                else
                {
                    rems.UnionWith(indices);
                }
            }

            for (int j = 0; j < tempCurves02.Count; j++)
            {
                if (PointConnectedToEnd(tempCurves02[j], junctionPoints, 0.01) == false)
                {
                    rems.Add(j);
                }
            }



            List<Curve> keptParts = new List<Curve>();

            foreach (int i in rems)
            {
                keptParts.Add(tempCurves02[i]);
            }
            // Parts are joined with a 0.5 tolerance, looser than the 0.01 used to match ends.
            return new List<Curve>(Curve.JoinCurves(keptParts, 0.5));
        }


        /// <summary>
        /// True when some overlap with an original curve has a length ratio to crv1 above the given ratio,
        /// e.g. an overlap of 20 on a part of length 100 gives 0.2 &gt; 0.15.
        /// </summary>
        private static bool OverlapsByRatio(Curve crv1, List<Curve> crvs, double ratio = .15)
        {
            foreach (Curve c in crvs)
            {
                var IEs = Intersection.CurveCurve(crv1, c, 0.1, 0.5);
                if (IEs != null && IEs.Any(x => x.IsOverlap))
                {
                    foreach (Rhino.Geometry.Intersect.IntersectionEvent item in IEs)
                    {
                        if (item.IsOverlap)
                        {
                            // The straight distance between the overlap ends is used as its
                            // length, so curved overlaps count as shorter.
                            double L01 = item.PointA.DistanceTo(item.PointA2);
                            double L02 = crv1.GetLength();
                            if (Math.Min(L01, L02) / Math.Max(L01, L02) > ratio)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }







        /// <summary>
        /// fetch the number of intersections cross that point
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="pointP"></param>
        /// <returns></returns>
        private static int IntersectionCount(List<Curve> curves, Point3d pointP, double tolerance = .01)
        {
            int count = 0;
            // only curves within tolerance
            List<Point3d> points = new List<Point3d>(); points.Add(pointP);
            List<Curve> xs = SplitAll(curves, points);

            foreach (var x in xs)
            {
                double t;
                if (x.ClosestPoint(pointP, out t))
                {
                    if (x.PointAt(t).DistanceTo(pointP) < tolerance)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// check if a curve starts or ends at one of the points
        /// </summary>
        /// <param name="crv">curve to check</param>
        /// <param name="pts">intersection points</param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private static bool PointConnectedToEnd(Curve crv, List<Point3d> pts, double tolerance = 0.01)
        {
            // Matches only curve ends, not interior points.
            for (int i = 0; i < pts.Count; i++)
            {
                if ((crv.PointAtStart.DistanceTo(pts[i]) < tolerance) || (crv.PointAtEnd.DistanceTo(pts[i]) < tolerance))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// fetch the indices of the curves that start or end at a point
        /// </summary>
        /// <param name="crvs">curve list</param>
        /// <param name="pt">intersection point</param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private static List<int> CurveIndicesAtPoint(List<Curve> crvs, Point3d pt, double tolerance = 0.01)
        {
            List<int> indices = new List<int>();
            for (int i = 0; i < crvs.Count; i++)
            {
                if ((crvs[i].PointAtStart.DistanceTo(pt) < tolerance) || (crvs[i].PointAtEnd.DistanceTo(pt) < tolerance))
                {
                    indices.Add(i);
                }
            }

            return indices;
        }
        #endregion

        /// <summary>
        /// split every curve of a list at the points lying on it
        /// </summary>
        public static List<Curve> SplitAll(List<Curve> crvs, List<Point3d> pts)
        {
            List<Curve> bodyCurves = new List<Curve>();
            for (int i = 0; i < crvs.Count; i++)
            {
                bodyCurves.AddRange(SplitAtPoints(crvs[i], pts));
            }
            return bodyCurves;
        }

        /// <summary>
        /// split a curve at the points lying on it
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="intersections"></param>
        /// <returns></returns>
        public static List<Curve> SplitAtPoints(Curve curve, List<Point3d> intersections)
        {
            List<Curve> parts = new List<Curve>();

            List<double> doubles = new List<double>();
            for (int i = 0; i < intersections.Count; i++)
            {
                double t;
                curve.ClosestPoint(intersections[i], out t);
                // Math.Pow(10, 0) * 1 is 1, so only points within 1 unit of the curve become split
                // parameters.
                if (curve.PointAt(t).DistanceTo(intersections[i]) < Math.Pow(10, 0) * 1)
                {
                    doubles.Add(t);
                }
            }

            if (doubles.Count > 0)
            {
                parts.AddRange(curve.Split(doubles));
            }
            else
            {
                parts.Add(curve);
            }
            return parts;
        }

        /// <summary>
        /// split a curve at the parameters closest to the points
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="intersections"></param>
        /// <returns></returns>
        private static List<Curve> SplitAtAllPoints(Curve curve, List<Point3d> intersections)
        {
            List<Curve> parts = new List<Curve>();

            List<double> ts = new List<double>();
            for (int i = 0; i < intersections.Count; i++)
            {
                double t;
                curve.ClosestPoint(intersections[i], out t);
                ts.Add(t);
            }

            Curve[] retrievedCurves = curve.Split(ts);
            parts.AddRange(retrievedCurves);
            return parts;
        }


        /// <summary>
        /// trim a curve to the part between its outermost intersection points
        /// </summary>
        /// <param name="SrfCrv"></param>
        /// the interdected  curve
        /// <param name="intersections"></param>
        /// intersection points recieved from extended curves
        /// <returns></returns>
        private static Curve TrimExtendCurve(Curve SrfCrv, List<Point3d> intersections)
        {
            Curve midCurve = null;
            if (intersections.Count >= 2)
            {
                // Point3d.Unset marks a point not yet found.
                Point3d start = Point3d.Unset;
                Point3d end = Point3d.Unset;
                double s = double.MaxValue, e = double.MinValue;
                for (int i = 0; i < intersections.Count; i++)
                {
                    double t;

                    SrfCrv.ClosestPoint(intersections[i], out t);

                    if (t < s)
                    {
                        //closest(s) 
                        s = t;
                        start = intersections[i];
                    }

                    if (t > e)
                    {
                        //longest(e) 
                        e = t;
                        end = intersections[i];
                    }
                }

                if (end.IsValid && start.IsValid)
                {
                    List<Point3d> ends = new List<Point3d>(2);
                    ends.Add(start);
                    ends.Add(end);

                    List<Curve> parts = SplitAtAllPoints(SrfCrv, ends);
                    bool foundCurve = false;
                    // A part ending at the two extremes in either direction is taken; if none
                    // does, the whole curve is returned.
                    for (int i = 0; i < parts.Count; i++)
                    {
                        // st to start- end to end
                        if (parts[i].PointAtStart.DistanceTo(start) < .1 &&
                        parts[i].PointAtEnd.DistanceTo(end) < .1)
                        {
                            midCurve = parts[i];
                            foundCurve = true;
                        }
                        //st to end - end to start
                        else if (parts[i].PointAtStart.DistanceTo(end) < .1 &&
                        parts[i].PointAtEnd.DistanceTo(start) < .1)
                        {
                            midCurve = parts[i];
                            foundCurve = true;
                        }

                    }
                    if (foundCurve == true)
                    {
                        return midCurve;
                    }
                    else
                    {
                        return SrfCrv;
                    }

                }
                return SrfCrv;
            }
            return midCurve;
        }

        /// <summary>
        /// extend a curve from both ends 
        /// </summary>
        /// <param name="SrfCrv"></param>
        /// <param name="extendL"></param>
        /// <param name="space"></param>
        /// <returns></returns>
        private static Curve ExtendKeepingOriginal(Curve SrfCrv, double extendL, double space)
        {
            Point3d pstart = SrfCrv.PointAtStart;
            Point3d pend = SrfCrv.PointAtEnd;

            // Rebuilding to 100 points gives the smooth extension a tangent to follow.
            Curve rebuiltCurve = SrfCrv.Rebuild(100, SrfCrv.Degree, true);

            Curve c = rebuiltCurve.Extend(CurveEnd.Both, extendL, CurveExtensionStyle.Smooth);

            c = c.Extend(CurveEnd.Both, space, CurveExtensionStyle.Line);

            double t1;
            c.ClosestPoint(pstart, out t1);

            double t2;
            c.ClosestPoint(pend, out t2);

            Curve c01 = c.Trim(c.Domain.T0, t1);
            Curve c02 = c.Trim(t2, c.Domain.T1);

            ///join curves
            Curve[] jcrvs = Curve.JoinCurves(new Curve[] { c01, SrfCrv, c02 }, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            // If the join fails, or leaves the pieces apart, the original curve is returned
            // unextended.
            if (jcrvs.Length != 1) { return SrfCrv; }
            return jcrvs[0];
        }

        /// <summary>
        /// extend a curve to its self intersection and close it
        /// </summary>
        /// <param name="SrfCrv"></param>
        /// <param name="gapLength"></param>
        /// <returns></returns>
        private static List<Curve> FillGaps(Curve SrfCrv, double gapLength)
        {
            List<Curve> joinedCurves = new List<Curve>();

            //query intersections-from self intersections / rather extend by itself to self - internal curves
            var intersections1 = Rhino.Geometry.Intersect.Intersection.CurveSelf(SrfCrv.Extend(CurveEnd.Both, gapLength, CurveExtensionStyle.Line), 0.5);

            List<Point3d> pts = new List<Point3d>();
            foreach (Rhino.Geometry.Intersect.IntersectionEvent item in intersections1)
            {
                if (item.IsPoint)
                {
                    pts.Add(item.PointA);
                }
            }

            if (pts.Count > 0)
            {
                Point3d p = pts[0];
                Curve closedCurve = SrfCrv.Extend(CurveEnd.Both, CurveExtensionStyle.Line, p);
                // MakeClosed closes only ends within 0.5 of each other; its result is not checked,
                // so an open curve can still be returned.
                closedCurve.MakeClosed(0.5);
                joinedCurves.Add(closedCurve);
            }
            return joinedCurves;
        }
        #endregion
    }
}
