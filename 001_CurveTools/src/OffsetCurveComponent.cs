/*
 * Turns one solve's inputs into two sets of geometry: a chain of point pairs swung joint by joint
 * about world Z, and a run of cross-pieces joined by interpolated curves. InputReader reads every
 * input by name into its fields, then makes two independent attempts. The profile attempt runs
 * ProfileBuilder alone. The offset attempt feeds OffsetCalculator's chain points into
 * OffsetSegment, and passes those segments with PolylineBuilder's point list to SegmentBuilder.
 * Flag lists choose which per-item values survive, through GeometryHelpers.FilterByFlags and
 * CopyTrimmed. An exception inside either attempt becomes a warning, and outputs written before it
 * stay set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Resources;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;



namespace CurveTools
{
    /// <summary>
    /// Registers twenty-two inputs and eleven outputs and hands each solve to a new InputReader;
    /// the nested classes below are the geometry steps that reader drives.
    /// </summary>
    public class OffsetCurveComponent : GH_Component
    {
        /// <summary>
        /// The StringTable entries fill the GH_Component name, nickname, description, category and
        /// subcategory in that order, with one string serving as both name and nickname.
        /// </summary>
        public OffsetCurveComponent()
          : base(StringTable.GetCachedString149(), StringTable.GetCachedString149(), StringTable.GetCachedString150(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
        }

        /// <summary>
        /// InputReader.ReadInputs fetches every input again by the same string, so a name changed
        /// here has to change there as well; item-access inputs yield one value, list-access inputs
        /// a whole list.
        /// </summary>
        protected override void RegisterInputParams(
          GH_InputParamManager inputManager)
        {
            inputManager.AddPointParameter(StringTable.GetCachedString090(), StringTable.GetCachedString090(), StringTable.GetCachedString151(), GH_ParamAccess.item);
            inputManager.AddPointParameter(StringTable.GetCachedString093(), StringTable.GetCachedString093(), StringTable.GetCachedString151(), GH_ParamAccess.item);
            inputManager.AddNumberParameter(StringTable.GetCachedString152(), StringTable.GetCachedString152(), StringTable.GetCachedString152(), GH_ParamAccess.item);
            inputManager.AddPointParameter(StringTable.GetCachedString105(), StringTable.GetCachedString105(), StringTable.GetCachedString153(), GH_ParamAccess.list);
            inputManager.AddVectorParameter(StringTable.GetCachedString107(), StringTable.GetCachedString107(), StringTable.GetCachedString108(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString154(), StringTable.GetCachedString154(), StringTable.GetCachedString154(), GH_ParamAccess.list);
            inputManager.AddBooleanParameter(StringTable.GetCachedString109(), StringTable.GetCachedString109(), StringTable.GetCachedString155(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString156(), StringTable.GetCachedString156(), StringTable.GetCachedString157(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString131(), StringTable.GetCachedString131(), StringTable.GetCachedString158(), GH_ParamAccess.item);
            inputManager.AddPointParameter(StringTable.GetCachedString087(), StringTable.GetCachedString087(), StringTable.GetCachedString159(), GH_ParamAccess.item);
            inputManager.AddNumberParameter(StringTable.GetCachedString160(), StringTable.GetCachedString160(), StringTable.GetCachedString161(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString162(), StringTable.GetCachedString162(), StringTable.GetCachedString163(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString164(), StringTable.GetCachedString164(), StringTable.GetCachedString165(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString166(), StringTable.GetCachedString166(), StringTable.GetCachedString167(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString168(), StringTable.GetCachedString168(), StringTable.GetCachedString169(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString170(), StringTable.GetCachedString170(), StringTable.GetCachedString171(), GH_ParamAccess.item);
            inputManager.AddNumberParameter(StringTable.GetCachedString172(), StringTable.GetCachedString172(), StringTable.GetCachedString173(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString174(), StringTable.GetCachedString174(), StringTable.GetCachedString175(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString102(), StringTable.GetCachedString102(), StringTable.GetCachedString176(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString177(), StringTable.GetCachedString177(), StringTable.GetCachedString178(), GH_ParamAccess.list);
            inputManager.AddPointParameter(StringTable.GetCachedString179(), StringTable.GetCachedString179(), StringTable.GetCachedString180(), GH_ParamAccess.list);
            inputManager.AddNumberParameter(StringTable.GetCachedString181(), StringTable.GetCachedString181(), StringTable.GetCachedString182(), GH_ParamAccess.list);
        }

        /// <summary>
        /// Each output is filled by name: TrySolveProfile writes three of them and TrySolveOffsets
        /// writes the other eight.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager outputManager)
        {
            outputManager.AddPointParameter(StringTable.GetCachedString183(), StringTable.GetCachedString183(), StringTable.GetCachedString184(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString185(), StringTable.GetCachedString185(), StringTable.GetCachedString186(), GH_ParamAccess.list);
            outputManager.AddCurveParameter(StringTable.GetCachedString187(), StringTable.GetCachedString187(), StringTable.GetCachedString188(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString189(), StringTable.GetCachedString189(), StringTable.GetCachedString190(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString191(), StringTable.GetCachedString191(), StringTable.GetCachedString192(), GH_ParamAccess.list);
            outputManager.AddVectorParameter(StringTable.GetCachedString193(), StringTable.GetCachedString193(), StringTable.GetCachedString192(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString194(), StringTable.GetCachedString194(), StringTable.GetCachedString195(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString196(), StringTable.GetCachedString196(), StringTable.GetCachedString197(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString198(), StringTable.GetCachedString198(), StringTable.GetCachedString178(), GH_ParamAccess.list);
            outputManager.AddPointParameter(StringTable.GetCachedString199(), StringTable.GetCachedString199(), StringTable.GetCachedString180(), GH_ParamAccess.list);
            outputManager.AddLineParameter(StringTable.GetCachedString200(), StringTable.GetCachedString200(), StringTable.GetCachedString201(), GH_ParamAccess.list);
        }

        /// <summary>
        /// The two attempts are independent, so a failed profile still lets the offsets run, and
        /// each failure adds its own warning instead of ending the solve.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess dataAccess)
        {
            InputReader reader = new InputReader(dataAccess);
            if (!reader.TrySolveProfile())
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString202());
            }
            if (!reader.TrySolveOffsets())
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString203());
            }
        }

        protected override System.Drawing.Bitmap Icon => ImageResources.ResourceBitmap3();

        /// <summary>
        /// Grasshopper identifies this component type by this GUID, so changing the string makes
        /// saved definitions stop matching it.
        /// </summary>
        public override Guid ComponentGuid => new Guid(StringTable.GetCachedString204());



        /// <summary>
        /// Holds one solve's values; because SolveInstance builds a new reader each time, the lists
        /// that downstream builders change in place start fresh on every solve.
        /// </summary>
        public class InputReader
        {
            /// <summary>
            /// Inputs are read once here, and the two Try methods then share the fields. The lists
            /// TrySolveOffsets changes are flagsCopy, startAngleValues and twistAngleValues, and
            /// TrySolveProfile reads none of them.
            /// </summary>
            public InputReader(IGH_DataAccess dataAccess)
            {
                this.dataAccess = dataAccess;
                this.ReadInputs();
            }

            /// <summary>
            /// The GetData results are ignored. An input with no data leaves its field as
            /// initialised: an empty list, a zero ratio or a default Point3d.
            /// </summary>
            public void ReadInputs()
            {
                this.dataAccess.GetData(StringTable.GetCachedString090(), ref lineStart);
                this.dataAccess.GetData(StringTable.GetCachedString093(), ref lineEnd);
                this.dataAccess.GetData(StringTable.GetCachedString152(), ref thicknessRatio);
                // The thickness arrives as a percentage. An input of 5 becomes 0.05, which
                // OffsetCalculator multiplies by the base line's length.
                this.thicknessRatio /= 100.0;
                this.dataAccess.GetDataList(StringTable.GetCachedString105(), points);
                this.dataAccess.GetDataList(StringTable.GetCachedString107(), vectors);
                this.dataAccess.GetDataList(StringTable.GetCachedString154(), factors);
                this.dataAccess.GetDataList(StringTable.GetCachedString109(), flags);
                this.dataAccess.GetDataList(StringTable.GetCachedString156(), guidePoints);
                this.dataAccess.GetData(StringTable.GetCachedString131(), ref tipPoint);
                this.dataAccess.GetData(StringTable.GetCachedString087(), ref endPoint);
                this.dataAccess.GetDataList(StringTable.GetCachedString160(), distanceValues);
                this.dataAccess.GetDataList(StringTable.GetCachedString162(), angleValues);
                this.dataAccess.GetDataList(StringTable.GetCachedString164(), startAngleValues);
                this.dataAccess.GetDataList(StringTable.GetCachedString166(), twistAngleValues);
                this.dataAccess.GetDataList(StringTable.GetCachedString168(), widthValues);
                this.dataAccess.GetData(StringTable.GetCachedString170(), ref anchorPoint);
                this.dataAccess.GetDataList(StringTable.GetCachedString172(), segmentValues);
                this.dataAccess.GetDataList(StringTable.GetCachedString174(), middlePoints);
                this.dataAccess.GetDataList(StringTable.GetCachedString102(), sourcePoints);
                this.dataAccess.GetDataList(StringTable.GetCachedString177(), profileBasePoints);
                this.dataAccess.GetDataList(StringTable.GetCachedString179(), profileDirectionPoints);
                this.dataAccess.GetDataList(StringTable.GetCachedString181(), rotationAngles);
                // Three separate lists are cloned from flags. SegmentBuilder inserts into
                // flagsCopy in place, so that list must not be shared with offsetFlags or with the
                // flags TrySolveProfile copies.
                this.flagsCopy = new List<bool>(this.flags);
                // The base line runs from the first input point to the second. Its length scales
                // the offset distance, and its direction decides which side the offset lands on.
                this.baseLine = new Line(this.lineStart, this.lineEnd);
                this.vectorsCopy = new List<Vector3d>(this.vectors);
                this.offsetFlags = new List<bool>(this.flags);
            }

            public bool TrySolveProfile()
            {
                bool flag;
                try
                {
                    List<bool> profileFlags = new List<bool>(this.flags);
                    // The constructor does all the rotation work, so the three getters below only
                    // read finished lists. Outer points come from the direction points and inner
                    // points from the base points.
                    ProfileBuilder builder = new ProfileBuilder(this.profileBasePoints, this.profileDirectionPoints, profileFlags, this.rotationAngles);
                    List<Point3d> outerPoints = builder.GetOuterPoints();
                    List<Point3d> innerPoints = builder.GetInnerPoints();
                    List<Line> normalLines = builder.BuildNormalLines();
                    this.dataAccess.SetDataList(StringTable.GetCachedString199(), outerPoints);
                    this.dataAccess.SetDataList(StringTable.GetCachedString198(), innerPoints);
                    this.dataAccess.SetDataList(StringTable.GetCachedString200(), normalLines);
                    flag = true;
                }
                catch
                {
                    flag = false;
                }
                return flag;
            }

            public bool TrySolveOffsets()
            {
                bool flag;
                try
                {
                    OffsetCalculator calculator = new OffsetCalculator(this.thicknessRatio);
                    // The list holds outerStart followed by one point per trimmed input point, so
                    // its count is the trimmed count plus one. Five input points give three
                    // trimmed points, so the list holds four.
                    List<Point3d> list = calculator.ComputePoints(this.factors, this.points, this.vectors, this.baseLine, this.lineStart, this.offsetFlags);
                    this.dataAccess.SetDataList(StringTable.GetCachedString183(), list);
                    // One segment across each chain point; the polyline's first point starts the
                    // segments and its last two close them.
                    List<OffsetSegment> segments = new List<OffsetSegment>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Index i pairs list[i] with the i-th vector, segment value and width.
                        // vectorsCopy, segmentValues and widthValues each need at least list.Count
                        // items, or the loop throws and the method returns false. segmentValues
                        // becomes the segment's tilt angle in degrees.
                        segments.Add(new OffsetSegment(list[i], this.vectorsCopy[i], this.segmentValues[i], this.widthValues[i]));
                    }
                    // guidePoints[0] becomes the polyline's middle fixed point, so an empty guide
                    // list throws here. sourcePoints needs at least one point.
                    PolylineBuilder polylineBuilder = new PolylineBuilder(this.sourcePoints, this.anchorPoint, this.guidePoints[0], this.endPoint, this.vectorsCopy, this.tipPoint, this.middlePoints);
                    List<Point3d> polyline = (List<Point3d>)polylineBuilder.GetPolyline();
                    // SegmentBuilder pads flagsCopy with true at both ends and prepends 0 to
                    // startAngleValues and twistAngleValues, changing these fields in place.
                    SegmentBuilder segmentBuilder = new SegmentBuilder(this.flagsCopy, this.distanceValues, this.angleValues, polyline, segments, this.startAngleValues, this.twistAngleValues);
                    Tuple<List<Point3d>, List<Curve>> result = segmentBuilder.BuildSegments();
                    // Item1 holds each drawn segment's start point and computed middle point, then
                    // the polyline's last two points. Item2 alternates an interpolated curve with
                    // an outer-to-inner line.
                    this.dataAccess.SetDataList(StringTable.GetCachedString185(), result.Item1);
                    this.dataAccess.SetDataList(StringTable.GetCachedString187(), result.Item2);
                    this.dataAccess.SetDataList(StringTable.GetCachedString189(), polyline);
                    // GetOpenPolyline and GetAdjustedVectors build new lists on every call,
                    // whereas GetPolyline handed back the builder's own list, which SegmentBuilder
                    // also keeps.
                    this.dataAccess.SetDataList(StringTable.GetCachedString191(), (List<Point3d>)polylineBuilder.GetOpenPolyline());
                    this.dataAccess.SetDataList(StringTable.GetCachedString193(), polylineBuilder.GetAdjustedVectors());
                    this.dataAccess.SetDataList(StringTable.GetCachedString194(), segments.Select(segment => segment.outerPoint));
                    this.dataAccess.SetDataList(StringTable.GetCachedString196(), segments.Select(segment => segment.innerPoint));
                    flag = true;
                }
                catch
                {
                    flag = false;
                }
                return flag;
            }

            private readonly IGH_DataAccess dataAccess;

            private readonly List<Point3d> points = new List<Point3d>();

            private readonly List<Vector3d> vectors = new List<Vector3d>();

            private readonly List<double> factors = new List<double>();

            private readonly List<bool> flags = new List<bool>();

            private readonly List<Point3d> guidePoints = new List<Point3d>();

            private readonly List<double> distanceValues = new List<double>();

            private readonly List<double> angleValues = new List<double>();

            private readonly List<double> startAngleValues = new List<double>();

            private readonly List<double> twistAngleValues = new List<double>();

            private readonly List<double> widthValues = new List<double>();

            private readonly List<double> segmentValues = new List<double>();

            private readonly List<Point3d> middlePoints = new List<Point3d>();

            private readonly List<Point3d> sourcePoints = new List<Point3d>();

            private readonly List<Point3d> profileBasePoints = new List<Point3d>();

            private readonly List<Point3d> profileDirectionPoints = new List<Point3d>();

            private readonly List<double> rotationAngles = new List<double>();

            private Point3d lineStart;

            private Point3d lineEnd;

            /// <summary>
            /// Holds a fraction, not a percentage, once ReadInputs has divided it by 100.
            /// </summary>
            private double thicknessRatio;

            private Point3d tipPoint;

            private Point3d endPoint;

            private Point3d anchorPoint;

            /// <summary>
            /// Copy of flags that SegmentBuilder extends in place.
            /// </summary>
            private List<bool> flagsCopy;

            private Line baseLine;

            /// <summary>
            /// Copy of the input vectors. TrySolveOffsets indexes it per chain point and also
            /// passes it to PolylineBuilder.
            /// </summary>
            private List<Vector3d> vectorsCopy;

            /// <summary>
            /// Copy of flags for OffsetCalculator, which trims its own copy again before filtering
            /// factors.
            /// </summary>
            private List<bool> offsetFlags;
        }

        /// <summary>
        /// Places the first chain point at a set distance beside the base line, then derives one
        /// point per inner guide point from it.
        /// </summary>
        public class OffsetCalculator
        {
            public OffsetCalculator(double thicknessRatio)
            {
                this.thicknessRatio = thicknessRatio;
            }

            /// <summary>
            /// ComputeStartPoints runs first because ComputeChain reads outerStart and lastPoint.
            /// The result is outerStart followed by the chain points, in the same order as the
            /// trimmed input points.
            /// </summary>
            public List<Point3d> ComputePoints(List<double> factors, List<Point3d> points, List<Vector3d> vectors, Line line, Point3d startPoint, List<bool> flags)
            {
                this.ComputeStartPoints(points, vectors, line);
                // The first chain step measures its distance against lastPoint, which is the base
                // line's start.
                this.lastPoint = startPoint;
                List<Point3d> list = this.ComputeChain(this.outerStart, startPoint, points, vectors, flags, factors);
                list.Insert(0, this.outerStart);
                return list;
            }

            private void ComputeStartPoints(List<Point3d> points, List<Vector3d> vectors, Line line)
            {
                this.offsetDistance = this.thicknessRatio * line.Length;
                LineCurve lineCurve = new LineCurve(line);
                // hitPoint is where the line from points[0] along vectors[0] meets the base line,
                // and only the first intersection event is used.
                this.hitPoint = GeometryHelpers.IntersectCurveAlongVector(lineCurve, points[0], vectors[0], 1);
                // The unqualified calls resolve to this class's own static methods. Negating the
                // clockwise normal gives the tangent turned a quarter counter-clockwise, so for a
                // base line along +X the offset goes along +Y. The negated tangent points back
                // toward the line's start.
                Vector3d normal = -GetNormalVector(lineCurve, this.hitPoint);
                Vector3d tangent = -GetTangentVector(lineCurve, this.hitPoint);
                // With hitPoint (80,0,0) and offsetDistance 10 this gives outerTarget (80,10,0).
                this.outerTarget = this.hitPoint + normal * this.offsetDistance;
                LineCurve crv = new LineCurve(new Line(points[0], vectors[0], 10000.0));
                // Sliding from outerTarget along the reversed base direction until it meets a
                // 10000-long line from points[0] along vectors[0] puts outerStart on that guide
                // line. The result also lies on the line parallel to the base line, offsetDistance
                // away.
                this.outerStart = GeometryHelpers.IntersectCurveAlongVector(crv, this.outerTarget, tangent, 1);
            }

            public List<Point3d> ComputeChain(Point3d startPoint, Point3d endPoint, List<Point3d> points, List<Vector3d> directions, List<bool> flags, List<double> factors)
            {
                // CopyTrimmed drops the first and last entries, so the first and last guide points
                // get no chain point.
                points = GeometryHelpers.CopyTrimmed(points);
                directions = GeometryHelpers.CopyTrimmed(directions);
                flags = GeometryHelpers.CopyTrimmed(flags);
                // With three or more flags, factors[k] survives only when the original flags[k +
                // 1] is true. The loop needs at least as many surviving factors as trimmed points.
                factors = GeometryHelpers.FilterByFlags(flags, factors);
                List<Point3d> list = new List<Point3d>();
                int count = 0;
                // After reversal the loop starts from the last trimmed point, whose result becomes
                // firstPoint, the reference for every later step. The final Reverse restores input
                // order.
                points.Reverse();
                directions.Reverse();
                factors.Reverse();
                Point3d firstPoint = new Point3d(0.0, 0.0, 0.0);
                for (int i = 0; i < points.Count; i++)
                {
                    Point3d point = points[i];
                    Vector3d direction = directions[i];
                    // The factor is a percentage of the distance measured on the next line.
                    double factor = factors[i] / 100.0;
                    double distance = 0.0;
                    distance = ((count != 0) ? (startPoint.DistanceTo(firstPoint)) : startPoint.DistanceTo(this.lastPoint));
                    // For example, with outerStart (30,40,0) and lineStart at the origin the
                    // distance is 50, and a factor of 20 shifts the crossing 10 along the point's
                    // unit direction. Later steps measure outerStart to firstPoint instead and
                    // cross the line through those two points.
                    Point3d item = ((count != 0) ? ComputeStepPoint(startPoint, firstPoint, point, direction, distance * factor) : this.ComputeStepPoint(startPoint, this.lastPoint, point, direction, distance * factor));
                    if (count == 0)
                    {
                        firstPoint = item;
                    }
                    list.Add(item);
                    count++;
                }
                list.Reverse();
                return list;
            }

            /// <summary>
            /// Finds where the line through point along the unit direction crosses the line through
            /// origin toward target, then moves that crossing by distance along direction. For
            /// example, point (10,5,0), direction (0,1,0), origin at zero, target (-20,0,0) and
            /// distance 3 give crossing (10,0,0) and result (10,3,0).
            /// </summary>
            public Point3d ComputeStepPoint(Point3d origin, Point3d target, Point3d point, Vector3d direction, double distance)
            {
                Vector3d v = target - origin;
                direction.Unitize();
                Point3d point3d = GeometryHelpers.IntersectLines(point, direction, origin, v);
                Vector3d offset = direction * distance;
                return point3d + offset;
            }

            /// <summary>
            /// Same as GeometryHelpers.IntersectCurveAlongVector except that both intersection
            /// tolerances are the document tolerance rather than zero.
            /// </summary>
            public Point3d IntersectCurveAlongVector(Curve curve, Point3d point, Vector3d direction, int sign)
            {
                direction *= sign;
                Line line = new Line(point, direction);
                return Intersection.CurveLine(curve, line, Grasshopper.Kernel.GH_Component.DocumentTolerance(), Grasshopper.Kernel.GH_Component.DocumentTolerance())[0].PointA;
            }

            /// <summary>
            /// Turns the unit tangent a quarter turn clockwise about world Z, so a tangent of
            /// (1,0,0) gives (0,-1,0).
            /// </summary>
            public static Vector3d GetNormalVector(Curve curve, Point3d point)
            {
                Vector3d normal = new Vector3d(0.0, 0.0, 1.0);
                double t = 0.0;
                curve.ClosestPoint(point, out t);
                Vector3d tangent = curve.TangentAt(t);
                tangent.Unitize();
                tangent.Rotate(0.0 - 6.2831853071795862 / 4.0, normal);
                return tangent;
            }

            public static Vector3d GetTangentVector(Curve curve, Point3d point)
            {
                double t = 0.0;
                curve.ClosestPoint(point, out t);
                Vector3d vector3d = curve.TangentAt(t);
                vector3d.Unitize();
                return vector3d;
            }

            protected Vector3d upVector = new Vector3d(0.0, 0.0, 1.0);

            /// <summary>
            /// The base line's start, set by ComputePoints before the chain is built.
            /// </summary>
            protected Point3d lastPoint;

            protected Point3d hitPoint;

            /// <summary>
            /// First point of the returned list: where the guide line from points[0] meets the
            /// offset line.
            /// </summary>
            protected Point3d outerStart;

            protected Point3d outerTarget;

            protected List<bool> cornerFlags;

            protected List<double> cornerWidths;

            /// <summary>
            /// thicknessRatio times the base line's length.
            /// </summary>
            protected double offsetDistance;

            protected double thicknessRatio;

            protected Line baseLine;
        }

        /// <summary>
        /// A cross-piece through one chain point, with outerPoint and innerPoint symmetric about
        /// centerPoint along baseDirection turned by the angle minus 90 degrees.
        /// </summary>
        public class OffsetSegment
        {
            public OffsetSegment(Point3d center, Vector3d direction, double angle, double segmentWidth)
            {
                this.angleDegrees = 0.0;
                this.width = 0.0;
                this.upAxis = new Vector3d(0.0, 0.0, 1.0);
                this.centerPoint = center;
                this.baseDirection = direction;
                this.angleDegrees = angle;
                this.outerPoint = new Point3d(0.0, 0.0, 0.0);
                this.innerPoint = new Point3d(0.0, 0.0, 0.0);
                this.width = segmentWidth;
                this.SetAngleAndWidth(this.angleDegrees, this.width);
            }

            /// <summary>
            /// Recomputes both end points from the stored center and direction, so it can be called
            /// again to re-tilt or resize a segment.
            /// </summary>
            public void SetAngleAndWidth(double angle, double segmentWidth)
            {
                this.angleDegrees = angle;
                this.width = segmentWidth;
                Vector3d vector3d = new Vector3d(this.baseDirection);
                // With baseDirection (1,0,0), angle 0 gives (0,-1,0) and angle 90 gives (1,0,0).
                // The rotation uses the unclamped angle; only the cosine below sees the clamp.
                vector3d.Rotate(0.0 - 6.2831853071795862 / 4.0 + Math.PI * this.angleDegrees / 180.0, this.upAxis);
                vector3d.Unitize();
                double halfWidth = this.width / 2.0;
                // The clamp keeps the cosine away from zero on either side, so the half width can
                // grow by at most about 57 times, the factor at 89 degrees.
                if (angle >= 89.0)
                {
                    angle = 89.0;
                }
                else if (angle <= -89.0)
                {
                    angle = -89.0;
                }
                // For width 10 at 60 degrees the half width becomes 5 / 0.5 = 10, so the points
                // lie 20 apart. Measured across the angle-0 direction, that span is 20 × cos 60 =
                // 10, the given width.
                double cosine = System.Math.Abs(System.Math.Cos(Math.PI * angle / 180.0));
                if (cosine != 0.0)
                {
                    halfWidth /= cosine;
                }
                Vector3d offset = new Vector3d(vector3d);
                offset = vector3d * halfWidth;
                this.outerPoint = this.centerPoint + offset;
                // innerPoint is outerPoint mirrored through centerPoint.
                offset = -vector3d * halfWidth;
                this.innerPoint = this.centerPoint + offset;
            }

            protected Vector3d upAxis;

            protected Vector3d baseDirection;

            public Point3d centerPoint;

            public Point3d outerPoint;

            public Point3d innerPoint;

            public double angleDegrees;

            public double width;
        }

        /// <summary>
        /// Builds a jointed chain from paired base and direction points, where each joint turns
        /// everything after it about world Z.
        /// </summary>
        public class ProfileBuilder
        {
            public ProfileBuilder(List<Point3d> basePoints, List<Point3d> directionPoints, List<bool> flags, List<double> values)
            {
                // Prepending true keeps values[0] unconditionally, and values[i] for i ≥ 1
                // survives when flags[i - 1] is true. For example, flags [F,T] with values
                // [30,45,60] become [T,F,T] and keep [30,60].
                this.flags = new List<bool>(flags);
                this.flags.Insert(0, true);
                this.filteredValues = GeometryHelpers.FilterByFlags(this.flags, values);
                this.basePoints = basePoints;
                this.directionPoints = directionPoints;
                this.innerPoints = new List<Point3d>();
                this.outerPoints = new List<Point3d>();
                // These are working copies that AdvanceAndRotate consumes from the front, leaving
                // basePoints and directionPoints as given.
                this.leftPoints = new List<Point3d>(this.basePoints);
                this.rightPoints = new List<Point3d>(this.directionPoints);
                this.normal = new Vector3d(0.0, 0.0, 1.0);
                this.remainingValues = new List<double>(this.filteredValues);
                // The loop runs basePoints.Count - 1 steps, and each step fixes the position of
                // the next joint.
                for (int i = 0; i < this.basePoints.Count - 1; i++)
                {
                    // These discarded reads still throw when directionPoints or filteredValues has
                    // fewer items than the loop needs, which ends TrySolveProfile with false.
                    _ = this.basePoints[i];
                    _ = this.directionPoints[i];
                    _ = this.filteredValues[i];
                    this.AdvanceAndRotate();
                    if (this.rightPoints.Count >= 1)
                    {
                        // After each step, the front of each working list is the next pair,
                        // already turned by every earlier step.
                        this.outerPoints.Add(this.rightPoints[0]);
                        this.innerPoints.Add(this.leftPoints[0]);
                    }
                }
                // The first pair never rotates and is prepended unchanged. For example, base
                // points (0,0),(10,0),(20,0) with angles [90,0] end as (0,0),(0,10),(0,20).
                this.outerPoints.Insert(0, this.directionPoints[0]);
                this.innerPoints.Insert(0, this.basePoints[0]);
            }

            /// <summary>
            /// Pops the front pivot, angle and right point, then turns every remaining left and
            /// right point about that pivot. Empty lists leave the pivot at the origin and the
            /// angle at 0.
            /// </summary>
            public void AdvanceAndRotate()
            {
                Point3d pivot = default(Point3d);
                double angle = 0.0;
                if (this.leftPoints.Count >= 1)
                {
                    pivot = this.leftPoints[0];
                }
                if (this.remainingValues.Count >= 1)
                {
                    angle = this.remainingValues[0];
                }
                if (this.leftPoints.Count >= 1)
                {
                    this.leftPoints.RemoveAt(0);
                }
                if (this.rightPoints.Count >= 1)
                {
                    this.rightPoints.RemoveAt(0);
                }
                if (this.remainingValues.Count >= 1)
                {
                    this.remainingValues.RemoveAt(0);
                }
                int count = System.Math.Min(this.leftPoints.Count, this.rightPoints.Count);
                if (count < 1)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    Point3d leftPoint = this.leftPoints[i];
                    Point3d rightPoint = this.rightPoints[i];
                    double radians = Math.PI * angle / 180.0;
                    // Positive angles turn counter-clockwise about world Z through the pivot.
                    Transform transform = Transform.Rotation(Math.Sin(radians), Math.Cos(radians), normal, pivot);
                    Point3d item = transform * leftPoint;
                    this.leftPoints[i] = item;
                    transform = Transform.Rotation(Math.Sin(radians), Math.Cos(radians), normal, pivot);
                    item = transform * rightPoint;
                    this.rightPoints[i] = item;
                }
            }

            /// <summary>
            /// Returns the builder's own lists rather than copies, as do the two getters below.
            /// </summary>
            public Tuple<List<Point3d>, List<Point3d>> GetPairs()
            {
                return Tuple.Create(outerPoints, innerPoints);
            }

            public List<Point3d> GetOuterPoints()
            {
                return outerPoints;
            }

            public List<Point3d> GetInnerPoints()
            {
                return innerPoints;
            }

            public List<Line> BuildNormalLines()
            {
                // A degree-5 curve with chord-length parameters through the inner points provides
                // the tangent at each one.
                Curve curve = Curve.CreateInterpolatedCurve(innerPoints, 5, CurveKnotStyle.Chord);
                List<Line> list = new List<Line>();
                foreach (Point3d point in innerPoints)
                {
                    Vector3d v = GeometryHelpers.GetNormalVector(curve, point);
                    Vector3d v2 = v * -40.0;
                    Point3d endPoint = point + v2;
                    Line item = new Line(point, endPoint);
                    list.Add(item);
                }
                return list;
            }

            protected List<bool> flags;

            protected List<double> filteredValues;

            protected List<double> remainingValues;

            protected List<Point3d> basePoints;

            protected List<Point3d> directionPoints;

            protected List<Point3d> innerPoints;

            protected List<Point3d> outerPoints;

            protected List<Point3d> leftPoints;

            protected List<Point3d> rightPoints;

            protected Vector3d normal;
        }

        /// <summary>
        /// Assembles a fixed-order point list around caller-supplied middle points and exposes
        /// variants of it.
        /// </summary>
        public class PolylineBuilder
        {
            public PolylineBuilder(List<Point3d> sourcePoints, Point3d startPoint, Point3d midPoint, Point3d endPoint, List<Vector3d> vectors, Point3d tipPoint, List<Point3d> middlePoints)
            {
                this.endPoint = endPoint;
                this.middlePoints = middlePoints;
                List<Point3d> list = new List<Point3d>();
                this.startPoint = startPoint;
                this.sourcePoints = sourcePoints;
                this.midPoint = midPoint;
                this.vectors = vectors;
                this.tipPoint = tipPoint;
                // The order is first source point, middle points, start, mid, end, last source
                // point. Two middle points give seven points.
                list.Add(this.sourcePoints[0]);
                foreach (Point3d item in this.middlePoints)
                {
                    list.Add(item);
                }
                list.Add(this.startPoint);
                list.Add(this.midPoint);
                list.Add(this.endPoint);
                int index = this.sourcePoints.Count;
                // At least one source point is needed; with exactly one, it appears at both ends.
                list.Add(this.sourcePoints[index - 1]);
                resultPoints = list;
            }

            public virtual object GetPolyline()
            {
                return resultPoints;
            }

            /// <summary>
            /// Holds only the middle points, start and mid, without the source ends or endPoint.
            /// </summary>
            public virtual object GetOpenPolyline()
            {
                List<Point3d> list = new List<Point3d>();
                foreach (Point3d item in middlePoints)
                {
                    list.Add(item);
                }
                list.Add(startPoint);
                list.Add(midPoint);
                return list;
            }

            /// <summary>
            /// Inserts the unit direction from startPoint to tipPoint before the last vector, so
            /// [a,b,c] becomes [a,b,t,c]. An empty vector list throws at the index.
            /// </summary>
            public List<Vector3d> GetAdjustedVectors()
            {
                List<Vector3d> list = new List<Vector3d>();
                foreach (Vector3d item in vectors)
                {
                    list.Add(item);
                }
                int index = list.Count;
                Vector3d lastVector = list[index - 1];
                list.RemoveAt(index - 1);
                Vector3d tipDirection = tipPoint - startPoint;
                tipDirection.Unitize();
                list.Add(tipDirection);
                list.Add(lastVector);
                return list;
            }

            /// <summary>
            /// For flags [a,b,c], list2 becomes [T,a,T,b,c] and filters values1 and values2, while
            /// list becomes [a,T,b,c] and filters values3 and values4. Fewer than two flags make
            /// Insert throw.
            /// </summary>
            public virtual object ComputeWeightLists(List<bool> flags, List<double> values1, List<double> values2, List<double> values3, List<double> values4)
            {
                List<bool> list = new List<bool>(flags);
                List<bool> list2 = new List<bool>(flags);
                list2.Insert(0, true);
                int count = list2.Count;
                list2.Insert(count - 2, true);
                List<double> item = GeometryHelpers.FilterByFlags(list2, values1);
                List<double> item2 = GeometryHelpers.FilterByFlags(list2, values2);
                count = list.Count;
                list.Insert(count - 2, true);
                List<double> item3 = GeometryHelpers.FilterByFlags(list, values3);
                List<double> item4 = GeometryHelpers.FilterByFlags(list, values4);
                return Tuple.Create(item, item2, item3, item4);
            }

            protected List<Point3d> startPoints;

            protected List<Point3d> sourcePoints;

            protected List<Point3d> middlePoints;

            protected List<Point3d> resultPoints;

            protected Point3d startPoint;

            protected Point3d midPoint;

            protected Point3d tipPoint;

            protected Point3d endPoint;

            protected List<Vector3d> vectors;
        }

        /// <summary>
        /// Joins consecutive segments with interpolated curves whose middle points and end tangents
        /// come from per-segment percentages and angles.
        /// </summary>
        public class SegmentBuilder
        {
            public SegmentBuilder(List<bool> flags, List<double> distances, List<double> angles, List<Point3d> points, List<OffsetSegment> segments, List<double> startAngles, List<double> twistAngles)
            {
                upVector = new Vector3d(0.0, 0.0, 1.0);
                this.distances = distances;
                this.angles = angles;
                // keepFlags is the caller's list, padded in place with true at both ends so the
                // first and last values always survive. For example, [T,F,T] becomes [T,T,F,T,T],
                // keeping indices 0, 1, 3 and 4 of five distances.
                keepFlags = flags;
                keepFlags.Add(true);
                keepFlags.Insert(0, true);
                this.segments = segments;
                this.startAngles = startAngles;
                this.twistAngles = twistAngles;
                this.distances = GeometryHelpers.FilterByFlags(keepFlags, this.distances);
                this.angles = GeometryHelpers.FilterByFlags(keepFlags, this.angles);
                int count = points.Count;
                // Needs at least two points; the last two are kept to close the result list.
                penultimatePoint = points[count - 2];
                lastPoint = points[count - 1];
                inputPoints = points;
            }

            /// <summary>
            /// Starts at the polyline's first point and, from each segment, draws a curve to its
            /// outer point and a line across to its inner point. The inner point then starts the
            /// next curve.
            /// </summary>
            public Tuple<List<Point3d>, List<Curve>> BuildSegments()
            {
                Point3d currentPoint = inputPoints[0];
                int pass = 0;
                resultPoints = new List<Point3d>();
                // The prepended zeros shift each list by one so index i lines up with segments[i].
                // Pass 0 only advances, so segments[0] never produces geometry and value k pairs
                // with segments[k + 1]. startAngles and twistAngles are the caller's lists.
                distances.Insert(0, 0.0);
                angles.Insert(0, 0.0);
                List<Curve> list = new List<Curve>();
                startAngles.Insert(0, 0.0);
                twistAngles.Insert(0, 0.0);
                // The loop length comes from distances, so angles, segments, startAngles and
                // twistAngles need at least as many items.
                for (int i = 0; i < distances.Count; i++)
                {
                    double distanceValue = distances[i];
                    double angleValue = angles[i];
                    OffsetSegment segment = segments[i];
                    double startAngle = startAngles[i];
                    double twistAngle = twistAngles[i];
                    if (pass != 0)
                    {
                        double length = segment.outerPoint.DistanceTo(currentPoint);
                        double along = length * angleValue / 100.0 + 0.0001;
                        // For example, from (0,0,0) to an outer point at (100,0,0) with angleValue
                        // 50 and distanceValue 10, the offsets are 50.0001 along and 10.0001
                        // across, giving a middle point near (50,-10,0). With both percentages at
                        // 0, the middle point still sits about 0.00014 from currentPoint.
                        double across = length * distanceValue / 100.0 + 0.0001;
                        Vector3d direction = segment.outerPoint - currentPoint;
                        direction.Unitize();
                        Vector3d alongVector = direction * along;
                        // After this turn, direction is the chord turned clockwise, and both end
                        // tangents start from it.
                        direction.Rotate(0.0 - 6.2831853071795862 / 4.0, upVector);
                        Vector3d acrossVector = direction * across;
                        Point3d point3d = currentPoint + alongVector;
                        point3d += acrossVector;
                        resultPoints.Add(currentPoint);
                        resultPoints.Add(point3d);
                        // Vector3d is a struct, so each tangent is its own copy. The start tangent
                        // turns by minus startAngle and the end tangent by plus twistAngle.
                        Vector3d startTangent = direction;
                        startTangent.Rotate((0.0 - startAngle) * Math.PI / 180.0, upVector);
                        Vector3d endTangent = direction;
                        endTangent.Rotate(twistAngle * Math.PI / 180.0, upVector);
                        List<Point3d> list2 = new List<Point3d>
                        {
                            currentPoint,
                            point3d,
                            segment.outerPoint
                        };
                        // A degree-3, chord-parameterised curve runs through the start, middle and
                        // outer points with the two end tangents.
                        Curve curve = Curve.CreateInterpolatedCurve(list2, 3, CurveKnotStyle.Chord, startTangent, endTangent);
                        list.Add(curve);
                        LineCurve item = new LineCurve(new Line(segment.outerPoint, segment.innerPoint));
                        list.Add(item);
                        currentPoint = segment.innerPoint;
                    }
                    pass++;
                }
                // The polyline's last two points are appended after every segment's pair.
                resultPoints.Add(penultimatePoint);
                resultPoints.Add(lastPoint);
                return Tuple.Create(resultPoints, list);
            }

            protected Vector3d upVector;

            protected List<double> distances;

            protected List<double> angles;

            protected List<double> startAngles;

            protected List<double> twistAngles;

            protected List<bool> keepFlags;

            protected List<OffsetSegment> segments;

            protected Point3d penultimatePoint;

            protected Point3d lastPoint;

            protected List<Point3d> inputPoints;

            protected List<Point3d> resultPoints;
        }

        /// <summary>
        /// Static list and geometry helpers shared by the builders above.
        /// </summary>
        public static class GeometryHelpers
        {
            /// <summary>
            /// Drops the first and last items but never empties a non-empty list: counts of 5, 2, 1
            /// and 0 become 3, 1, 1 and 0.
            /// </summary>
            public static List<T0> CopyTrimmed<T0>(List<T0> source)
            {
                List<T0> list = new List<T0>(source);
                int count = list.Count;
                if (count > 1)
                {
                    list.RemoveAt(0);
                }
                count = list.Count;
                if (count > 1)
                {
                    list.RemoveAt(count - 1);
                }
                return list;
            }

            /// <summary>
            /// Zip stops at the shorter list, so extra values or flags are ignored. For example,
            /// flags [T,F,T] with values [1,2,3,4] give [1,3].
            /// </summary>
            public static List<T0> FilterByFlags<T0>(List<bool> flags, List<T0> values)
            {
                List<T0> list = new List<T0>();
                foreach (Tuple<bool, T0> item in Enumerable.Zip(flags, values, System.Tuple.Create<bool, T0>))
                {
                    bool keep = item.Item1;
                    T0 value = item.Item2;
                    if (keep)
                    {
                        list.Add(value);
                    }
                }
                return list;
            }

            /// <summary>
            /// A sign of -1 reverses the direction. Both tolerances are zero, and PointA of the
            /// first event is the point on the curve.
            /// </summary>
            public static Point3d IntersectCurveAlongVector(Curve curve, Point3d point, Vector3d direction, int sign)
            {
                direction *= sign;
                Line line = new Line(point, direction);
                return Intersection.CurveLine(curve, line, 0.0, 0.0)[0].PointA;
            }

            /// <summary>
            /// Turns the unit tangent at the closest point a quarter turn clockwise about world Z,
            /// so (1,0,0) gives (0,-1,0).
            /// </summary>
            public static Vector3d GetNormalVector(Curve curve, Point3d point)
            {
                Vector3d normal = new Vector3d(0.0, 0.0, 1.0);
                double t = 0.0;
                curve.ClosestPoint(point, out t);
                Vector3d vector3d = curve.TangentAt(t);
                vector3d.Unitize();
                vector3d.Rotate(0.0 - 6.2831853071795862 / 4.0, normal);
                return vector3d;
            }

            public static Vector3d GetTangentVector(Curve curve, Point3d point)
            {
                double t = 0.0;
                curve.ClosestPoint(point, out t);
                Vector3d vector3d = curve.TangentAt(t);
                vector3d.Unitize();
                return vector3d;
            }

            /// <summary>
            /// Each line runs from its point backwards by 100 times its direction. The result is
            /// the point on the first line at LineLine's parameter, or the world origin when
            /// LineLine returns false.
            /// </summary>
            public static Point3d IntersectLines(Point3d pointA, Vector3d directionA, Point3d pointB, Vector3d directionB)
            {
                Line line = new Line(pointA, directionA * -100.0);
                Line line2 = new Line(pointB, directionB * -100.0);
                if (!Intersection.LineLine(line, line2, out var parameterA, out var parameterB))
                {
                    return new Point3d(0.0, 0.0, 0.0);
                }
                return line.PointAt(parameterA);
            }
        }
    }
}
