/*
 * Models a flat Brep piece for layout work. BrepProfile wraps a Brep, finds its corner vertices,
 * and moves or turns the Brep and every curve and point list it holds together in the XY plane. It
 * can also offset flagged boundary segments to either side and sort pieces by centre position.
 * EdgeSegment holds two points and their distance, and when given curves it records whether both
 * ends touch one of them. ValuedCurve keeps its own copy of a curve together with an offset value
 * and state flags.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Rhino.Geometry;
using Rhino;

namespace CurveTools
{
    /// <summary>
    /// Holds one Brep and the curves and points derived from it. Translate and Rotate must move
    /// every list together so the Brep and its helper geometry stay lined up.
    /// </summary>
    public class BrepProfile : IComparable<BrepProfile>
    {
        private bool isClosed;
        private Brep body = new Brep();
        private List<Curve> outline = new List<Curve>();
        /// <summary>
        /// This default applies only until the constructor replaces it with the active document's
        /// absolute tolerance.
        /// </summary>
        private double tolerance = 0.001;
        /// <summary>
        /// This is the XY midpoint of the bounding box at its lowest Z, not its true 3D centre.
        /// GetBoundsCenter gives the 3D centre.
        /// </summary>
        private Point3d center;
        private Point3d pointA;
        private Point3d pointB;
        private Point3d pointC;
        private Point3d pointD;
        /// <summary>
        /// Only vertices that are not smooth are added here, so these are the Brep's corner points.
        /// </summary>
        private List<Point3d> vertexPoints = new List<Point3d>();
        private List<Point3d> nearPoints = new List<Point3d>();
        private List<CurveItem> segments = new List<CurveItem>();

        private List<ValuedCurve> curveItems = new List<ValuedCurve>();

        private List<Curve> extraCurves = new List<Curve>();
        private List<Curve> trimCurves = new List<Curve>();
        public bool IsClosed
        {
            get { return isClosed; }
            set { isClosed = value; }
        }

        public Brep Body() { return body; }
        public void Body(Brep value) { body = value; }
        public List<Curve> Outline { get { return outline; } set { outline = value; } }
        public Point3d Center { get { return center; } set { center = value; } }
        public Point3d PointA { get { return pointA; } set { pointA = value; } }
        public Point3d PointB { get { return pointB; } set { pointB = value; } }
        public Point3d PointC { get { return pointC; } set { pointC = value; } }
        public Point3d PointD { get { return pointD; } set { pointD = value; } }

        private double Tolerance { get { return tolerance; } set { tolerance = value; } }

        public List<Point3d> VertexPoints { get { return vertexPoints; } set { vertexPoints = value; } }
        public List<Point3d> NearPoints { get { return nearPoints; } set { nearPoints = value; } }
        public List<CurveItem> Segments
        {
            get { return segments; }
            set { segments = value; }
        }
        public List<ValuedCurve> CurveItems() { return curveItems; }
        public void CurveItems(List<ValuedCurve> value) { curveItems = value; }
        public List<Curve> ExtraCurves { get { return extraCurves; } set { extraCurves = value; } }
        public List<Curve> TrimCurves { get { return trimCurves; } set { trimCurves = value; } }
        /// <summary>
        /// RhinoDoc.ActiveDoc must be non-null here. The passed Brep is compacted in place and then
        /// stored as the same instance, so the caller's object becomes the profile's body.
        /// </summary>
        public BrepProfile(Brep brep)
        {
            Tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            brep.Compact();
            // For a box spanning x 0..10, y 0..4 and z 2..5, the Center is (5, 2, 2).
            Center = brep.GetBoundingBox(false).PointAt(0.5, 0.5, 0);
            Body(brep);
            // This must run after Body is set, because it reads the Body's vertices.
            FindVertexPoints();

        }
        /// <summary>
        /// Moves all geometry by (dx, dy) with no Z change. Segments are moved through their own
        /// Move method.
        /// </summary>
        public void Translate(double dx, double dy)
        {
            if (Body() != null) Body().Translate(dx, dy, 0f);
            for (int i = 0; i < Outline.Count; i++)
            {
                Outline[i].Translate(dx, dy, 0f);
            }
            for (int i = 0; i < this.VertexPoints.Count; i++)
            {
                // Adding a Point3d adds its coordinates, so (1,1,0) plus (dx,dy,0) gives (1+dx,
                // 1+dy, 0).
                VertexPoints[i] += new Point3d(dx, dy, 0f);
            }
            for (int i = 0; i < this.NearPoints.Count; i++)
            {
                NearPoints[i] += new Point3d(dx, dy, 0f);
            }
            if (this.Segments != null)
            {
                for (int i = 0; i < this.Segments.Count; i++)
                {
                    Segments[i].Move(dx, dy);
                }
            }
            if (this.ExtraCurves != null)
            {
                for (int i = 0; i < this.ExtraCurves.Count; i++)
                {
                    ExtraCurves[i].Translate(dx, dy, 0f);
                }
            }
            if (this.TrimCurves != null)
            {
                for (int i = 0; i < this.TrimCurves.Count; i++)
                {
                    TrimCurves[i].Translate(dx, dy, 0f);
                }
            }
            if (CurveItems() != null)
            {
                for (int i = 0; i < this.CurveItems().Count; i++)
                {
                    CurveItems()[i].Curve().Translate(dx, dy, 0f);
                }
            }
        }
        public void Rotate(double angle, Point3d origin)
        {
            Body().Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
            for (int i = 0; i < this.Outline.Count; i++)
            {
                Outline[i].Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
            }
            // Plain points cannot rotate themselves, so one Z-axis transform is built and applied
            // to the vertex, near and anchor points.
            Transform rotation = Transform.Rotation(angle, new Vector3d(0f, 0f, 1f), origin);
            for (int i = 0; i < this.VertexPoints.Count; i++)
            {
                VertexPoints[i] = rotation * VertexPoints[i];
            }
            for (int i = 0; i < this.NearPoints.Count; i++)
            {
                NearPoints[i] = rotation * NearPoints[i];
            }
            if (this.Segments != null)
            {
                for (int i = 0; i < this.Segments.Count; i++)
                {
                    // Each Anchor is a point, so it is multiplied by the transform, while the
                    // segment's curve geometry rotates itself about the same origin.
                    Segments[i].Anchor = rotation * Segments[i].Anchor;
                    if (Segments[i].Geometry != null) Segments[i].Geometry.Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
                }
            }
            if (this.ExtraCurves != null)
            {
                for (int i = 0; i < this.ExtraCurves.Count; i++)
                {
                    ExtraCurves[i].Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
                }
            }
            if (this.TrimCurves != null)
            {
                for (int i = 0; i < this.TrimCurves.Count; i++)
                {
                    TrimCurves[i].Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
                }
            }
            for (int i = 0; i < this.CurveItems().Count; i++)
            {
                CurveItems()[i].Curve().Rotate(angle, new Vector3d(0f, 0f, 1f), origin);
            }
        }
        /// <summary>
        /// Replaces NearPoints with the corner points that lie within a fixed 0.5 units of any
        /// given curve. The test runs once per curve, so a corner close to two curves is added
        /// twice.
        /// </summary>
        public void CollectNearPoints(List<Curve> curves)
        {
            NearPoints = new List<Point3d>();
            for (int c = 0; c < curves.Count; c++)
            {
                for (int v = 0; v < VertexPoints.Count; v++)
                {
                    curves[c].ClosestPoint(VertexPoints[v], out double t);
                    if (curves[c].PointAt(t).DistanceTo(VertexPoints[v]) < 0.5)
                    {
                        NearPoints.Add(VertexPoints[v]);
                    }
                }
            }
        }
        /// <summary>
        /// Pulls each curve onto the Brep's first face and adds every resulting piece to Outline.
        /// Existing outline curves are kept.
        /// </summary>
        private void PullCurvesToFace(List<Curve> curves)
        {
            for (int c = 0; c < curves.Count; c++)
            {
                Curve[] pulled = curves[c].PullToBrepFace(Body().Faces[0], this.Tolerance);
                for (int i = 0; i < pulled.Length; i++)
                {
                    Curve curve = pulled[i];
                    this.Outline.Add(curve);
                }
            }
        }
        private void FindVertexPoints()
        {
            // Each vertex is tested on its own. Vertices that pass the smoothness test are left
            // out.
            foreach (var vertex in Body().Vertices)
            {
                vertex.EdgeIndices();
                if (!IsSmoothVertex(vertex, Body())) VertexPoints.Add(vertex.Location);
            }
        }
        /// <summary>
        /// A vertex counts as smooth only if it joins exactly two edges whose tangents differ by
        /// less than 5 degrees. A vertex with one edge, or with three or more, is always treated as
        /// a corner.
        /// </summary>
        private bool IsSmoothVertex(BrepVertex vertex, Brep brep)
        {

            double maxAngle = 5.0;
            List<Curve> edges = new List<Curve>();
            List<int> edgeIndices = new List<int>(vertex.EdgeIndices());
            if (edgeIndices.Count == 2)
            {
                for (int i = 0; i < edgeIndices.Count; i++)
                {
                    edges.Add(brep.Edges[edgeIndices[i]]);
                }
                double angle = GetVertexTangentAngle(vertex, edges);
                // The value -1000 means two tangents could not be measured, and such a vertex is
                // kept as a corner.
                if (angle == -1000.0) return false;
                // Converts the signed radian result to degrees without sign. For example, -0.05
                // rad becomes 2.86 degrees, which is under 5, so the vertex is smooth.
                angle = Math.Abs(angle * 180.0 / Math.PI);
                if (angle < maxAngle) return true;
                else return false;
            }
            else return false;
        }
        /// <summary>
        /// Reads each edge's tangent at the point nearest the vertex, searching no farther than 0.5
        /// units. It returns the signed XY angle between the two tangents, or -1000 if the list did
        /// not hold two edges.
        /// </summary>
        private double GetVertexTangentAngle(BrepVertex vertex, List<Curve> edges)
        {
            Point3d location = vertex.Location;
            List<Vector3d> tangents = new List<Vector3d>();
            for (int i = 0; i < edges.Count; i++)
            {
                edges[i].ClosestPoint(location, out double t, 0.5);
                Vector3d tangent = edges[i].TangentAt(t);
                // The first edge is read running into the vertex and the second running out of
                // it, so a smooth run gives equal tangents whichever way each edge is stored.
                double toStart = edges[i].PointAtStart.DistanceTo(location), toEnd = edges[i].PointAtEnd.DistanceTo(location);
                if (i == 0 ? toStart < toEnd : toEnd < toStart) tangent.Reverse();
                tangents.Add(tangent);
            }
            if (tangents.Count == 2) return AngleBetween(tangents[0], tangents[1]);
            else return -1000.0;
        }
        /// <summary>
        /// Returns the signed angle in radians from first to second, measured in the XY plane only;
        /// any Z part is ignored. Unit copies are made so the callers' vectors stay unchanged.
        /// </summary>
        private double AngleBetween(Vector3d first, Vector3d second)
        {
            Vector3d firstUnit = new Vector3d(first);
            Vector3d secondUnit = new Vector3d(second);
            firstUnit.Unitize();
            secondUnit.Unitize();
            double firstAngle = Math.Atan2(firstUnit.Y, firstUnit.X);
            double difference = Math.Atan2(secondUnit.Y, secondUnit.X) - firstAngle;
            // The result is kept within ±π. For example, first at 170° and second at -170° gives
            // -340°, which wraps to +20°, a small turn and not a large one.
            if (difference > Math.PI) difference -= 2 * Math.PI;
            else if (difference < -Math.PI) difference += 2 * Math.PI;
            return difference;
        }

        /// <summary>
        /// Sorting uses only this profile's IsClosed flag. An open profile compares by Center X and
        /// a closed one by Center Y.
        /// </summary>
        public int CompareTo(BrepProfile other)
        {
            if (this.IsClosed == false) return this.Center.X.CompareTo(other.Center.X);
            else return this.Center.Y.CompareTo(other.Center.Y);
        }

        /// <summary>
        /// Only segments marked merged or flagged are offset, each by 0.5 and by ± its offset. The
        /// two results are split between TrimCurves and ExtraCurves, and both lists are rebuilt
        /// from scratch on each call.
        /// </summary>
        public void OffsetBoundaryCurves(double primaryOffset, double secondaryOffset)
        {
            List<Curve> trimmed = new List<Curve>();
            List<Curve> extra = new List<Curve>();
            for (int i = 0; i < Segments.Count; i++)
            {
                if (Segments[i].IsMerged || Segments[i].IsFlagged)
                {
                    double offset = 0;
                    // A segment that is both merged and flagged uses primaryOffset.
                    if (Segments[i].IsMerged) { offset = primaryOffset; }
                    else if (Segments[i].IsFlagged) { offset = secondaryOffset; }
                    UnrollApi.OffsetCurves(Segments[i].Geometry, out List<Curve> positive, 0.5, offset);
                    UnrollApi.OffsetCurves(Segments[i].Geometry, out List<Curve> negative, 0.5, -offset);
                    // When the helper returns true, the negative side becomes the trim curves and
                    // the positive side the extra curves. Otherwise the sides are swapped.
                    if (CurveHelpers.CompareCurveLengthsOnBrep(positive, negative, Body()))
                    {
                        trimmed.AddRange(negative);
                        extra.AddRange(positive);
                    }
                    else
                    {
                        trimmed.AddRange(positive);
                        extra.AddRange(negative);
                    }
                }
            }
            // The trim curves pass through ProcessCurves before being stored, but the extra curves
            // are stored as they come.
            TrimCurves = CurveHelpers.ProcessCurves(trimmed, 400, false);
            ExtraCurves = extra;
        }

        /// <summary>
        /// Uses the accurate bounding box and its middle in all three axes, unlike Center.
        /// </summary>
        public Point3d GetBoundsCenter()
        {
            return Body().GetBoundingBox(true).PointAt(0.5, 0.5, 0.5);
        }
    }

    /// <summary>
    /// A pair of points with their straight-line distance, which is the sort key. It also records
    /// whether each end lies near one of a supplied list of curves.
    /// </summary>
    public class EdgeSegment : IComparable<EdgeSegment>
    {
        /// <summary>
        /// 頂点間の距離
        /// </summary>
        public double Length;
        /// <summary>
        /// 頂点１
        /// </summary>
        private Point3d startPoint;
        /// <summary>
        /// 頂点２
        /// </summary>
        private Point3d endPoint;
        /// <summary>
        /// 頂点が隣接しているか(線の中挿に点があるか)
        /// </summary>
        private bool isConnected;
        public Point3d StartPoint() { return startPoint; }
        public void StartPoint(Point3d value) { startPoint = value; }
        public Point3d EndPoint() { return endPoint; }
        public void EndPoint(Point3d value) { endPoint = value; }
        public bool IsConnected { get { return isConnected; } private set { isConnected = value; } }
        /// <summary>
        /// （切断された）主線の集合線
        /// </summary>
        public List<Curve> Curves { get { return curves; } private set { curves = value; } }
        private List<Curve> curves = new List<Curve>();
        /// <summary>
        /// for内弟１条件で出力された主線の接続番号をデフォルトー１に設定し、してもらう。
        /// </summary>
        private int startCurveIndex = -1;
        /// <summary>
        /// for内弟２条件で出力された主線の接続番号をデフォルトー１に設定し、してもらう。
        /// </summary>
        private int endCurveIndex = -1;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EdgeSegment(Point3d start, Point3d end)
        {
            StartPoint(start); EndPoint(end);
            // Length is computed once here, so later calls to StartPoint or EndPoint with a new
            // value leave it unchanged.
            Length = StartPoint().DistanceTo(EndPoint());
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EdgeSegment(Point3d start, Point3d end, List<Curve> curveList)
        {
            StartPoint(start); EndPoint(end);
            Length = StartPoint().DistanceTo(EndPoint());
            Curves = curveList;
            // Because of &&, the end point is tested only if the start point matched a curve. If
            // the start fails, endCurveIndex stays at -1.
            if (IsEndNearCurve(StartPoint(), 0) == true && IsEndNearCurve(EndPoint(), 1) == true) IsConnected = true;
        }
        /// <summary>
        /// frmから送信された頂点１の接続があるのかを取得し、条件によって接続がるの場合はtureして返す。接続がない場合はfalseして返す。
        /// </summary>
        /// <param name="point">受信したふぃーとから送信された点</param>
        /// <param name="end">０は頂点１である;１は頂点２</param>
        private bool IsEndNearCurve(Point3d point, int end)
        {
            // The first curve within 0.1 of the point wins, and its index is recorded for that
            // end. With an empty list the result is false and the index stays -1.
            for (int i = 0; i < Curves.Count; i++)
            {
                if (CurveHelpers.IsPointNearCurve(Curves[i], point, 0.1) == true)
                {
                    if (end == 0) { startCurveIndex = i; }
                    else if (end == 1) { this.endCurveIndex = i; }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// ソート（昇順）
        /// </summary>
        public int CompareTo(EdgeSegment other)
        {
            // Sorts segments by Length from shortest to longest.
            return this.Length.CompareTo(other.Length);
        }
    }

    /// <summary>
    /// A curve with a numeric offset and state flags. It owns its own duplicate of the source
    /// curve.
    /// </summary>
    public class ValuedCurve
    {
        private Curve curve;
        private double offset;
        private bool isFlagged;
        private bool isSelected;
        private bool isPaired;
        private bool isHidden;

        public Curve Curve() { return curve; }
        public void Curve(Curve value) { curve = value; }

        public double Offset() { return offset; }
        public void Offset(double value) { offset = value; }

        public bool IsFlagged() { return isFlagged; }
        public void IsFlagged(bool value) { isFlagged = value; }
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public bool IsPaired
        {
            get { return isPaired; }
            set { isPaired = value; }
        }

        public bool IsHidden
        {
            get { return isHidden; }
            // Only code in the same assembly can change IsHidden.
            internal set { isHidden = value; }
        }
        public ValuedCurve(Curve source)
        {
            // DuplicateCurve gives a separate curve, so later moves of this curve do not affect
            // the source. A null source throws here.
            Curve(source.DuplicateCurve());
        }
    }
}
