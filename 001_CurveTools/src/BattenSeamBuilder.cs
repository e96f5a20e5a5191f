/*
 * Builds a sail's seam curves from rows of per-station seam values and batten station data, and
 * afterwards places points on the battens. The constructor keeps most of the caller's lists by
 * reference. It pads the station lists with the two luff edge ends and runs BuildGeometry at once.
 * Row 0 of InputSeams becomes an offset luff seam whose projected hits replace stations in
 * AdjustedLuffPoints. Each later row becomes a seam through points set a percentage of the way out
 * from those stations. BuildBattenPoints is called after construction and reads the Seams,
 * AdjustedLuffPoints and Battens left by that pass; throughout, -1000 in the tangent and curve
 * attribute lists is treated as unset.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace CurveTools
{
    public class BattenSeamBuilder
    {
        /// <summary>
        /// One CurveSampler per profile, in Profiles order, filled by CreateBattens;
        /// BuildBattenPoints indexes it by inner station.
        /// </summary>
        public List<CurveSampler> Battens;
        /// <summary>
        /// Points returned by the batten samplers in BuildBattenPoints: circle intersections for
        /// the luff seam first, then seam samples row by row.
        /// </summary>
        public List<Point3d> BattenPoints;
        protected Vector3d UpAxis;
        public List<Curve> SeamCurves;
        public List<Curve> Profiles;
        /// <summary>
        /// Points of every row from 1 on, including rows too sparse to make a seam, so its index is
        /// the row minus one, unlike Seams.
        /// </summary>
        public List<List<Point3d>> SectionPoints;
        public Point3d StartPoint;
        public Point3d EndPoint;
        /// <summary>
        /// Rows of per-station values: row 0 holds luff seam offset distances, and later rows hold
        /// percentages of the distance from the adjusted luff station to the batten end.
        /// </summary>
        protected List<List<double>> InputSeams;
        /// <summary>
        /// A new outer list over the same inner row lists as InputSeams.
        /// </summary>
        protected List<List<double>> SeamSegments;
        public List<Point3d> LuffEdgePoints;
        public List<Point3d> CurrentPoints;
        public List<Point3d> BattenEndPoints;
        /// <summary>
        /// Every projected luff point and every seam point, in the order they are made.
        /// </summary>
        public List<Point3d> ComputedPoints;
        /// <summary>
        /// Copy of the padded LuffEdgePoints whose entries are replaced by their hits on the luff
        /// seam; seam rows start from these points.
        /// </summary>
        public List<Point3d> AdjustedLuffPoints;
        public List<Point3d> LuffCurvePoints;
        public List<Point3d> PendingPoints;
        public List<Point3d> LuffPointsOnCurve;
        public List<Point3d> SeamEdgePoints;
        protected List<Vector3d> BattenVectors;
        /// <summary>
        /// The caller's list, padded in the constructor with true at both ends so the two luff edge
        /// end stations are always selected.
        /// </summary>
        protected List<bool> BattenExists;
        /// <summary>
        /// Scratch field reused by BuildSeams and BuildBattenPoints for the current row's selected
        /// values.
        /// </summary>
        public List<double> SeamValues;
        public List<double> SeamStartTangents;
        public List<double> SeamEndTangents;
        protected Curve LuffEdge;
        protected Curve LuffCurve;
        /// <summary>
        /// Set only when row 0 yields at least two offset points; it shifts every seam index in
        /// BuildBattenPoints by one.
        /// </summary>
        protected bool HasLuffSeam;

        private List<UnrollInput> seams;
        public List<UnrollInput> Seams
        {
            get
            {
                return this.seams;
            }
            set
            {
                this.seams = value;
            }
        }

        /// <summary>
        /// Per-row settings shared by reference with the caller. A curve attribute serves as the
        /// interpolation degree, where 1 means polyline, a negative value other than -1000 means
        /// polyline after fitting, and -1000 means unset; resolved values are written back into
        /// this list.
        /// </summary>
        private List<int> seamCurveAttributes = new List<int>();
        /// <summary>
        /// A cutting attribute of 1 sets Reversed on that row's seam.
        /// </summary>
        private List<int> seamCuttingAttributes = new List<int>();
        /// <summary>
        /// Optional per-row values copied into each seam's Tolerance; rows past the end of this
        /// list leave Tolerance as it is.
        /// </summary>
        private List<double> seamOffsetAttributes = new List<double>();

        /// <summary>
        /// Most lists are stored without copying, so the padding done later by
        /// ExtendLuffEdgePoints, ExtendBattenEndPoints and the BattenExists inserts changes the
        /// caller's lists too; SailBuilder trims those ends off again.
        /// </summary>
        public BattenSeamBuilder(List<List<double>> inputSeams, List<bool> battenExists, List<Point3d> luffEdgePoints, List<Vector3d> battenVectors, Curve luffEdge, List<Point3d> battenEndPoints, Curve luffCurve, List<Point3d> luffCurvePoints, List<double> seamStartTangents, List<double> seamEndTangents, List<Curve> profiles, List<int> inSeamCurveAttributes, List<int> inSeamCuttingAttributes, List<double> inSeamOffsetAttributes)
        {
            SeamEdgePoints = new List<Point3d>();
            LuffPointsOnCurve = new List<Point3d>();
            HasLuffSeam = false;
            Battens = new List<CurveSampler>();
            BattenPoints = new List<Point3d>();
            Profiles = profiles;
            PendingPoints = new List<Point3d>();
            UpAxis = new Vector3d(0, 0, 1);
            SeamStartTangents = seamStartTangents;
            SeamEndTangents = seamEndTangents;
            LuffCurve = luffCurve;
            LuffCurvePoints = luffCurvePoints;
            BattenEndPoints = battenEndPoints;
            ComputedPoints = new List<Point3d>();
            SectionPoints = new List<List<Point3d>>();
            SeamCurves = new List<Curve>();
            InputSeams = inputSeams;
            SeamSegments = new List<List<double>>(InputSeams);
            BattenExists = battenExists;
            // One true at each end, matching the luff edge start and end that ExtendLuffEdgePoints
            // adds to LuffEdgePoints.
            BattenExists.Add(true);
            BattenExists.Insert(0, true);
            LuffEdgePoints = luffEdgePoints;
            BattenVectors = battenVectors;
            LuffEdge = luffEdge;
            Seams = new List<UnrollInput>();
            seamCurveAttributes = inSeamCurveAttributes;
            seamCuttingAttributes = inSeamCuttingAttributes;
            seamOffsetAttributes = inSeamOffsetAttributes;
            // All seam geometry is built here, so SeamCurves, Seams and ComputedPoints are
            // complete once the constructor returns.
            BuildGeometry();
        }

        // Determines in what order the parts of the sail geometry are built.
        public void BuildGeometry()
        {
            // Both Extend calls must run before AdjustedLuffPoints is copied, so that it carries
            // the padded end stations.
            CreateBattens();
            ExtendLuffEdgePoints();
            ExtendBattenEndPoints();
            CurrentPoints = new List<Point3d>();
            // A separate copy: projection replaces entries here while LuffEdgePoints stays as it
            // is, and BuildBattenPoints measures the distance between the two.
            AdjustedLuffPoints = new List<Point3d>(LuffEdgePoints);

            // The luff seam goes first so that Seams[0] is the luff seam when there is one and the
            // other rows start from projected points.
            CreateLuffSeam();
            BuildSeams();
        }

        private void CreateLuffSeam()
        {
            // Row 0 values are offset distances, not percentages; zero entries make no point.
            List<double> luffOffsets = CurveGeometryHelpers.SelectWhere<double>(BattenExists, InputSeams[0]);
            List<Point3d> luffPoints = OffsetPoints(LuffCurvePoints, BattenVectors, luffOffsets);
            // Fewer than two offset points make no luff seam, and Seams then starts with row 1's
            // seam.
            if (luffPoints.Count >= 2)
            {
                HasLuffSeam = true;
                UnrollInput luffSeam;
                Curve luffSeamCurve;
                CreateLuffSeam(luffPoints, out luffSeam, out luffSeamCurve);
                // Each padded luff edge station is cast along its batten vector onto the extended
                // seam curve; hits overwrite AdjustedLuffPoints.
                List<Point3d> projectedPoints = ProjectPointsToCurve(luffSeamCurve, LuffEdgePoints, BattenVectors);
                LuffPointsOnCurve = projectedPoints;
                // The rebuild comes after projection because the polyline passes through the
                // projected points.
                luffSeamCurve = RebuildLuffSeamCurve(luffSeam, luffSeamCurve);
                SeamCurves.Add(luffSeamCurve);
                Seams.Add(luffSeam);
            }
        }

        /// <summary>
        /// When the resolved attribute is 1, the seam becomes a polyline through the projected hits
        /// and replaces both the returned curve and the seam's SourceCurve; otherwise the extended
        /// curve is kept.
        /// </summary>
        private Curve RebuildLuffSeamCurve(UnrollInput luffSeam, Curve luffSeamCurve)
        {
            if (seamCurveAttributes[0] == 1)
            {
                luffSeamCurve = new PolylineCurve(LuffPointsOnCurve);
                luffSeam.SourceCurve = luffSeamCurve;
            }

            return luffSeamCurve;
        }

        /// <summary>
        /// SourceCurve is set before the 100 unit extension at both ends, so the seam keeps the
        /// unextended curve while the caller gets the extended one to project onto; stations lying
        /// beyond the first or last offset point can then still hit it.
        /// </summary>
        private void CreateLuffSeam(List<Point3d> inputPts, out UnrollInput luffSeam, out Curve luffSeamCurve)
        {
            luffSeam = new UnrollInput();
            luffSeam.Trim = true;
            luffSeamCurve = null;

            luffSeam.StartParameter = SeamStartTangents[0];
            luffSeam.EndParameter = SeamEndTangents[0];

            if (inputPts.Count == 2)
            {
                luffSeamCurve = CreateTwoPointLuffCurve(inputPts, luffSeam, luffSeamCurve);
            }
            else if (inputPts.Count > 2)
            {
                luffSeamCurve = CreateLuffCurve(inputPts);
            }

            luffSeam.SourceCurve = luffSeamCurve;
            // Attribute 0 is read here after the curve builders have written its resolved value.
            luffSeam.Reversed = seamCuttingAttributes[0] == 1;
            luffSeam.Divisions = seamCurveAttributes[0];

            if (seamOffsetAttributes.Count > 0)
            {
                luffSeam.Tolerance = seamOffsetAttributes[0];
            }

            // A polyline is extended with straight ends; other curves are continued smoothly.
            if (seamCurveAttributes[0] == 1)
            {
                luffSeamCurve = luffSeamCurve.Extend(CurveEnd.End, 100, CurveExtensionStyle.Line);
                luffSeamCurve = luffSeamCurve.Extend(CurveEnd.Start, 100, CurveExtensionStyle.Line);
                return;
            }

            luffSeamCurve = luffSeamCurve.Extend(CurveEnd.End, 100, CurveExtensionStyle.Smooth);
            luffSeamCurve = luffSeamCurve.Extend(CurveEnd.Start, 100, CurveExtensionStyle.Smooth);
        }

        /// <summary>
        /// Chooses degree and end tangents from attribute 0 and the row 0 angles. Example:
        /// attribute -3 with no angles sets polyline, flips the attribute to 3, fits a degree 3
        /// curve, then writes 1 back, so the extension is straight and RebuildLuffSeamCurve swaps
        /// in a polyline.
        /// </summary>
        private Curve CreateLuffCurve(List<Point3d> inputPts)
        {
            bool polyline = seamCurveAttributes[0] != -1000 && seamCurveAttributes[0] < 0;
            // End tangents are used only when both angles are set.
            bool hasEndTangents = SeamStartTangents[0] != -1000 && !(SeamEndTangents[0] == -1000);
            bool degreeUnset = seamCurveAttributes[0] == -1000;

            if (seamCurveAttributes[0] < 0 && seamCurveAttributes[0] != -1000)
            {
                seamCurveAttributes[0] *= -1;
            }

            Curve luffSeamCurve = null;

            // Each tangent is (-1,0,0) turned about UpAxis by the angle in degrees: 0 keeps
            // (-1,0,0), and 90 gives (0,-1,0).
            Vector3d endTangent1 = new Vector3d(-1, 0, 0);
            Vector3d endTangent2 = new Vector3d(-1, 0, 0);
            endTangent1.Rotate(SeamStartTangents[0] * Math.PI / 180, UpAxis);
            endTangent2.Rotate(SeamEndTangents[0] * Math.PI / 180, UpAxis);

            // An unset degree becomes 3 with tangents or 5 without, written back so that Divisions
            // and later reads see it.
            if (hasEndTangents && degreeUnset)
            {
                luffSeamCurve = Curve.CreateInterpolatedCurve(inputPts, 3, CurveKnotStyle.Chord, endTangent1, endTangent2);

                seamCurveAttributes[0] = 3;
            }
            else if ((!hasEndTangents) && degreeUnset)
            {
                luffSeamCurve = Curve.CreateInterpolatedCurve(inputPts, 5, CurveKnotStyle.Chord);

                seamCurveAttributes[0] = 5;
            }
            else if (hasEndTangents && !degreeUnset)
            {
                luffSeamCurve = Curve.CreateInterpolatedCurve(inputPts, seamCurveAttributes[0], CurveKnotStyle.Chord, endTangent1, endTangent2);
            }
            else if ((!hasEndTangents) && (!degreeUnset))
            {
                if (seamCurveAttributes[0] == 1)
                {
                    luffSeamCurve = new PolylineCurve(inputPts);
                }
                else
                {
                    luffSeamCurve = Curve.CreateInterpolatedCurve(inputPts, seamCurveAttributes[0], CurveKnotStyle.Chord);
                }
            }

            if (polyline)
            {
                seamCurveAttributes[0] = 1;
            }

            return luffSeamCurve;
        }

        /// <summary>
        /// With both angles set, the two points are joined by a cubic with those end tangents;
        /// otherwise they are joined by a straight line and the seam's parameters are reset to
        /// -1000. Either way, attribute 0 ends up as 3 or 1.
        /// </summary>
        private Curve CreateTwoPointLuffCurve(List<Point3d> inputPts, UnrollInput luffSeam, Curve luffSeamCurve)
        {
            if (inputPts.Count == 2 && SeamStartTangents[0] != -1000 && SeamEndTangents[0] != -1000)
            {
                luffSeamCurve = CreateTangentCurve(SeamStartTangents[0], SeamEndTangents[0], inputPts[0], inputPts[1]);
                seamCurveAttributes[0] = 3;
            }
            else if (inputPts.Count == 2)
            {
                seamCurveAttributes[0] = 1;
                luffSeamCurve = new LineCurve(new Line(inputPts[0], inputPts[1]));
                luffSeam.StartParameter = -1000;
                luffSeam.EndParameter = -1000;
            }

            if (seamCurveAttributes[0] != -1000 && seamCurveAttributes[0] < 0)
            {
                seamCurveAttributes[0] = 1;
            }

            return luffSeamCurve;
        }

        private void BuildSeams()
        {
            // Row 0 is the luff seam, so seam rows start at 1.
            for (int i = 1; i < InputSeams.Count; i++)
            {
                SeamValues = CurveGeometryHelpers.SelectWhere<double>(BattenExists, InputSeams[i]);
                CurrentPoints = new List<Point3d>();

                for (int j = 0; j < SeamValues.Count; j++)
                {
                    // Example: a station 2000 units from its batten end with value 25 gives a
                    // point 500 units along BattenVectors[j] from AdjustedLuffPoints[j].
                    double legLength = SeamValues[j];
                    if (legLength != 0)
                    {
                        Point3d startPt = AdjustedLuffPoints[j];
                        Point3d endPt = BattenEndPoints[j];
                        Vector3d endVector = BattenVectors[j];

                        double dist = startPt.DistanceTo(endPt);

                        if (i != 0)
                        {
                            legLength = dist * legLength / 100;
                        }

                        Point3d addPt = OffsetPoint(startPt, endVector, legLength);

                        CurrentPoints.Add(addPt);
                        ComputedPoints.Add(addPt);
                    }
                }

                // A row with fewer than two nonzero values makes no seam; this is why
                // BuildBattenPoints counts sparse rows to map rows to Seams indices.
                if (CurrentPoints.Count >= 2)
                {
                    Curve seamCurve;
                    UnrollInput seam;
                    CreateSeam(i, out seamCurve, out seam);
                    // Only the seam from the last row gets Extend; if that row is sparse, no seam
                    // gets it.
                    if (i == InputSeams.Count - 1)
                    {
                        seam.Extend = true;
                    }
                    Seams.Add(seam);
                    SeamCurves.Add(seamCurve);
                }

                // Added for sparse rows as well.
                SectionPoints.Add(CurrentPoints);
            }
        }

        /// <summary>
        /// More than two points: attribute 1 gives a polyline; otherwise an unset attribute becomes
        /// 5 in the shared list, and when both angles are set a degree 3 curve with end tangents is
        /// fitted, else the attribute is the degree. Unlike the luff seam, Trim is not set and the
        /// curve is not extended.
        /// </summary>
        private void CreateSeam(int index, out Curve seamCurve, out UnrollInput seam)
        {
            seam = new UnrollInput();
            seamCurve = null;

            seam.StartParameter = SeamStartTangents[index];
            seam.EndParameter = SeamEndTangents[index];

            // With exactly two points and not both tangent angles set, the seam is a straight line;
            // if both angles are given, it is a cubic with those end tangents.
            if (CurrentPoints.Count == 2 && (seam.StartParameter == -1000 || seam.EndParameter == -1000))
            {
                Line line = new Line(CurrentPoints[0], CurrentPoints[1]);
                seamCurve = new LineCurve(line);
                seam.StartParameter = -1000;
                seam.EndParameter = -1000;
            }
            else if (CurrentPoints.Count == 2)
            {
                seamCurve = null;
                seamCurve = CreateTangentCurve(SeamStartTangents[index], SeamEndTangents[index], CurrentPoints[0], CurrentPoints[1]);
            }
            else if (seamCurveAttributes[index] == 1)
            {
                seamCurve = new PolylineCurve(CurrentPoints);
            }
            else
            {
                if (seamCurveAttributes[index] == -1000)
                {
                    seamCurveAttributes[index] = 5;
                }

                Vector3d endTangent1 = new Vector3d(-1, 0, 0);
                Vector3d endTangent2 = new Vector3d(-1, 0, 0);
                endTangent1.Rotate(SeamStartTangents[index] * Math.PI / 180, UpAxis);
                endTangent2.Rotate(SeamEndTangents[index] * Math.PI / 180, UpAxis);

                if (SeamStartTangents[index] != -1000 && SeamEndTangents[index] != -1000)
                {
                    seamCurve = Curve.CreateInterpolatedCurve(CurrentPoints, 3, CurveKnotStyle.Chord, endTangent1, endTangent2);
                }
                else
                {
                    seamCurve = Curve.CreateInterpolatedCurve(CurrentPoints, seamCurveAttributes[index], CurveKnotStyle.Chord);
                }
            }

            seam.SourceCurve = seamCurve;
            seam.Divisions = seamCurveAttributes[index];
            seam.Reversed = seamCuttingAttributes[index] == 1;

            // Tolerance is set only when the offset list reaches this row.
            if (seamOffsetAttributes.Count > index)
            {
                seam.Tolerance = seamOffsetAttributes[index];
            }
        }

        /// <summary>
        /// Fits a cubic through the two points with end tangents built from the angles as in
        /// CreateLuffCurve, and falls back to a straight line when the fit returns null.
        /// </summary>
        private Curve CreateTangentCurve(double startAngle, double endAngle, Point3d startPt, Point3d endPt)
        {
            Curve tangentCurve = null;
            List<Point3d> points = new List<Point3d>();
            points.Add(startPt);
            points.Add(endPt);

            Vector3d endTangent1 = new Vector3d(-1, 0, 0);
            Vector3d endTangent2 = new Vector3d(-1, 0, 0);
            endTangent1.Rotate(startAngle * Math.PI / 180, UpAxis);
            endTangent2.Rotate(endAngle * Math.PI / 180, UpAxis);

            tangentCurve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord, endTangent1, endTangent2);
            if (tangentCurve == null)
            {
                tangentCurve = new LineCurve(new Line(startPt, endPt));
            }

            return tangentCurve;
        }

        /// <summary>
        /// Moves each point that has a nonzero distance along the LuffCurve normal at that point,
        /// taken from GetCurveNormal. Zero distances drop the point, so the result can be shorter
        /// than the input. distances must have at least as many entries as inputPts.
        /// </summary>
        public List<Point3d> OffsetPoints(List<Point3d> inputPts, List<Vector3d> normalVectors, List<double> distances)
        {
            List<Point3d> outputPts = new List<Point3d>();
            for (int i = 0; i < inputPts.Count; i++)
            {
                double distance = distances[i];
                if (distance != 0)
                {
                    Point3d luffPoint = inputPts[i];
                    Vector3d direction = CurveGeometryHelpers.GetCurveNormal(LuffCurve, luffPoint);
                    Point3d addPt = OffsetPoint(luffPoint, direction, distance);
                    outputPts.Add(addPt);
                }
            }

            return outputPts;
        }

        /// <summary>
        /// Casts a line from each station along its direction, using the point FindLineIntersection
        /// returns. A result whose X is -100000 is skipped and leaves that AdjustedLuffPoints entry
        /// unchanged. The loop runs over directions, so inputPts and AdjustedLuffPoints must be at
        /// least as long.
        /// </summary>
        public List<Point3d> ProjectPointsToCurve(Curve curve, List<Point3d> inputPts, List<Vector3d> directions)
        {
            List<Point3d> outputPts = new List<Point3d>();
            for (int i = 0; i < directions.Count; i++)
            {
                Point3d startPt = inputPts[i];
                Vector3d direction = directions[i];
                Point3d hitPt = CurveGeometryHelpers.FindLineIntersection(curve, startPt, direction, 1);
                if (hitPt.X != -100000)
                {
                    AdjustedLuffPoints[i] = hitPt;
                    outputPts.Add(hitPt);
                    ComputedPoints.Add(hitPt);
                }
            }

            return outputPts;
        }

        /// <summary>
        /// endVector is a value copy, so unitizing it leaves the caller's vector unchanged; the
        /// point moves dist units, backward when dist is negative.
        /// </summary>
        public Point3d OffsetPoint(Point3d startPt, Vector3d endVector, double dist)
        {
            endVector.Unitize();
            return startPt + endVector * dist;
        }

        /// <summary>
        /// For the luff seam, each batten gets a circle intersection whose radius is the distance
        /// its luff edge station moved to reach the seam. Each seam row then adds samples at its
        /// percentage values. Always returns true.
        /// </summary>
        public bool BuildBattenPoints()
        {
            // Drops the two luff edge end stations added by ExtendLuffEdgePoints, leaving one
            // point per inner station.
            List<Point3d> innerLuffPts = new List<Point3d>(LuffEdgePoints);
            innerLuffPts.RemoveAt(innerLuffPts.Count - 1);
            innerLuffPts.RemoveAt(0);

            SeamEdgePoints = new List<Point3d>(AdjustedLuffPoints);

            if (HasLuffSeam && Seams.Count > 0)
            {
                Seams[0].IsPlanar = true;
                Seams[0].KeepEnds = true;
                // AdjustedLuffPoints holds every station, projected where it hit the seam; the two
                // end stations are dropped so index z lines up with Profiles.
                SeamEdgePoints.RemoveAt(SeamEdgePoints.Count - 1);
                SeamEdgePoints.RemoveAt(0);

                // Assumes at least Profiles.Count inner stations.
                for (int z = 0; z < Profiles.Count; z++)
                {
                    Point3d inputPt = SeamEdgePoints[z];
                    Point3d startPt = innerLuffPts[z];

                    double distance = startPt.DistanceTo(inputPt);

                    Point3d addPt = Battens[z].AddCircleIntersection(distance);
                    BattenPoints.Add(addPt);
                }
            }

            int skippedRows = 0;
            // The luff seam, when there is one, is row 0's seam at index 0, so a sparse row 1
            // gets the same index and is skipped as well.
            int previousSeamIndex = -Convert.ToInt32(!HasLuffSeam);
            for (int i = 1; i < SeamSegments.Count; i++)
            {
                // Rows with fewer than two nonzero values at batten stations made no seam curve in
                // BuildSeams, so they are counted to keep seamIndex in line with Seams.
                if (IsSparseRow(i))
                {
                    skippedRows++;
                }

                // Example with a luff seam and row 2 sparse: row 1 maps to Seams[1], row 2 gets 1
                // again and is skipped, and row 3 maps to 3 - 0 - 1 = 2.
                int seamIndex = i - Convert.ToInt32(!HasLuffSeam) - skippedRows;
                SeamValues = CurveGeometryHelpers.SelectWhere<double>(BattenExists, SeamSegments[i]);
                CurrentPoints = new List<Point3d>();

                // An index equal to the previous one means this row made no seam.
                if (seamIndex != previousSeamIndex)
                {
                    if (seamIndex < Seams.Count)
                    {
                        // A nonzero value at the padded start station makes the seam planar, and a
                        // nonzero value at the padded end station keeps its ends.
                        Seams[seamIndex].IsPlanar = !(SeamValues[0] == 0);
                        Seams[seamIndex].KeepEnds = !(SeamValues[SeamValues.Count - 1] == 0);
                    }

                    // Removes the padded end stations so that j lines up with Battens.
                    SeamValues.RemoveAt(0);
                    SeamValues.RemoveAt(SeamValues.Count - 1);

                    for (int j = 0; j < SeamValues.Count; j++)
                    {
                        // Values are percentages: 50 samples the batten at 0.5, tagged with
                        // seamIndex.
                        double fraction = SeamValues[j] / 100;
                        if (fraction != 0)
                        {
                            Point3d addPt = Battens[j].AddSample(fraction, seamIndex);
                            BattenPoints.Add(addPt);
                        }
                    }
                }

                previousSeamIndex = seamIndex;
            }

            return true;
        }

        /// <summary>
        /// A row is sparse when fewer than two of its selected values are nonzero, the same test
        /// BuildSeams uses before making a seam.
        /// </summary>
        private bool IsSparseRow(int row)
        {
            bool sparse = false;
            int count = 0;
            // Only stations with a batten count, as in BuildSeams.
            List<double> values = CurveGeometryHelpers.SelectWhere<double>(BattenExists, SeamSegments[row]);
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] != 0)
                {
                    count++;
                }
            }

            if (count < 2)
            {
                sparse = true;
            }

            return sparse;
        }

        /// <summary>
        /// Returns false when there are no profiles; BuildGeometry ignores the result and carries
        /// on without battens.
        /// </summary>
        public bool CreateBattens()
        {
            // checking to see if there are any profiles first.
            if (Profiles.Count != 0)
            {
                for (int i = 0; i < Profiles.Count; i++)
                {
                    CurveSampler batten = new CurveSampler(Profiles[i]);
                    Battens.Add(batten);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Repeats the first and last batten end points so that the end stations added to
        /// LuffEdgePoints have end points and the indices stay in step.
        /// </summary>
        private void ExtendBattenEndPoints()
        {
            Point3d firstPt = BattenEndPoints[0];
            Point3d lastPt = BattenEndPoints[BattenEndPoints.Count - 1];

            BattenEndPoints.Insert(0, firstPt);
            BattenEndPoints.Add(lastPt);
        }

        /// <summary>
        /// Adds the luff edge start and end as the first and last stations, with GetCurveNormal's
        /// result at each end as its batten vector; both lists belong to the caller, who sees the
        /// padding.
        /// </summary>
        private void ExtendLuffEdgePoints()
        {
            Point3d endPt = LuffEdge.PointAtEnd;
            Point3d startPt = LuffEdge.PointAtStart;
            Vector3d startTangent = CurveGeometryHelpers.GetCurveNormal(LuffEdge, LuffEdge.PointAtStart);
            Vector3d endTangent = CurveGeometryHelpers.GetCurveNormal(LuffEdge, LuffEdge.PointAtEnd);

            LuffEdgePoints.Add(endPt);
            BattenVectors.Add(endTangent);

            LuffEdgePoints.Insert(0, startPt);
            BattenVectors.Insert(0, startTangent);
        }

        /// <summary>
        /// Returns the point at t1 on the first line, as found by Intersection.LineLine; when that
        /// call fails, (0,0,-1000) is returned in its place.
        /// </summary>
        public Point3d IntersectLines(Point3d firstPt, Vector3d firstVector, Point3d secondPt, Vector3d secondVector)
        {
            Line inputLine1 = new Line(firstPt, firstVector);
            Line inputLine2 = new Line(secondPt, secondVector);

            double t1;
            double t2;
            if (!Intersection.LineLine(inputLine1, inputLine2, out t1, out t2))
            {
                return new Point3d(0, 0, -1000);
            }

            Point3d pt1 = inputLine1.PointAt(t1);

            return pt1;
        }
    }
}
