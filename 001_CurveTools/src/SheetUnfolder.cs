/*
 * Unrolls a chain of bent sheet parts into a flat strip with bend marks, and sends the geometry to
 * CurveHelpers.AddToLayer. Unfold copies each BrepPatch into a BrepEdgeTrimmer, chains the
 * trimmers end to start and splits their breps. It then derives per-joint directions and center
 * points and builds rays from them. The rays' start and end points live in fields that the drawing
 * steps read in turn: DrawOverview sets the reference curve and target points, ComputeCurvePoints
 * builds the main curve, curve segments and bend gaps, and DrawUnrolledLayout straightens the main
 * curve into a line marked at the bends. Every step reads state left by earlier ones, so the call
 * order in Unfold must hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Collections;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Input;
using Rhino.Input.Custom;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Rhino.Geometry.Intersect;
using System.Drawing;
using App.Resources;

namespace CurveTools
{
    /// <summary>
    /// Keeps the inputs and every intermediate result of one unfold in fields that the steps of
    /// Unfold read and overwrite in a fixed order. InitializeTrimmers, FilterLengths and
    /// FilterOffsets append to their lists without clearing them. A second Unfold on the same
    /// instance therefore adds to the trimmers, lengths and offsets left by the first.
    /// </summary>
    public class SheetUnfolder
    {
        //INPUT LIST
        public List<UnrollInput> BendRules = new List<UnrollInput>();

        #region input
        /// <summary>
        /// One patch per bent part, in chain order; InitializeTrimmers builds the trimmer at the
        /// same index from duplicates of its geometry.
        /// </summary>
        List<BrepPatch> parts = new List<BrepPatch>();
        public List<BrepPatch> GetParts() { return parts; }
        public void SetParts(List<BrepPatch> value) { parts = value; }
        /// <summary>
        /// Raw per-joint values. FilterLengths copies the entries that pass the padded selection
        /// mask into lengths, and copies only when this list is exactly two longer than the mask.
        /// </summary>
        List<double> angles = new List<double>();
        public List<double> GetAngles() { return angles; }
        public void SetAngles(List<double> value) { angles = value; }
        /// <summary>
        /// Filled by FilterLengths. ComputeCenterPoints reads lengths[i + 1] as the offset distance
        /// for the joint after trimmer i, so it needs at least as many entries as there are
        /// trimmers. ComputeEndCenterPoints uses the first and last entries for the two chain ends.
        /// </summary>
        List<double> lengths = new List<double>();
        public List<double> GetLengths() { return lengths; }
        public void SetLengths(List<double> value) { lengths = value; }
        /// <summary>
        /// Marks which inner values to keep. The filters pad it with true at the front, and
        /// FilterLengths and FilterOffsets also pad it at the back, so the end values always pass.
        /// With mask [true, false] and values a, b, c, d, the kept values are a, b, d.
        /// </summary>
        List<bool> selectionMask = new List<bool>();
        public List<bool> GetSelectionMask() { return selectionMask; }
        public void SetSelectionMask(List<bool> value) { selectionMask = value; }
        /// <summary>
        /// One trimmer per part, built by InitializeTrimmers; the later steps of Unfold move it,
        /// split it and give it directions and center points.
        /// </summary>
        List<BrepEdgeTrimmer> trimmers = new List<BrepEdgeTrimmer>();
        private List<BrepEdgeTrimmer> GetTrimmers() { return trimmers; }
        private void SetTrimmers(List<BrepEdgeTrimmer> value) { trimmers = value; }
        /// <summary>
        /// 180 / π; InterpolateWithAngles divides degree values by it to get radians.
        /// </summary>
        double degreesPerRadian = 57.2957795131;
        private double GetDegreesPerRadian() { return degreesPerRadian; }
        private void SetDegreesPerRadian(double value) { degreesPerRadian = value; }
        /// <summary>
        /// Interpolation degree of the start seam in DrawOverview when no end tangents are used; an
        /// Extend rule replaces it with its Divisions.
        /// </summary>
        int extendDivisions = 5;
        /// <summary>
        /// -1000 marks these as unset. Once an Extend rule sets either one, the start seam is built
        /// with the stored start and end tangents instead.
        /// </summary>
        double extendStart = -1000;
        double extendEnd = -1000;
        /// <summary>
        /// Same role as extendDivisions, for the end seam; set by a Trim rule.
        /// </summary>
        int trimDivisions = 5;
        /// <summary>
        /// Zero until UpdateEndTangents copies tangents from the first and last trimmers' shifted
        /// curves. The A pair shapes the start seam and the B pair the end seam.
        /// </summary>
        Vector3d startTangentA = new Vector3d(0, 0, 0);
        Vector3d endTangentA = new Vector3d(0, 0, 0);
        Vector3d startTangentB = new Vector3d(0, 0, 0);
        Vector3d endTangentB = new Vector3d(0, 0, 0);
        /// <summary>
        /// Unset marks for the end seam, as with extendStart and extendEnd; set by a Trim rule.
        /// </summary>
        double trimStart = -1000;
        double trimEnd = -1000;
        /// <summary>
        /// Distance along the chord, from the last end point toward the first, at which
        /// DiameterPoints starts its search line; zero leaves the target points empty.
        /// </summary>
        double spacing = 0;
        public double GetSpacing() { return spacing; }
        public void SetSpacing(double value) { spacing = value; }
        /// <summary>
        /// Diameter of the circle that DiameterPoints intersects with the end seam; zero leaves the
        /// target points empty.
        /// </summary>
        double diameter = 0;
        public double GetDiameter() { return diameter; }
        public void SetDiameter(double value) { diameter = value; }
        /// <summary>
        /// Read by ApplyFlangeRotations as rotation angles in degrees, one per joint after masking;
        /// if every entry is zero, no ray is rotated.
        /// </summary>
        List<double> flangeWidths = new List<double>();
        public List<double> GetFlangeWidths() { return flangeWidths; }
        public void SetFlangeWidths(List<double> value) { flangeWidths = value; }

        #endregion

        //PRIVATE

        #region private
        List<Point3d> startPoints = new List<Point3d>();

        /// <summary>
        /// Start points of the rays, written by BuildRays and possibly replaced by
        /// ApplyFlangeRotations; startPoints, endPoints and rayLines stay index-aligned.
        /// </summary>
        private List<Point3d> GetStartPoints() { return startPoints; }
        private void SetStartPoints(List<Point3d> value) { startPoints = value; }
        List<Point3d> endPoints = new List<Point3d>();

        /// <summary>
        /// Ray end points, taken from the trimmers' center points. ComputeCurvePoints pairs
        /// endPoints[i] with offsets[i], so both lists need the same count.
        /// </summary>
        private List<Point3d> GetEndPoints() { return endPoints; }
        private void SetEndPoints(List<Point3d> value) { endPoints = value; }
        List<LineCurve> rayLines = new List<LineCurve>();

        /// <summary>
        /// Lines from each start point to its end point; SplitRays cuts them where they cross the
        /// main curve.
        /// </summary>
        private List<LineCurve> GetRayLines() { return rayLines; }
        private void SetRayLines(List<LineCurve> value) { rayLines = value; }
        List<double> sourceValues = new List<double>();

        /// <summary>
        /// Raw offsets per ray before masking. FilterOffsets copies the passing entries into
        /// offsets when this list is two longer than the selection mask.
        /// </summary>
        public List<double> GetSourceValues() { return sourceValues; }
        public void SetSourceValues(List<double> value) { sourceValues = value; }
        List<double> offsets = new List<double>();

        /// <summary>
        /// Per-ray distance of the main curve from the end seam. An entry of -1000 adds no
        /// main-curve point. Any negative entry makes ComputeCurvePoints measure that bend gap on
        /// the built curve instead of taking the value.
        /// </summary>
        public List<double> GetOffsets() { return offsets; }
        public void SetOffsets(List<double> value) { offsets = value; }
        Curve mainCurve;

        /// <summary>
        /// Null until ComputeCurvePoints has at least three points to interpolate. While it is
        /// null, Unfold skips the flat layout and no target markers are projected.
        /// </summary>
        public Curve GetMainCurve() { return mainCurve; }
        private void SetMainCurve(Curve value) { mainCurve = value; }
        List<Curve> curveSegments;

        /// <summary>
        /// Ray pieces from SplitRays on the lower-Y side of their crossing with the main curve,
        /// already shifted down by the layout shift; DrawUnrolledLayout reverses this list in
        /// place.
        /// </summary>
        public List<Curve> GetCurveSegments() { return curveSegments; }
        private void SetCurveSegments(List<Curve> value) { curveSegments = value; }
        Curve referenceCurve;

        /// <summary>
        /// Copy of the end seam built in DrawOverview; NormalAt is evaluated on it to orient
        /// offsets and target rays.
        /// </summary>
        public Curve GetReferenceCurve() { return referenceCurve; }
        private void SetReferenceCurve(Curve value) { referenceCurve = value; }
        List<Point3d> targetPoints = new List<Point3d>();

        /// <summary>
        /// Points where the diameter circle meets the end seam, from DiameterPoints;
        /// ComputeCurvePoints projects each onto the main curve.
        /// </summary>
        public List<Point3d> GetTargetPoints() { return targetPoints; }
        private void SetTargetPoints(List<Point3d> value) { targetPoints = value; }
        List<double> bendGaps = new List<double>();

        /// <summary>
        /// One gap per offset, rebuilt by ComputeCurvePoints and stored reversed.
        /// DrawUnrolledLayout draws a bend mark reaching bendGaps[i] above and below the i-th
        /// separator.
        /// </summary>
        public List<double> GetBendGaps() { return bendGaps; }
        private void SetBendGaps(List<double> value) { bendGaps = value; }

        #endregion

        #region unfold

        /// <summary>
        /// Runs the unfold pipeline and always returns true. The Boolean results of the step
        /// methods are not read, so a failing step shows only in what gets output.
        /// </summary>
        public bool Unfold()
        {
            // Y distance by which the split rays and the shifted copies of the start seam and main
            // curve are moved down; DrawUnrolledLayout places its flat line a further 2000 below.
            double layoutShift = 2000;
            //1. INITIALIZE
            InitializeTrimmers();
            // Each step below reads trimmer points, curves or breps that the step before it set.
            RefreshTrimmers();
            AssignEdges();
            UpdateTrimmerEndPoints();
            // Uses the end and start points just updated to butt each trimmer against the previous
            // one.
            AlignTrimmers();
            // Sets each SecondBrep, which ReplaceOuterCurves searches and DrawOverview outputs.
            SplitTrimmerBreps();
            ReplaceOuterCurves();
            // Directions must exist before ComputeCenterPoints shoots its lines along them.
            ComputeDirections();
            ComputeCenterPoints();
            // BuildRays reads CenterPoint, CenterPointB and CenterPointC, so it must follow
            // ComputeCenterPoints.
            BuildRays();
            // Replaces the ray lists from BuildRays with rotated ones when flange widths are set.
            ApplyFlangeRotations();
            //2. CALCULATE

            DrawOverview(layoutShift);
            List<Point3d> courbe_points_noir, courbe_points_bleu;
            // DrawOverview has to run first, since it sets the reference curve and target points
            // that ComputeCurvePoints reads.
            courbe_points_noir = ComputeCurvePoints(layoutShift, out courbe_points_bleu);
            // With no main curve built there is no strip to lay out.
            if (GetMainCurve() != null)
            {
                // The segments passed here are the lower pieces that SplitRays returned inside
                // ComputeCurvePoints.
                DrawUnrolledLayout(GetCurveSegments(), layoutShift, courbe_points_noir, courbe_points_bleu);
            }

            return true;
        }

        /// <summary>
        /// Builds the main curve and its bend gaps. Returns the points the curve was built from,
        /// plus any measured crossings, sorted by X from largest to smallest. The out list gets,
        /// for each target point, where the reference-curve normal through it meets the main curve.
        /// </summary>
        private List<Point3d> ComputeCurvePoints(double layoutShift, out List<Point3d> courbe_points_bleu)
        {
            courbe_points_bleu = new List<Point3d>();
            List<Point3d> courbe_points_noir = new List<Point3d>();
            // Offsets pair with end points by index; if the counts differ, nothing is built and
            // the main curve keeps its earlier value.
            if (GetEndPoints().Count == GetOffsets().Count)
            {
                for (int i = 0; i < GetOffsets().Count; i++)
                {
                    // Normal of the end seam at this ray's end point; the ray direction is then
                    // taken from the end point toward the start point.
                    Vector3d v = NormalAt(GetReferenceCurve(), GetEndPoints()[i]);
                    Vector3d start = (GetStartPoints()[i] - GetEndPoints()[i]);
                    start.Unitize();
                    // AngleBetweenVectors returns a difference of two atan2 values, between -2π
                    // and 2π, and values below -π are lifted by a full turn. For a ray at 170° and
                    // a normal at -170°, the raw -340° becomes 20°.
                    double angle_dir = AngleBetweenVectors(start, v);
                    if (angle_dir < -Math.PI)
                    {
                        angle_dir += 2 * Math.PI;
                    }
                    // -1000 marks a ray that adds no point here; being negative, it still gets a
                    // measured bend gap below.
                    if (GetOffsets()[i] != -1000)
                    {
                        // Dividing by the cosine makes the step's component along the normal equal
                        // to the offset: offset 10 at 60° gives a step of 20. As the ray turns
                        // toward the curve tangent, the cosine nears zero and the step grows
                        // without bound.
                        double distance = GetOffsets()[i] / Math.Cos(angle_dir);
                        start = start * distance;
                        Point3d np = new Point3d(GetEndPoints()[i] + start);
                        courbe_points_noir.Add(np);
                    }
                }
                // Cubic interpolation is only tried with three or more points.
                if (courbe_points_noir.Count >= 3)
                {
                    Curve int_curv = Curve.CreateInterpolatedCurve(courbe_points_noir, 3, CurveKnotStyle.Chord);
                    SetMainCurve(int_curv.DuplicateCurve());
                    // SplitRays also sends the rays and the main curve to layers; the lower pieces
                    // it returns become the curve segments.
                    List<Curve> intersections_new = SplitRays(GetMainCurve(), layoutShift);
                    SetCurveSegments(intersections_new);
                    SetBendGaps(new List<double>());
                    for (int i = 0; i < GetOffsets().Count; i++)
                    {
                        // For a negative offset the gap is measured: the ray's crossing with the
                        // main curve is found, and the part of (crossing minus end point) along
                        // the reference normal is taken. With normal (0, 1, 0) and difference (3,
                        // 4, 0), the gap is 4. The crossing is also added to the returned points.
                        if (GetOffsets()[i] < 0)
                        {
                            Point3d p1 = CurveHelpers.GetCurveIntersectionPoint(new LineCurve(GetEndPoints()[i], GetStartPoints()[i]), GetMainCurve());
                            Vector3d v = p1 - GetEndPoints()[i];
                            Vector3d v1 = NormalAt(GetReferenceCurve(), GetEndPoints()[i]);
                            // Projection of v onto v1, (v1·v) v1 / |v1|²; its length is the gap
                            // and is never negative.
                            Vector3d proj = (v1 * v) * v1 / v1.SquareLength;
                            GetBendGaps().Add(proj.Length);
                            courbe_points_noir.Add(p1);
                        }
                        else
                        {
                            GetBendGaps().Add(GetOffsets()[i]);
                        }
                    }
                    // Reversed from ray order; DrawUnrolledLayout reads bendGaps[i] against the
                    // separator points sorted by arc length along the main curve.
                    GetBendGaps().Reverse();

                }
            }

            // Skipped while there is no main curve, in which case the returned target list stays
            // empty.
            for (int i = 0; GetMainCurve() != null && i < GetTargetPoints().Count; i++)
            {
                Vector3d pt_line = NormalAt(GetReferenceCurve(), GetTargetPoints()[i]);
                // Tries along the normal first. If the result carries the -100000 Z that the code
                // treats as a miss, it tries the opposite direction; a point that misses both ways
                // is still added.
                Point3d int_pt = CurveHelpers.IntersectCurveWithRay(GetMainCurve(), GetTargetPoints()[i], pt_line, 1);
                if (int_pt.Z == (-100000))
                {
                    int_pt = CurveHelpers.IntersectCurveWithRay(GetMainCurve(), GetTargetPoints()[i], pt_line, -1);
                }
                courbe_points_bleu.Add(int_pt);

            }
            // Sorted by X, largest first.
            courbe_points_noir.Sort((a, b) => b.X.CompareTo(a.X));
            return courbe_points_noir;
        }

        /// <summary>
        /// Cuts each ray at its first crossing with the main curve. The piece on the ray's higher-Y
        /// end goes to one list and the lower piece to the other; rays that miss the curve go whole
        /// into the first list. Both lists, and a copy of the curve passed in, are moved down by sp
        /// and sent to AddToLayer with layer names from the string table. The lower pieces are
        /// returned.
        /// </summary>
        private List<Curve> SplitRays(Curve other_axe, double sp)
        {

            Curve courbe_origin = GetMainCurve();
            List<Curve> intersections_result = new List<Curve>();
            List<Curve> intersections_new = new List<Curve>();
            for (int i = 0; i < GetRayLines().Count; i++)
            {
                // Both tolerances are 0.01. Only the first event's parameter on the ray is used,
                // so a ray crossing the curve twice is cut only once.
                CurveIntersections curv_int = Intersection.CurveCurve(GetRayLines()[i], courbe_origin, 0.01, 0.01);
                if (curv_int != null && curv_int.Count > 0)
                {
                    double curv_par = curv_int[0].ParameterA;
                    Curve[] crvs = GetRayLines()[i].Split(curv_par);
                    if (crvs != null && crvs.Length > 0)
                    {
                        Point3d start = crvs[0].PointAtStart;
                        Point3d end = crvs[crvs.Length - 1].PointAtEnd;
                        // start and end are the ray's own two ends, so this test picks the piece
                        // lying toward the higher-Y end.
                        if (start.Y > end.Y)
                        {
                            intersections_result.Add(crvs[0]);
                            intersections_new.Add(crvs[crvs.Length - 1]);
                        }
                        else
                        {
                            intersections_result.Add(crvs[crvs.Length - 1]);
                            intersections_new.Add(crvs[0]);
                        }
                    }
                }
                else
                {
                    // No crossing: the whole ray is kept for output but adds no segment.
                    intersections_result.Add(GetRayLines()[i]);
                }
            }

            for (int i = 0; i < intersections_result.Count; i++)
            {
                intersections_result[i].Translate(0, -sp, 0);
            }
            for (int i = 0; i < intersections_new.Count; i++)
            {
                intersections_new[i].Translate(0, -sp, 0);
            }

            Curve pur_curve_trans_all = other_axe.DuplicateCurve();

            // The curve is output where it is; only the copy made above is moved down.
            List<Curve> crvs_origin = new List<Curve>() { other_axe };

            CurveHelpers.AddToLayer(System.Drawing.Color.Black, StringTable.GetCachedString477(), StringTable.GetCachedString478(), crvs_origin, StringTable.GetCachedString279(), -1);

            pur_curve_trans_all.Translate(0, -sp, 0);

            CurveHelpers.AddToLayer(System.Drawing.Color.Black, StringTable.GetCachedString479(), StringTable.GetCachedString478(), intersections_result, StringTable.GetCachedString279(), -1);
            CurveHelpers.AddToLayer(System.Drawing.Color.Black, StringTable.GetCachedString480(), StringTable.GetCachedString478(), new List<Curve>() { pur_curve_trans_all }, StringTable.GetCachedString279(), -1);

            // Lower pieces, already shifted by sp.
            return intersections_new;
        }
        /// <summary>
        /// Unit tangent at the point of x closest to t, turned -90° about Z, which puts it to the
        /// right of the curve's direction in the XY plane. A tangent of (1, 0, 0) gives (0, -1, 0).
        /// The result flips if the curve's direction flips.
        /// </summary>
        public Vector3d NormalAt(Curve x, Point3d t)
        {
            Vector3d ZAxis = new Vector3d(0, 0, 1);
            double parameter = 0;
            x.ClosestPoint(t, out parameter);
            Vector3d vector_res = x.TangentAt(parameter);
            vector_res.Unitize();
            vector_res.Rotate(-Math.PI / 2, ZAxis);
            return vector_res;
        }

        /// <summary>
        /// Unit tangent of x at the point closest to t, without the turn that NormalAt applies.
        /// </summary>
        public Vector3d TangentAt(Curve x, Point3d t)
        {
            double parameter = 0;
            x.ClosestPoint(t, out parameter);
            Vector3d vector_res = x.TangentAt(parameter);
            vector_res.Unitize();
            return vector_res;
        }

        /// <summary>
        /// Lays the main curve out as a straight line of the same length along +X, starting below
        /// the curve's left end by sp + 2000. Each returned curve point and each target marker is
        /// placed on that line at its arc length from the curve start. When the separators match
        /// the segments one to one, bend marks and the curves through their ends are output too.
        /// </summary>
        private void DrawUnrolledLayout(List<Curve> courbes, double sp, List<Point3d> courbe_points_noir, List<Point3d> courbe_points_bleu)
        {
            double dist_2 = -2000;
            double a_length = GetMainCurve().GetLength();
            Point3d sp_l_1 = GetMainCurve().PointAtStart;
            // Reverses the stored main curve in place when it runs right to left, so arc lengths
            // below count from the left end.
            if (sp_l_1.X > GetMainCurve().PointAtEnd.X)
            {
                sp_l_1 = GetMainCurve().PointAtEnd;
                GetMainCurve().Reverse();
            }
            // With sp at 2000, the line sits 4000 below the left end: 2000 from the layout shift
            // plus 2000 from dist_2.
            Point3d sp_ll = sp_l_1 + new Vector3d(0, -sp + dist_2, 0);
            Point3d ep_ll = sp_ll + new Vector3d(a_length, 0, 0);

            Curve ll = new LineCurve(sp_ll, ep_ll);

            double start = 0;
            // Parameter of the curve's own start, which is the start of its domain; arc lengths
            // are measured from here.
            GetMainCurve().ClosestPoint(GetMainCurve().PointAtStart, out start);
            List<double> parameter_point_list = new List<double>();

            for (int i = 0; i < courbe_points_noir.Count; i++)
            {
                double parameter_point;
                GetMainCurve().ClosestPoint(courbe_points_noir[i], out parameter_point);
                // Arc length from the curve start to the closest point: a point three quarters
                // along a curve of length 400 maps to 300 on the flat line.
                Interval interv = new Interval(start, parameter_point);
                double length_c = GetMainCurve().GetLength(interv);

                parameter_point_list.Add(length_c);
            }
            List<double> parameter_point_list_1 = new List<double>();
            for (int i = 0; i < courbe_points_bleu.Count; i++)
            {
                double parameter_point;
                // Each marker sits where the target point's ray meets the main curve.
                GetMainCurve().ClosestPoint(courbe_points_bleu[i], out parameter_point);
                Interval interv = new Interval(start, parameter_point);
                double length_c = GetMainCurve().GetLength(interv);

                parameter_point_list_1.Add(length_c);
            }

            // Both lists are sorted by arc length, so the flat points run left to right.
            parameter_point_list.Sort();
            parameter_point_list_1.Sort();

            List<Point3d> sep = new List<Point3d>();

            List<Point3d> x_b = new List<Point3d>();

            for (int i = 0; i < parameter_point_list_1.Count; i++)
            {
                Point3d i_p = sp_ll + new Vector3d(parameter_point_list_1[i], 0, 0);
                x_b.Add(i_p);
            }
            for (int i = 0; i < parameter_point_list.Count; i++)
            {
                Point3d i_p = sp_ll + new Vector3d(parameter_point_list[i], 0, 0);
                sep.Add(i_p);
            }

            // Bend marks are output only when there is exactly one separator per curve segment.
            // Reverse also reverses the curveSegments field, since it is this same list.
            if (sep.Count == courbes.Count)
            {
                courbes.Reverse();

                List<Point3d> red_list = new List<Point3d>();
                List<Point3d> black_list = new List<Point3d>();
                List<Curve> cr_black = new List<Curve>();
                for (int i = 0; i < courbes.Count; i++)
                {
                    // bendGaps needs at least as many entries as there are segments. Each mark is
                    // a vertical line of length twice the gap, centered on the separator: gap 5 at
                    // (100, -4000) spans Y from -3995 to -4005.
                    double curve_dist = bendGaps[i];
                    Point3d p = sep[i] + new Vector3d(0, curve_dist, 0);
                    Point3d p1 = sep[i] + new Vector3d(0, -curve_dist, 0);
                    red_list.Add(p);
                    black_list.Add(p1);
                    Curve c1 = new LineCurve(p, p1);
                    cr_black.Add(c1);
                }
                // Curves through the upper and the lower mark ends outline the strip's width along
                // the flat line.
                Curve curv_trans = Curve.CreateInterpolatedCurve(red_list, 3, CurveKnotStyle.Chord);
                Curve curv_tras_1 = Curve.CreateInterpolatedCurve(black_list, 3, CurveKnotStyle.Chord);
                CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString481(), StringTable.GetCachedString478(), new List<Curve>() { curv_trans, curv_tras_1 }, StringTable.GetCachedString279(), -1);
                CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString482(), StringTable.GetCachedString478(), cr_black, StringTable.GetCachedString279(), -1);
            }
            // The flat line, the separator points and the target markers are output whether or not
            // the bend marks were.
            CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString483(), StringTable.GetCachedString484(), new List<Curve>() { ll }, StringTable.GetCachedString279(), -1);
            CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString485(), StringTable.GetCachedString478(), sep, StringTable.GetCachedString279(), -1);
            CurveHelpers.AddToLayer(System.Drawing.Color.Purple, StringTable.GetCachedString486(), StringTable.GetCachedString487(), x_b, StringTable.GetCachedString279(), -1);

        }

        /// <summary>
        /// Passes the same distance, 2, to each trimmer's UpdateEndPoints.
        /// </summary>
        private void UpdateTrimmerEndPoints()
        {
            double offsetDist = 2;
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                GetTrimmers()[i].UpdateEndPoints(offsetDist);
            }
        }
        /// <summary>
        /// Builds one trimmer per part from duplicates of its brep and curves, so later moves and
        /// splits leave the caller's parts as they were. It then reads the bend rules and fills
        /// lengths and offsets through the mask filters. The result is always true.
        /// </summary>
        private bool InitializeTrimmers()
        {
            for (int i = 0; i < GetParts().Count; i++)
            {
                BrepEdgeTrimmer trimmer = new BrepEdgeTrimmer();
                trimmer.FirstBrep = GetParts()[i].SecondBrep.DuplicateBrep();
                // Part lists map to trimmer lists as CapCurves to EdgeCurves, Profiles to
                // OuterCurves, Sections to StartCurves and Edges to EndCurves.
                for (int j = 0; j < GetParts()[i].CapCurves.Count; j++)
                {
                    trimmer.EdgeCurves.Add(GetParts()[i].CapCurves[j].DuplicateCurve());
                }
                for (int j = 0; j < GetParts()[i].Profiles.Count; j++)
                {
                    trimmer.OuterCurves.Add(GetParts()[i].Profiles[j].DuplicateCurve());
                }
                for (int j = 0; j < GetParts()[i].Sections.Count; j++)
                {
                    trimmer.StartCurves.Add(GetParts()[i].Sections[j].DuplicateCurve());
                }
                for (int j = 0; j < GetParts()[i].Edges.Count; j++)
                {
                    trimmer.EndCurves.Add(GetParts()[i].Edges[j].DuplicateCurve());
                }
                // TrimFirst comes from IsFirst and TrimSecond from IsLast; later steps use
                // these flags to pick which end-center points and rays are built.
                trimmer.TrimFirst = GetParts()[i].IsFirst;
                trimmer.TrimSecond = GetParts()[i].IsLast;
                GetTrimmers().Add(trimmer);
            }
            // A later rule overwrites an earlier one of the same kind, and a rule with Extend set
            // is never read as a Trim rule.
            for (int i = 0; i < BendRules.Count; i++)
            {
                if (BendRules[i].Extend)
                {
                    extendDivisions = BendRules[i].Divisions;
                    extendStart = BendRules[i].StartParameter;
                    extendEnd = BendRules[i].EndParameter;
                }
                else if (BendRules[i].Trim)
                {
                    trimDivisions = BendRules[i].Divisions;
                    trimStart = BendRules[i].StartParameter;
                    trimEnd = BendRules[i].EndParameter;
                }
            }
            // Both append to lengths and offsets instead of replacing them.
            FilterLengths();
            FilterOffsets();
            return true;
        }

        /// <summary>
        /// Copies angles into lengths through the mask padded with true at both ends. It copies
        /// only when angles has exactly two more entries than the mask; otherwise lengths is left
        /// unchanged.
        /// </summary>
        private void FilterLengths()
        {
            List<bool> bool_ret = new List<bool>(GetSelectionMask());
            bool_ret.Insert(0, true);
            bool_ret.Add(true);
            if (bool_ret.Count == GetAngles().Count)
            {
                for (int i = 0; i < GetAngles().Count; i++)
                {
                    if (bool_ret[i])
                    {
                        GetLengths().Add(GetAngles()[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Same filtering as FilterLengths, from sourceValues into offsets: with mask [false] and
        /// values x, y, z, offsets gets x and z.
        /// </summary>
        private void FilterOffsets()
        {
            List<bool> bool_ret = new List<bool>(GetSelectionMask());
            bool_ret.Insert(0, true);
            bool_ret.Add(true);
            if (bool_ret.Count == GetSourceValues().Count)
            {
                for (int i = 0; i < GetSourceValues().Count; i++)
                {
                    if (bool_ret[i])
                    {
                        GetOffsets().Add(GetSourceValues()[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the values whose padded mask entry is true. The mask is padded only at the
        /// front, so values must be exactly one longer than the mask, or an empty list comes back.
        /// With mask [false, true] and values p, q, r, the result is p, r.
        /// </summary>
        private List<double> FilterByMask(List<double> values)
        {
            List<double> result = new List<double>();
            List<bool> bool_ret = new List<bool>(GetSelectionMask());
            bool_ret.Insert(0, true);
            if (bool_ret.Count == values.Count)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (bool_ret[i])
                    {
                        result.Add(values[i]);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Asks every trimmer to refresh, even after one fails; returns true when at least one
        /// RefreshIntersections call returned false.
        /// </summary>
        private bool RefreshTrimmers()
        {
            bool result = false;
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                if (!GetTrimmers()[i].RefreshIntersections())
                {
                    result = true;
                }
            }
            return result;
        }
        private void AssignEdges()
        {
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                GetTrimmers()[i].AssignEdgeNearPoint();
            }
        }

        /// <summary>
        /// Chains the trimmers. From the second one on, each is moved in XY so its StartPoint lands
        /// on the previous trimmer's EndPoint, then turned about that point until its start's B
        /// vector lines up with the previous end's B vector. Because trimmer k - 1 is already
        /// placed, the chain builds up in order. With two or more trimmers, all are then moved
        /// 10000 along X; a single trimmer stays where it is.
        /// </summary>
        private bool AlignTrimmers()
        {
            if (GetTrimmers().Count > 1)
            {
                double d_1 = 10000;
                for (int k = 1; k < GetTrimmers().Count; k++)
                {
                    double dif_x = GetTrimmers()[k - 1].EndPoint.X - GetTrimmers()[k].StartPoint.X;
                    double dif_y = GetTrimmers()[k - 1].EndPoint.Y - GetTrimmers()[k].StartPoint.Y;
                    Vector3d v1 = GetTrimmers()[k - 1].EndPointB - GetTrimmers()[k - 1].EndPoint;
                    Vector3d v2 = GetTrimmers()[k].StartPointB - GetTrimmers()[k].StartPoint;
                    // alpha is the signed turn from v1 to v2, so rotating by -alpha brings v2 onto
                    // v1's direction. With v1 along +X and v2 along +Y, alpha is π/2 and the
                    // trimmer turns by -π/2.
                    double alpha = AngleBetweenVectors(v1, v2);
                    // Translation comes first, so the pivot used next is the shared joint point.
                    GetTrimmers()[k].TranslateAll(dif_x, dif_y);
                    GetTrimmers()[k].RotateAll(-alpha, GetTrimmers()[k - 1].EndPoint);
                }

                for (int i = 0; i < GetTrimmers().Count; i++)
                {
                    GetTrimmers()[i].TranslateAll(d_1, 0);
                }
            }


            return true;
        }

        /// <summary>
        /// Replaces each SecondBrep with the largest piece of FirstBrep cut along OuterCurves[0],
        /// so every trimmer needs at least one outer curve.
        /// </summary>
        private void SplitTrimmerBreps()
        {
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                Curve c1 = GetTrimmers()[i].OuterCurves[0].DuplicateCurve();

                GetTrimmers()[i].SecondBrep = SplitLargestPart(GetTrimmers()[i].FirstBrep, c1);
            }
        }

        /// <summary>
        /// The curve is extended 500 by lines at both ends, dropped 10 in Z and extruded 20 up,
        /// giving a wall from 10 below to 10 above the curve that cuts the brep. Of the pieces
        /// Split returns, the one with the largest area is kept; on equal areas the earlier one
        /// wins. Split must return at least one piece, since brs_p[index] is read.
        /// </summary>
        private Brep SplitLargestPart(Brep brep, Curve c)
        {
            Curve cc = c.DuplicateCurve().Extend(CurveEnd.Both, 500, CurveExtensionStyle.Line);
            cc.Translate(0, 0, -10);
            Brep br_x = Surface.CreateExtrusion(cc, new Vector3d(0, 0, 20)).ToBrep();
            Brep[] brs_p = brep.Split(br_x, 0.001);
            double max = Double.MinValue;
            int index = 0;
            for (int i = 0; i < brs_p.Length; i++)
            {
                double area = brs_p[i].GetArea();
                if (area > max)
                {
                    max = area;
                    index = i;
                }
            }
            return brs_p[index];

        }
        /// <summary>
        /// Only the first and last trimmers get their outer curve replaced by the split brep's
        /// overlapping edge; if no edge overlaps, null is stored.
        /// </summary>
        private void ReplaceOuterCurves()
        {
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                if (GetTrimmers()[i].TrimFirst || GetTrimmers()[i].TrimSecond)
                {
                    GetTrimmers()[i].OuterCurves[0] = FindOverlappingEdge(GetTrimmers()[i].SecondBrep, GetTrimmers()[i].OuterCurves[0]);
                }
            }
        }
        /// <summary>
        /// Returns the last edge of brep that overlaps c anywhere, or null when none does; point
        /// crossings alone do not count.
        /// </summary>
        private Curve FindOverlappingEdge(Brep brep, Curve c)
        {

            Curve c_k = null;
            for (int i = 0; i < brep.Edges.Count; i++)
            {

                foreach (Rhino.Geometry.Intersect.IntersectionEvent iei in Rhino.Geometry.Intersect.Intersection.CurveCurve(c, brep.Edges[i], 0.01, 0.01))
                {
                    if (iei.IsOverlap)
                    {
                        c_k = brep.Edges[i];
                    }
                }
            }
            return c_k;
        }

        /// <summary>
        /// For every trimmer but the last, Direction becomes the vector from its EndPoint to the
        /// joint between its outer curve and the next trimmer's. The last trimmer's Direction is
        /// not set here.
        /// </summary>
        private void ComputeDirections()
        {
            for (int i = 0; i < GetTrimmers().Count - 1; i++)
            {
                Curve c1 = GetTrimmers()[i].OuterCurves[0];
                Curve c2 = GetTrimmers()[i + 1].OuterCurves[0];

                Point3d first_point = GetTrimmers()[i].EndPoint;


                Vector3d v_1 = DirectionToJoint(c1, c2, first_point);
                GetTrimmers()[i].Direction = v_1;


            }
        }
        /// <summary>
        /// The joint is the midpoint of the closest pair among the four ends of c1 and c2: if c1
        /// ends at (10, 0) and c2 starts at (10, 2), the joint is (10, 1). The returned vector runs
        /// from pp to that joint and is not unitized.
        /// </summary>
        private Vector3d DirectionToJoint(Curve c1, Curve c2, Point3d pp)
        {
            List<Point3d> all_pt = new List<Point3d>();
            all_pt.Add(c1.PointAtEnd);
            all_pt.Add(c1.PointAtStart);
            all_pt.Add(c2.PointAtEnd);
            all_pt.Add(c2.PointAtStart);

            List<Point3d> output_all_1 = FindClosestPair(all_pt);
            Point3d pt_end;
            pt_end = new Point3d();

            if (output_all_1.Count > 0)
            {
                if (output_all_1.Count == 2)
                {
                    pt_end = (output_all_1[0] + output_all_1[1]) / 2;
                }
                else { pt_end = output_all_1[0]; }
            }
            else
            {
                pt_end = c1.PointAtEnd;
            }
            Vector3d v1 = pt_end - pp;
            return v1;
        }
        /// <summary>
        /// Finds the two nearest points by checking every point against all the others, so cost
        /// grows with the square of the count. Points equal to points[i] are left out, so
        /// coincident points never form a zero-distance pair. The first pair found at the smallest
        /// distance is returned.
        /// </summary>
        private List<Point3d> FindClosestPair(List<Point3d> points)
        {
            List<Point3d> res_list = new List<Point3d>();
            Point3d pp1;
            pp1 = new Point3d();
            Point3d pp2;
            pp2 = new Point3d();
            double save_dist = Double.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                Point3dList pl = new Point3dList();
                for (int k = 0; k < points.Count; k++)
                {
                    if (points[k] != points[i])
                    {
                        pl.Add(points[k]);
                    }
                }
                int ind = pl.ClosestIndex(points[i]);
                if (pl[ind].DistanceTo(points[i]) < save_dist)
                {
                    save_dist = pl[ind].DistanceTo(points[i]);
                    pp1 = points[i];
                    pp2 = pl[ind];
                }
            }
            res_list.Add(pp1);
            res_list.Add(pp2);
            return res_list;
        }

        /// <summary>
        /// For each joint i, offsets the next trimmer's outer curve by lengths[i + 1] to the side
        /// away from trimmer i's EndPoint, extends it 700 each way, and meets it with a line from
        /// EndPoint along Direction. The meeting point becomes trimmer i's CenterPoint. The chain
        /// ends are then handled by ComputeEndCenterPoints.
        /// </summary>
        private void ComputeCenterPoints()
        {
            for (int i = 0; i < GetTrimmers().Count - 1; i++)
            {
                if (GetTrimmers()[i + 1].OuterCurves.Count > 0)
                {

                    double radius = GetLengths()[i + 1];


                    Curve c1 = GetTrimmers()[i + 1].OuterCurves[0].DuplicateCurve();


                    Vector3d vector_mov = GetTrimmers()[i].Direction;
                    Point3d spt = GetTrimmers()[i].EndPoint;
                    //Line axis from first side
                    Curve other_axe = FarthestOffsetCurve(radius, c1, spt, 0.01).Extend(CurveEnd.Both, 700, CurveExtensionStyle.Line);

                    Point3d repo = IntersectLineAt(other_axe, spt, vector_mov, 1);

                    // An X of -100000 is IntersectLineAt's miss value; the offset is rebuilt with
                    // the finer tolerance 0.001 and tried once more.
                    if (repo.X == (-100000))
                    {
                        other_axe = FarthestOffsetCurve(radius, c1, spt, 0.001).Extend(CurveEnd.Both, 700, CurveExtensionStyle.Line);
                        repo = IntersectLineAt(other_axe, spt, vector_mov, 1);
                    }


                    // Stored even if the second try also missed, in which case it is the miss
                    // point.
                    GetTrimmers()[i].CenterPoint = repo;



                }
            }
            ComputeEndCenterPoints();
        }

        /// <summary>
        /// For the first trimmer, offsets its outer curve by lengths[0] and stores the offset end
        /// nearer its StartPoint as CenterPointC. For the last trimmer, offsets by the last length
        /// and stores the end nearer its EndPoint as CenterPointB. A trimmer that is both gets both
        /// points.
        /// </summary>
        private void ComputeEndCenterPoints()
        {
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                if (GetTrimmers()[i].TrimFirst && GetLengths().Count > 0 && GetTrimmers()[i].OuterCurves.Count > 0)
                {
                    double radius = GetLengths()[0];

                    Curve other_axe = FarthestOffsetCurve(radius, GetTrimmers()[i].OuterCurves[0], GetTrimmers()[i].StartPoint, 0.01);

                    Point3d checking_final_point = new Point3d();
                    if (other_axe.PointAtEnd.DistanceTo(GetTrimmers()[i].StartPoint) < other_axe.PointAtStart.DistanceTo(GetTrimmers()[i].StartPoint))
                    {
                        checking_final_point = other_axe.PointAtEnd;
                    }
                    else
                    {
                        checking_final_point = other_axe.PointAtStart;
                    }


                    GetTrimmers()[i].CenterPointC = checking_final_point;


                }
                if (GetTrimmers()[i].TrimSecond && GetLengths().Count > 0 && GetTrimmers()[i].OuterCurves.Count > 0)
                {
                    double radius = GetLengths()[GetLengths().Count - 1];
                    Curve other_axe = FarthestOffsetCurve(radius, GetTrimmers()[i].OuterCurves[0], GetTrimmers()[i].EndPoint, 0.01);

                    Point3d checking_final_point = new Point3d();

                    if (other_axe.PointAtEnd.DistanceTo(GetTrimmers()[i].EndPoint) < other_axe.PointAtStart.DistanceTo(GetTrimmers()[i].EndPoint))
                    {
                        checking_final_point = other_axe.PointAtEnd;
                    }
                    else
                    {
                        checking_final_point = other_axe.PointAtStart;
                    }

                    GetTrimmers()[i].CenterPointB = checking_final_point;
                }
            }
        }

        /// <summary>
        /// Offsets the curve to both sides and returns the piece whose midpoint is farthest from
        /// spt. If the offsets yield nothing, candidates[0] throws.
        /// </summary>
        private Curve FarthestOffsetCurve(double radius, Curve c1, Point3d spt, double tol)
        {
            // Midpoints are compared by distance from spt; max starts at 0, so if every midpoint
            // lies at spt, the first candidate is kept.
            List<Curve> candidates;
            UnrollApi.OffsetCurves(c1, out candidates, tol, radius);
            List<Curve> otherSide;
            UnrollApi.OffsetCurves(c1, out otherSide, tol, -radius);
            candidates.AddRange(otherSide);
            int result = 0;
            double max = 0;
            for (int i = 0; i < candidates.Count; i++)
            {
                Point3d pt_test = candidates[i].PointAtNormalizedLength(0.5);
                double highest_dist = pt_test.DistanceTo(spt);
                if (highest_dist > max)
                {
                    max = highest_dist;
                    result = i;
                }
            }
            return candidates[result];
        }

        /// <summary>
        /// Rebuilds the three ray lists from the trimmers' points. The first trimmer adds two rays,
        /// StartPoint to CenterPointC and EndPoint to CenterPoint; the last adds EndPoint to
        /// CenterPointB; every other adds EndPoint to CenterPoint. Three chained trimmers thus give
        /// four rays. A trimmer that is both first and last takes only the first branch.
        /// </summary>
        private void BuildRays()
        {
            SetStartPoints(new List<Point3d>());
            SetEndPoints(new List<Point3d>());
            SetRayLines(new List<LineCurve>());
            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                if (GetTrimmers()[i].TrimFirst)
                {
                    GetStartPoints().Add(GetTrimmers()[i].StartPoint);
                    GetEndPoints().Add(GetTrimmers()[i].CenterPointC);
                    GetRayLines().Add(new LineCurve(GetTrimmers()[i].StartPoint, GetTrimmers()[i].CenterPointC));

                    GetStartPoints().Add(GetTrimmers()[i].EndPoint);
                    GetEndPoints().Add(GetTrimmers()[i].CenterPoint);
                    GetRayLines().Add(new LineCurve(GetTrimmers()[i].EndPoint, GetTrimmers()[i].CenterPoint));


                }

                else if (GetTrimmers()[i].TrimSecond)
                {

                    GetStartPoints().Add(GetTrimmers()[i].EndPoint);
                    GetEndPoints().Add(GetTrimmers()[i].CenterPointB);
                    GetRayLines().Add(new LineCurve(GetTrimmers()[i].EndPoint, GetTrimmers()[i].CenterPointB));

                }
                else
                {
                    GetStartPoints().Add(GetTrimmers()[i].EndPoint);
                    GetEndPoints().Add(GetTrimmers()[i].CenterPoint);

                    GetRayLines().Add(new LineCurve(GetTrimmers()[i].EndPoint, GetTrimmers()[i].CenterPoint));
                }
            }

        }

        /// <summary>
        /// When any flange width is nonzero, turns the rays in cascade: each RotateRemaining call
        /// pivots all later rays about the current first ray's start by its masked width, in
        /// degrees. With rays R0, R1, R2 and widths 10 and 20, R1 and R2 turn 10° about R0's start,
        /// then R2 turns another 20° about R1's new start. The masked widths must not outnumber the
        /// rays, since each call reads element 0.
        /// </summary>
        private void ApplyFlangeRotations()
        {
            bool hasFlange = false;
            for (int i = 0; i < GetFlangeWidths().Count; i++)
            {
                if (GetFlangeWidths()[i] != 0)
                {
                    hasFlange = true;
                }
            }
            // Masked with front padding only, so flangeWidths must be exactly one longer than the
            // mask for any width to survive.
            List<double> widths = FilterByMask(GetFlangeWidths());
            if (hasFlange)
            {
                List<Point3d> starts = new List<Point3d>(GetStartPoints());
                List<Point3d> ends = new List<Point3d>(GetEndPoints());
                List<LineCurve> rays = new List<LineCurve>(GetRayLines());
                List<Point3d> rotatedStarts = new List<Point3d>();
                List<Point3d> rotatedEnds = new List<Point3d>();
                List<LineCurve> rotatedRays = new List<LineCurve>();
                List<double> modifier = new List<double>(widths);
                for (int i = 0; i < widths.Count; i++)
                {
                    RotateRemaining(starts, ends, rays, modifier);
                    if (ends.Count >= 1)
                    {                        
                        rotatedEnds.Add(ends[0]);
                        rotatedStarts.Add(starts[0]);
                        rotatedRays.Add(rays[0]);
                    }
                }
                // Ray 0 is only a pivot and goes back unrotated.
                rotatedEnds.Insert(0, GetEndPoints()[0]);
                rotatedStarts.Insert(0, GetStartPoints()[0]);
                rotatedRays.Insert(0, GetRayLines()[0]);
                SetStartPoints(rotatedStarts);
                SetEndPoints(rotatedEnds);
                SetRayLines(rotatedRays);
            }
        }
        /// <summary>
        /// Removes the first entry of each list, then rotates the remaining points and lines about
        /// the removed start point by the removed angle, converted from degrees to radians. A
        /// positive angle turns counterclockwise as seen from +Z. The lists are changed in place,
        /// so successive calls add up.
        /// </summary>
        private void RotateRemaining(List<Point3d> firstPoints, List<Point3d> secondPoints, List<LineCurve> lines, List<double> deg)
        {
            Point3d rot_pt = new Point3d(firstPoints[0]);
            double angle = deg[0];
            firstPoints.RemoveAt(0);
            secondPoints.RemoveAt(0);
            deg.RemoveAt(0);
            lines.RemoveAt(0);


            Vector3d ZAxis = new Vector3d(0, 0, 1);

            if (firstPoints.Count == secondPoints.Count && firstPoints.Count == secondPoints.Count && secondPoints.Count == lines.Count)
            {
                for (int i = 0; i < firstPoints.Count; i++)
                {
                    double angle_radian = Math.PI * angle / 180;
                    firstPoints[i] = Transform.Rotation(angle_radian, ZAxis, rot_pt) * firstPoints[i];
                    secondPoints[i] = Transform.Rotation(angle_radian, ZAxis, rot_pt) * secondPoints[i];
                    lines[i].Rotate(angle_radian, ZAxis, rot_pt);
                }
            }
        }

        /// <summary>
        /// Meets c1 with a line from pt along dirs, reversed when p_type is -1, and returns the
        /// first event's point on c1. When there is no event it returns (-100000, -100000,
        /// -100000), which callers test by its X or Z.
        /// </summary>
        public Point3d IntersectLineAt(Curve c1, Point3d pt, Vector3d dirs, int p_type)
        {
            // recherche des point d'intersection
            dirs = dirs * p_type;
            Point3d end_point;
            Vector3d vect = dirs;
            Line lne = new Line(pt, vect);
            CurveIntersections c_i = Intersection.CurveLine(c1, lne, 0.01, 0.1);
            if (c_i != null)
            {
                if (c_i.Count != 0)
                {
                    end_point = c_i[0].PointA;
                }
                else
                {
                    end_point = new Point3d(-100000, -100000, -100000);
                }
            }
            else
            {
                end_point = new Point3d(-100000, -100000, -100000);
            }

            return end_point;
        }

        /// <summary>
        /// Outputs the ray start points, end points and rays, then a copy of each trimmer's split
        /// brep, first edge curve and first outer curve moved 1500 up in Y. Along the way it takes
        /// end tangents from the first and last trimmers' copies, which the seam curves through the
        /// start and end points need. The end seam becomes the reference curve, and its crossings
        /// with the diameter circle become the target points.
        /// </summary>
        private void DrawOverview(double sp)
        {

            CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString488(), StringTable.GetCachedString487(), GetStartPoints(), StringTable.GetCachedString279(), -1);

            CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString489(), StringTable.GetCachedString487(), GetEndPoints(), StringTable.GetCachedString279(), -1);

            CurveHelpers.AddToLayer(System.Drawing.Color.White, StringTable.GetCachedString490(), StringTable.GetCachedString484(), GetRayLines(), StringTable.GetCachedString279(), -1);

            List<Curve> cr = new List<Curve>(); ;
            List<Curve> cr1 = new List<Curve>();
            List<Brep> brs = new List<Brep>();

            for (int i = 0; i < GetTrimmers().Count; i++)
            {
                Brep br = GetTrimmers()[i].SecondBrep.DuplicateBrep();
                double n_sp = 1500;
                if (GetTrimmers()[i].EdgeCurves.Count > 0 && GetTrimmers()[i].OuterCurves.Count > 0)
                {
                    Curve c1 = GetTrimmers()[i].EdgeCurves[0].DuplicateCurve();
                    c1.Translate(0, n_sp, 0);
                    Curve c2 = GetTrimmers()[i].OuterCurves[0].DuplicateCurve();
                    c2.Translate(0, n_sp, 0);
                    cr.Add(c1);
                    cr1.Add(c2);
                    // Tangents must be set here, before the seams are interpolated below; moving
                    // the copies does not change their tangents.
                    UpdateEndTangents(i, c1, c2);
                }

                br.Translate(0, n_sp, 0);
                brs.Add(br);
            }
            CurveHelpers.AddToLayer(System.Drawing.Color.Purple, StringTable.GetCachedString491(), StringTable.GetCachedString484(), cr, StringTable.GetCachedString279(), -1);
            CurveHelpers.AddToLayer(System.Drawing.Color.Blue, StringTable.GetCachedString492(), StringTable.GetCachedString484(), cr1, StringTable.GetCachedString279(), -1);
            CurveHelpers.AddToLayer(System.Drawing.Color.Black, StringTable.GetCachedString493(), StringTable.GetCachedString484(), brs, StringTable.GetCachedString279(), -1);

            // The seams interpolate the ray start and end points, with the divisions count serving
            // as the curve degree.
            Curve startSeam = InterpolateThroughPoints(GetStartPoints(), extendStart, extendEnd, startTangentA, endTangentA, extendDivisions);
            Curve endSeam = InterpolateThroughPoints(GetEndPoints(), trimStart, trimEnd, startTangentB, endTangentB, trimDivisions);

            Curve shiftedStartSeam = startSeam.DuplicateCurve();
            shiftedStartSeam.Translate(0, -sp, 0);
            List<Curve> seamCurves = new List<Curve>() { startSeam, endSeam, shiftedStartSeam };
            // A copy of the end seam is kept, so later normals are measured on it.
            SetReferenceCurve(endSeam.DuplicateCurve());
            CurveHelpers.AddToLayer(System.Drawing.Color.Black, StringTable.GetCachedString494(), StringTable.GetCachedString484(), seamCurves, StringTable.GetCachedString279(), -1);
            List<Point3d> diameterPoints = DiameterPoints(endSeam, GetEndPoints());
            SetTargetPoints(diameterPoints);
            CurveHelpers.AddToLayer(System.Drawing.Color.BlueViolet, StringTable.GetCachedString495(), StringTable.GetCachedString487(), diameterPoints, StringTable.GetCachedString279(), -1);
        }
        /// <summary>
        /// Uses the end tangents with degree 3 when either parameter differs from the -1000
        /// placeholder. Otherwise it interpolates with the given degree.
        /// </summary>
        private Curve InterpolateThroughPoints(List<Point3d> points, double startAngle, double endAngle, Vector3d startTangent, Vector3d endTangent, int degree)
        {
            Curve result = null;
            if (startAngle != -1000 || endAngle != -1000)
            {
                result = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord, startTangent, endTangent);
            }
            else
            {
                result = Curve.CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);
            }
            return result;
        }
        /// <summary>
        /// The first trimmer sets the start tangents and the last sets the end tangents; the A pair
        /// comes from the edge curve and the B pair from the outer curve.
        /// </summary>
        private void UpdateEndTangents(int i, Curve c1, Curve c2)
        {
            if (GetTrimmers()[i].TrimFirst)
            {
                startTangentA = EndTangent(c1, true);
                startTangentB = EndTangent(c2, true);
            }
            if (GetTrimmers()[i].TrimSecond)
            {
                endTangentA = EndTangent(c1, false);
                endTangentB = EndTangent(c2, false);
            }
        }

        /// <summary>
        /// Returns TangentAtStart only when the start is asked for and the curve runs from larger
        /// to smaller X. Every other case, including a start on a left-to-right curve, returns
        /// TangentAtEnd.
        /// </summary>
        private Vector3d EndTangent(Curve c, bool start)
        {
            bool flip = false;
            Vector3d ref_1 = new Vector3d(0, 0, 0);
            if (c.PointAtStart.X > c.PointAtEnd.X)
            {
                if (start)
                {
                    flip = true;
                }
            }
            if (flip)
            {
                ref_1 = c.TangentAtStart;
            }
            else
            {
                ref_1 = c.TangentAtEnd;
            }
            return ref_1;
        }

        /// <summary>
        /// With both angles at -1000, interpolates the points with the given degree. Otherwise an
        /// unset angle counts as 0 and each angle in degrees becomes negative radians. A plain
        /// cubic is built through the points, its start and end tangents are turned by those
        /// angles, and a second cubic is built with them. An angle of 90 turns tangent (1, 0, 0)
        /// into (0, -1, 0).
        /// </summary>
        private Curve InterpolateWithAngles(double d_modify, double a_modify, int division_n_crvs, List<Point3d> points)
        {
            Curve crv = null;

            if (d_modify != -1000 || a_modify != -1000)
            {
                if (d_modify == -1000)
                {
                    d_modify = 0;
                }
                if (a_modify == -1000)
                {
                    a_modify = 0;
                }
                d_modify = d_modify / (-GetDegreesPerRadian());
                a_modify = a_modify / (-GetDegreesPerRadian());

                Curve c_1 = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord);

                Vector3d v_1 = c_1.TangentAtStart;
                Vector3d v_2 = c_1.TangentAtEnd;

                v_1.Rotate(d_modify, new Vector3d(0, 0, 1));
                v_2.Rotate(a_modify, new Vector3d(0, 0, 1));

                crv = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord, v_1, v_2);
            }
            else
            {
                crv = Curve.CreateInterpolatedCurve(points, division_n_crvs, CurveKnotStyle.Chord);
            }
            return crv;
        }

        /// <summary>
        /// Needs a nonzero diameter and spacing and at least two points. It walks spacing along the
        /// chord from the last point toward the first and shoots a line to the right of that chord.
        /// A circle of the given diameter is centered where the line meets the curve, and the
        /// circle's point crossings with the curve are returned. With a chord of 200 and spacing
        /// 50, the walk ends a quarter of the way along.
        /// </summary>
        private List<Point3d> DiameterPoints(Curve orgi_curve, List<Point3d> points)
        {
            List<Point3d> rep = new List<Point3d>();


            if (GetDiameter() != 0 && GetSpacing() != 0)
            {

                if (points.Count > 1 && orgi_curve != null)
                {
                    Point3d sp = points[points.Count - 1];
                    Point3d ep = points[0];
                    LineCurve lc = new LineCurve(sp, ep);
                    double ll = GetSpacing() / lc.GetLength();
                    Point3d divide_ll = lc.PointAtNormalizedLength(ll);
                    Vector3d divide_ll_v = ep - sp;
                    divide_ll_v.Unitize();
                    divide_ll_v.Rotate(-Math.PI / 2, new Vector3d(0, 0, 1));
                    Point3d end_p = IntersectLineAt(orgi_curve, divide_ll, divide_ll_v, 1);
                    // A miss leaves the returned list empty.
                    if (end_p.X != -100000)
                    {

                        Circle cc = new Circle(end_p, (GetDiameter() / 2));
                        NurbsCurve nc_cc = cc.ToNurbsCurve();
                        foreach (Rhino.Geometry.Intersect.IntersectionEvent iei in Rhino.Geometry.Intersect.Intersection.CurveCurve(orgi_curve, nc_cc, 0.1, 0.1))
                        {
                            if (iei.IsPoint)
                            {
                                rep.Add(iei.PointA);
                            }
                        }                        

                    }


                }
            }
            return rep;
        }
        /// <summary>
        /// Signed XY angle from v1 to v2, computed as atan2 of v2 minus atan2 of v1, so it lies
        /// between -2π and 2π. Z components and lengths are ignored, and the inputs are copied
        /// before unitizing. From (1, 0) to (0, 1) the result is π/2.
        /// </summary>
        private double AngleBetweenVectors(Vector3d v1, Vector3d v2)
        {
            Vector3d v1_c = new Vector3d(v1);
            Vector3d v2_c = new Vector3d(v2);
            v1_c.Unitize();
            v2_c.Unitize();
            double angle1 = Math.Atan2(v1_c.Y, v1_c.X);
            double angle2 = Math.Atan2(v2_c.Y, v2_c.X);
            return angle2 - angle1;
        }
        #endregion
        #region render
        /// <summary>
        /// Adds the brep to the active document with the given color and wire density, taking its
        /// color from the object. A null brep adds nothing, but the views are still redrawn.
        /// </summary>
        private void AddBrepToDocument(int ll, System.Drawing.Color cc, string display_enr, string display_mode, Brep da)
        {
            //Wire_Density = ll
            // Obj_Color = cc

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            Rhino.DocObjects.ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();
            attr.ObjectColor = cc;
            attr.WireDensity = ll;
            attr.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;

            Brep p = da;
            if (p != null)
            {
                doc.Objects.Add(p, attr);
            }

            doc.Views.Redraw();//update display
        }
        /// <summary>
        /// Adds each point as its own document object and redraws once after all of them.
        /// </summary>
        private void AddPointsToDocument(System.Drawing.Color color, List<Point3d> points)
        {
            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            Rhino.DocObjects.ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();
            attr.ObjectColor = color;
            attr.WireDensity = -1;
            attr.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;

            foreach (Point3d p in points)
            {
                doc.Objects.AddPoint(p, attr);
            }

            doc.Views.Redraw();//update display
        }
        /// <summary>
        /// Adds one point with the given color and wire density, then redraws.
        /// </summary>
        private void AddPointToDocument(int ll, System.Drawing.Color cc, string display_enr, string display_mode, Point3d v)
        {
            //Wire_Density = ll
            // Obj_Color = cc

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            Rhino.DocObjects.ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();
            attr.ObjectColor = cc;
            attr.WireDensity = ll;
            attr.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;

            Point3d p = v;
            doc.Objects.AddPoint(p, attr);

            doc.Views.Redraw();//update display
        }
        /// <summary>
        /// Works as AddBrepToDocument does, for a curve: null adds nothing, and the views are
        /// redrawn either way.
        /// </summary>
        private void AddCurveToDocument(int ll, System.Drawing.Color cc, string display_enr, string display_mode, Curve da)
        {
            //Wire_Density = ll
            // Obj_Color = cc

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            Rhino.DocObjects.ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();
            attr.ObjectColor = cc;
            attr.WireDensity = ll;
            attr.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;

            Curve p = da;
            if (p != null)
            {
                doc.Objects.Add(p, attr);
            }

            doc.Views.Redraw();//update display
        }
        #endregion
    }
}
