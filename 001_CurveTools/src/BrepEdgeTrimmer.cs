/*
 * Finds where the edge curves cross the start and end curves, or the first brep's own edges, and
 * stores those crossings as StartPoint and EndPoint. It then derives StartPointB and EndPointB,
 * which lie offsetDist along the start and end curves. TrimFirst or TrimSecond chooses which end
 * comes from a brep edge rather than from a start or end curve. RefreshIntersections fills the
 * points, AssignEdgeNearPoint can append the matching brep edge to StartCurves or EndCurves, and
 * UpdateEndPoints reads those points and the first entry of each list. TranslateAll and RotateAll
 * move the breps, curves and the four points together in place. CurveGeometryHelpers adds static
 * list filtering and tangent, normal and line-hit queries on curves.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;
namespace CurveTools { public class BrepEdgeTrimmer {

        /// <summary>
        /// Only FirstBrep's edges are searched when a trim flag is set; SecondBrep is only moved by
        /// TranslateAll and RotateAll.
        /// </summary>
        public Brep FirstBrep { get => this.firstBrep; set => this.firstBrep = value; }
        private Brep firstBrep = null;
        public Brep SecondBrep { get => this.secondBrep; set => this.secondBrep = value; }
        private Brep secondBrep = null;
        /// <summary>
        /// Each edge curve is extended 500 units at both ends with straight segments before
        /// intersecting, so crossings just beyond its ends are still found.
        /// </summary>
        public List<Curve> EdgeCurves { get => this.edgeCurves; set => this.edgeCurves = value; }
        private List<Curve> edgeCurves = new List<Curve>();
        public List<Curve> OuterCurves { get => this.outerCurves; set => this.outerCurves = value; }
        private List<Curve> outerCurves = new List<Curve>();
        public List<Curve> StartCurves { get => this.startCurves; set => this.startCurves = value; }
        private List<Curve> startCurves = new List<Curve>();
        public List<Curve> EndCurves { get => this.endCurves; set => this.endCurves = value; }
        private List<Curve> endCurves = new List<Curve>();
        public Point3d StartPoint { get => this.startPoint; set => this.startPoint = value; }
        private Point3d startPoint;
        public Point3d EndPoint { get => this.endPoint; set => this.endPoint = value; }
        private Point3d endPoint;
        public Point3d StartPointB { get => this.startPointB; set => this.startPointB = value; }
        private Point3d startPointB;
        public Point3d EndPointB { get => this.endPointB; set => this.endPointB = value; }
        private Point3d endPointB;
        public bool TrimFirst { get => this.trimFirst; set => this.trimFirst = value; }
        private bool trimFirst = false;
        public bool TrimSecond { get => this.trimSecond; set => this.trimSecond = value; }
        private bool trimSecond = false;
        public Vector3d Direction { get => this.direction; set => this.direction = value; }
        private Vector3d direction;
        public Point3d CenterPoint { get => this.centerPoint; set => this.centerPoint = value; }
        private Point3d centerPoint;
        public Point3d CenterPointB { get => this.centerPointB; set => this.centerPointB = value; }
        private Point3d centerPointB;
        public Point3d CenterPointC { get => this.centerPointC; set => this.centerPointC = value; }
        private Point3d centerPointC;

        public BrepEdgeTrimmer() { }

        /// <summary>
        /// Points are only overwritten when a hit exists, so a missing crossing leaves the previous
        /// StartPoint or EndPoint in place. The method returns true on every path.
        /// </summary>
        public bool RefreshIntersections()
        {
            List<Curve> brepEdges = new List<Curve>();
            // Brep edges are converted only when a trim flag is set; otherwise brepEdges stays
            // empty.
            if (this.TrimFirst | this.TrimSecond)
            {
                foreach (BrepEdge edge in this.FirstBrep.Edges)
                    brepEdges.Add(edge.ToNurbsCurve());
            }
            List<Point3d> startHits = this.GetIntersectionPoints(this.EdgeCurves, this.StartCurves);
            List<Point3d> endHits = this.GetIntersectionPoints(this.EdgeCurves, this.EndCurves);
            if (this.TrimFirst)
            {
                // With TrimFirst the end comes from the end curves and the start from a brep edge.
                if (endHits.Count > 0)
                    this.EndPoint = endHits[0];
                // The loop keeps the last edge hit that differs from EndPoint. For example, hits
                // A, EndPoint and B give StartPoint B. The comparison is exact coordinate
                // equality, with no tolerance.
                List<Point3d> edgeHits = this.GetIntersectionPoints(this.EdgeCurves, brepEdges);
                if (edgeHits.Count > 0)
                {
                    for (int index = 0; index < edgeHits.Count; ++index)
                    {
                        if (edgeHits[index] != this.EndPoint)
                            this.StartPoint = edgeHits[index];
                    }
                }
            }
            else if (this.TrimSecond)
            {
                // This mirrors the TrimFirst branch: the start comes from the start curves, and
                // the end is the last brep-edge hit that differs from StartPoint.
                if (startHits.Count > 0)
                    this.StartPoint = startHits[0];
                List<Point3d> edgeHits = this.GetIntersectionPoints(this.EdgeCurves, brepEdges);
                if (edgeHits.Count > 0)
                {
                    for (int index = 0; index < edgeHits.Count; ++index)
                    {
                        if (edgeHits[index] != this.StartPoint)
                            this.EndPoint = edgeHits[index];
                    }
                }
            }
            else
            {
                // Without trim flags, both ends take the first hit against their own curve lists.
                if (startHits.Count > 0)
                    this.StartPoint = startHits[0];
                if (endHits.Count > 0)
                    this.EndPoint = endHits[0];
            }
            return true;
        }

        /// <summary>
        /// Needs OuterCurves[0] to exist. TrimFirst needs EndCurves[0], TrimSecond needs
        /// StartCurves[0], and the plain case needs both. The other end is skipped under a trim
        /// flag when its list is empty.
        /// </summary>
        public bool UpdateEndPoints(double offsetDist)
        {
            if (this.TrimFirst)
            {
                this.EndPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.EndPoint, this.EndCurves[0], offsetDist);
                if (this.StartCurves.Count != 0)
                    this.StartPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.StartPoint, this.StartCurves[0], offsetDist);
            }
            else if (this.TrimSecond)
            {
                this.StartPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.StartPoint, this.StartCurves[0], offsetDist);
                if (this.EndCurves.Count != 0)
                    this.EndPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.EndPoint, this.EndCurves[0], offsetDist);
            }
            else
            {
                this.StartPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.StartPoint, this.StartCurves[0], offsetDist);
                this.EndPointB = this.GetOffsetPointOnCurve(this.OuterCurves[0], this.EndPoint, this.EndCurves[0], offsetDist);
            }
            return true;
        }

        /// <summary>
        /// Returns the point on nearbyVerti at distance offsetDist from edgeHori that lies nearest
        /// to whichever end of axisHori is closer to edgeHori. Ties go to PointAtEnd.
        /// </summary>
        private Point3d GetOffsetPointOnCurve(Curve axisHori, Point3d edgeHori, Curve nearbyVerti, double offsetDist)
        {
            Point3d point3d1 = new Point3d();
            Point3d point3d2 = new Point3d();
            if (axisHori.PointAtStart.DistanceTo(edgeHori) < axisHori.PointAtEnd.DistanceTo(edgeHori))
                point3d2 = axisHori.PointAtStart;
            else
                point3d2 = axisHori.PointAtEnd;
            // The circle is centred on edgeHori in a plane parallel to world XY. For example, with
            // centre (0,0,0), radius 5 and a vertical line x=0 as nearbyVerti, the hits are (0,5)
            // and (0,-5); if the chosen axis end is at (0,10), the result is (0,5).
            CurveIntersections curveIntersections= Rhino.Geometry.Intersect.Intersection.CurveCurve(nearbyVerti, new Circle(edgeHori, offsetDist).ToNurbsCurve(), 0.001, 0.1);
            List<Point3d> point3dList = new List<Point3d>();
            foreach (IntersectionEvent intersectionEvent in curveIntersections)
            {
                if (intersectionEvent.IsPoint)
                    point3dList.Add(intersectionEvent.PointA);
            }
            List<double> doubleList = new List<double>();
            for (int index = 0; index < point3dList.Count; ++index)
            {
                double num = point3dList[index].DistanceTo(point3d2);
                doubleList.Add(num);
            }
            // This is a linear scan for the smallest distance, and the first of equal minima wins.
            double num1 = double.MaxValue;
            int num2 = 0;
            for (int index = 0; index < doubleList.Count; ++index)
            {
                if (doubleList[index] < num1)
                {
                    num1 = doubleList[index];
                    num2 = index;
                }
            }
            // With no intersection events num2 stays 0 while the list is empty, so the origin
            // (0,0,0) is returned.
            if (point3dList.Count > num2)
                point3d1 = point3dList[num2];
            else
                point3d1 = new Point3d(0.0, 0.0, 0.0);
            return point3d1;
        }

        /// <summary>
        /// Collects every point crossing between each extended anch curve and each cur curve, in
        /// anch-then-cur order. Null curves, and extensions that return null, are skipped. PointA
        /// lies on the cur curve.
        /// </summary>
        private List<Point3d> GetIntersectionPoints(List<Curve> anch, List<Curve> cur)
        {
            List<Point3d> point3dList = new List<Point3d>();
            for (int index = 0; index < anch.Count; ++index)
            {
                Curve curve = null;
                if (anch[index] != null)
                    curve = anch[index].Extend(CurveEnd.Both, 500.0, CurveExtensionStyle.Line);
                for (int curIndex = 0; curIndex < cur.Count; ++curIndex)
                {
                    if (cur[curIndex] != null && curve != null)
                    {
                        // 0.001 is the intersection tolerance and 0.1 the overlap tolerance;
                        // overlap events are ignored below.
                        CurveIntersections curveIntersections= Rhino.Geometry.Intersect.Intersection.CurveCurve(cur[curIndex], curve, 0.001, 0.1);
                        foreach (IntersectionEvent intersectionEvent in curveIntersections)
                        {
                            if (intersectionEvent.IsPoint)
                                point3dList.Add(intersectionEvent.PointA);
                        }
                    }
                }
            }
            return point3dList;
        }

        /// <summary>
        /// Moves only in the XY plane. The curves and breps are changed in place, so callers
        /// holding the same objects see them move. A null curve in any list would throw here.
        /// </summary>
        public void TranslateAll(double moveX, double moveY)
        {
            if (this.FirstBrep != null)
                this.FirstBrep.Translate(moveX, moveY, 0.0);
            if (this.SecondBrep != null)
                this.SecondBrep.Translate(moveX, moveY, 0.0);
            for (int index = 0; index < this.EdgeCurves.Count; ++index)
                this.EdgeCurves[index].Translate(moveX, moveY, 0.0);
            for (int index = 0; index < this.OuterCurves.Count; ++index)
                this.OuterCurves[index].Translate(moveX, moveY, 0.0);
            for (int index = 0; index < this.StartCurves.Count; ++index)
                this.StartCurves[index].Translate(moveX, moveY, 0.0);
            for (int index = 0; index < this.EndCurves.Count; ++index)
                this.EndCurves[index].Translate(moveX, moveY, 0.0);
            // Adding a Point3d offset shifts each point by (moveX, moveY, 0). Centre points and
            // Direction are not moved.
            this.StartPoint += new Point3d(moveX, moveY, 0.0);
            this.EndPoint += new Point3d(moveX, moveY, 0.0);
            this.StartPointB += new Point3d(moveX, moveY, 0.0);
            this.EndPointB += new Point3d(moveX, moveY, 0.0);
        }

        /// <summary>
        /// Rotates by angle in radians about a vertical axis through basePt.
        /// </summary>
        public void RotateAll(double angle, Point3d basePt)
        {
            if (this.FirstBrep != null)
                this.FirstBrep.Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            if (this.SecondBrep != null)
                this.SecondBrep.Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            for (int index = 0; index < this.EdgeCurves.Count; ++index)
                this.EdgeCurves[index].Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            for (int index = 0; index < this.OuterCurves.Count; ++index)
                this.OuterCurves[index].Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            for (int index = 0; index < this.StartCurves.Count; ++index)
                this.StartCurves[index].Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            for (int index = 0; index < this.EndCurves.Count; ++index)
                this.EndCurves[index].Rotate(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            // Points are structs, so they are rotated through a Transform and reassigned, not
            // rotated in place.
            Transform transform = Transform.Rotation(angle, new Vector3d(0.0, 0.0, 1.0), basePt);
            this.StartPoint = transform * this.StartPoint;
            this.EndPoint = transform * this.EndPoint;
            this.StartPointB = transform * this.StartPointB;
            this.EndPointB = transform * this.EndPointB;
        }

        /// <summary>
        /// Finds the FirstBrep edge passing within 0.01 of StartPoint (TrimFirst) or EndPoint
        /// (TrimSecond) and appends it to StartCurves or EndCurves. If several edges match, the
        /// last one wins. Appending means UpdateEndPoints uses this edge only when the list was
        /// empty before.
        /// </summary>
        public void AssignEdgeNearPoint()
        {
            Point3d point3d = Point3d.Unset;
            if (this.TrimFirst)
                point3d = this.StartPoint;
            // When both flags are set, the search uses EndPoint, yet the TrimFirst branch below
            // still adds the edge to StartCurves.
            if (this.TrimSecond)
                point3d = this.EndPoint;
            if (this.TrimFirst | this.TrimSecond)
            {
                int index1 = 0;
                bool flag = false;
                for (int index2 = 0; index2 < this.FirstBrep.Edges.Count; ++index2)
                {
                    if (IsPointOnCurve(this.FirstBrep.Edges[index2], point3d, 0.01))
                    {
                        index1 = index2;
                        flag = true;
                    }
                }
                if (flag)
                {
                    if (this.TrimFirst)
                    {
                        this.StartCurves.Add(this.FirstBrep.Edges[index1]);
                        return;
                    }
                    if (this.TrimSecond)
                        this.EndCurves.Add(this.FirstBrep.Edges[index1]);
                }
            }
        }

        /// <summary>
        /// Tests whether the closest point on anchor lies within epsilon of pt. A null or invalid
        /// curve, or an invalid point such as Point3d.Unset, gives false.
        /// </summary>
        private static bool IsPointOnCurve(Curve anchor, Point3d pt, double epsilon)
        {
            if (anchor != null && anchor.IsValid && pt.IsValid)
            {
                // Epsilon is clamped to a small positive floor, so zero or negative tolerances
                // still allow near-exact matches.
                if (epsilon < 2.3283064365386963e-10)
                    epsilon = 2.3283064365386963e-10;
                if (anchor.ClosestPoint(pt, out double t) && pt.DistanceTo(anchor.PointAt(t)) <= epsilon)
                    return true;
            }
            return false;
        }
    }

}

namespace CurveTools { public class CurveGeometryHelpers {

        public CurveGeometryHelpers() { }

        /// <summary>
        /// Keeps each src item whose paired filter flag is true, in order. Zip stops at the shorter
        /// list, so extra items in either list are dropped.
        /// </summary>
        public static List<T0> SelectWhere<T0>(List<bool> filter, List<T0> src)
        {
            List<T0> objList = new List<T0>();
            foreach (var tuple in Enumerable.Zip<bool, T0, Tuple<bool, T0>>(filter, src, (item1, item2) => Tuple.Create<bool, T0>(item1, item2)))
            {
                bool selected = tuple.Item1;
                T0 obj = tuple.Item2;
                if (selected)
                    objList.Add(obj);
            }
            return objList;
        }

        /// <summary>
        /// Returns the unit tangent at the curve point closest to localpt, turned a quarter turn
        /// clockwise about world Z. For example, tangent (1,0,0) becomes (0,-1,0). The ClosestPoint
        /// result is not checked.
        /// </summary>
        public static Vector3d GetCurveNormal(Curve input, Point3d localpt)
        {
            Vector3d zaxis = new Vector3d(0.0, 0.0, 1.0);
            input.ClosestPoint(localpt, out double t);
            Vector3d tangentAt = input.TangentAt(t);
            tangentAt.Unitize();
            tangentAt.Rotate(-1.5707963267948966, zaxis);
            return tangentAt;
        }

        public static Vector3d GetCurveTangent(Curve input, Point3d localpt)
        {
            input.ClosestPoint(localpt, out double t);
            Vector3d tangentAt = input.TangentAt(t);
            tangentAt.Unitize();
            return tangentAt;
        }

        /// <summary>
        /// Casts a segment from localpt along dir scaled by lenLimit and returns the first
        /// intersection event's point on input. For example, dir (1,0,0) with lenLimit 50 covers
        /// localpt to localpt+(50,0,0).
        /// </summary>
        public static Point3d FindLineIntersection(Curve input, Point3d localpt, Vector3d dir, int lenLimit)
        {
            dir = dir * (double) lenLimit;
            Line line = new Line(localpt, dir);
            // Both the intersection and overlap tolerances are 20 units, so near misses within
            // that distance also count.
            CurveIntersections curveIntersections = Rhino.Geometry.Intersect.Intersection.CurveLine(input, line, 20.0, 20.0);
            Point3d pointA;
            // A null result yields the far-off point (-100000,-100000,-100000), which callers can
            // test for.
            if (curveIntersections != null)
                pointA = curveIntersections[0].PointA;
            else
                pointA = new Point3d(-100000.0, -100000.0, -100000.0);
            return pointA;
        }
    }

}
