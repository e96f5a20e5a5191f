/*
 * Runs one sail build: it copies most inputs, hands them to BattenSeamBuilder for the seam
 * geometry and, when ComputeLuff is set, turns the profiles into fitted, rotated and twisted
 * batten curves with sample points. The builder pads the lists it receives in place, so the copies
 * of LuffEdgeIntersects, BattenVectors, BattenEndPoints and BattenExists held here gain the two
 * luff edge end stations, and ComputeBattenPoints trims them off again. BattenFlags is kept as an
 * unpadded copy for selecting per-profile values. TryGenerate catches every exception and reports
 * it as false.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace CurveTools
{
    public class SailBuilder
    {
        protected List<double> SeamWeights;
        protected List<double> ProfileRotations;
        protected List<double> ProfileTwists;
        protected List<List<double>> InputSeams;
        protected List<Vector3d> BattenVectors;
        protected List<Point3d> LuffEdgeIntersects;
        protected List<Point3d> LuffCurvePoints;
        protected List<bool> BattenExists;
        /// <summary>
        /// An unpadded copy of the batten flags, unlike BattenExists, which the builder pads; used
        /// to pick rotations and twists per profile.
        /// </summary>
        protected List<bool> BattenFlags;
        protected Curve LuffEdge;
        protected List<Point3d> BattenEndPoints;
        protected Curve LuffCurve;
        protected List<double> SeamStartTangents;
        protected List<double> SeamEndTangents;
        protected List<Curve> Profiles;
        public List<CurveSampler> Battens;
        public List<Point3d> BattenPoints;
        public List<Curve> SeamCurves;
        /// <summary>
        /// Defaults to false; only when it is set does TryGenerate build batten points and curves.
        /// </summary>
        public bool ComputeLuff;
        /// <summary>
        /// In degrees; negated in RotateAroundAxis.
        /// </summary>
        private double luffEdgeRotation;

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

        // Attributes
        private List<int> seamCurveAttributes = new List<int>();

        private List<int> seamCuttingAttributes = new List<int>();

        private List<double> seamOffsetAttributes = new List<double>();

        // Construction of Sail Geometry
        public SailBuilder(in List<List<double>> inInputSeams, in List<Vector3d> inBattenVectors, in List<Point3d> inLuffEdgeIntersects, in List<bool> inBattenExists, in Curve inLuffEdge, in List<Point3d> inBattenEndPoints,
            in Curve inLuffCurve, in List<double> inSeamStartTangents, in List<double> inSeamEndTangents, in List<Curve> inProfiles, in List<Point3d> inLuffCurvePoints,
            in List<double> inProfileRotations, in List<double> inProfileTwists, in double inLuffEdgeRotation, in List<int> inSeamCurveAttributes, in List<int> inSeamCuttingAttributes, in List<double> inSeamOffsetAttributes)
        {
            // The in modifier only stops the references from being reassigned. The lists copied
            // here are private, while the tangent lists, InputSeams and the attribute lists stay
            // shared with the caller, and the builder writes resolved curve attributes into that
            // shared list.
            LuffCurvePoints = new List<Point3d>(inLuffCurvePoints);
            BattenVectors = new List<Vector3d>(inBattenVectors);
            LuffEdgeIntersects = new List<Point3d>(inLuffEdgeIntersects);
            BattenExists = new List<bool>(inBattenExists);
            LuffEdge = inLuffEdge;
            BattenEndPoints = new List<Point3d>(inBattenEndPoints);
            LuffCurve = inLuffCurve;
            SeamStartTangents = inSeamStartTangents;
            SeamEndTangents = inSeamEndTangents;
            Profiles = new List<Curve>(inProfiles);
            InputSeams = inInputSeams;
            // Taken before the builder pads BattenExists in place.
            BattenFlags = new List<bool>(inBattenExists);
            ProfileRotations = new List<double>(inProfileRotations);
            ProfileTwists = new List<double>(inProfileTwists);
            luffEdgeRotation = inLuffEdgeRotation;

            Seams = new List<UnrollInput>();

            seamCurveAttributes = inSeamCurveAttributes;
            seamCuttingAttributes = inSeamCuttingAttributes;
            seamOffsetAttributes = inSeamOffsetAttributes;
        }

        /// <summary>
        /// The outputs start empty so that they are defined on failure; an exception partway
        /// through leaves whatever was assigned before it. seamCurves and seamPoints are the
        /// builder's own lists.
        /// </summary>
        public bool TryGenerate(out List<Point3d> seamPoints, out List<Point3d> battenPoints, out List<Curve> seamCurves, out List<Curve> battenCurves, out Curve rotatedLuffEdge, out List<Point3d> rotatedLuffPoints, out List<Curve> extraCurves)
        {
            extraCurves = new List<Curve>();
            rotatedLuffEdge = null;
            seamPoints = new List<Point3d>();
            seamCurves = new List<Curve>();
            battenPoints = new List<Point3d>();
            battenCurves = new List<Curve>();
            rotatedLuffPoints = new List<Point3d>();

            try
            {
                // Constructing the builder builds all seams and pads the lists passed in.
                BattenSeamBuilder builder = new BattenSeamBuilder(InputSeams, BattenExists, LuffEdgeIntersects, BattenVectors, LuffEdge, BattenEndPoints, LuffCurve, LuffCurvePoints, SeamStartTangents, SeamEndTangents, Profiles, seamCurveAttributes, seamCuttingAttributes, seamOffsetAttributes);
                seamCurves = builder.SeamCurves;
                seamPoints = builder.ComputedPoints;

                if (ComputeLuff)
                {
                    // battenPoints is overwritten below by the fitted points, but Seams keeps the
                    // IsPlanar and KeepEnds flags set by this call.
                    builder.BuildBattenPoints();
                    Seams = builder.Seams;
                    battenPoints = builder.BattenPoints;
                    Battens = builder.Battens;

                    List<Point3d> rotatedPoints;
                    Curve rotatedCurve;
                    // Rotates the padded luff stations and the luff edge about the edge's own
                    // chord.
                    RotateAroundAxis(LuffEdgeIntersects, LuffEdge, luffEdgeRotation, out rotatedPoints, out rotatedCurve);
                    rotatedLuffEdge = rotatedCurve;
                    rotatedLuffPoints = rotatedPoints;

                    List<Point3d> fittedPoints;
                    List<Curve> fittedCurves;
                    List<Curve> unusedCurves;
                    ComputeBattenPoints(Battens, rotatedLuffPoints, out fittedPoints, out fittedCurves, out unusedCurves);
                    battenPoints = fittedPoints;
                    battenCurves = fittedCurves;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The axis runs from the curve's start point to its end point and passes through the
        /// start. The angle is negated and converted from degrees: 10 becomes -10, about -0.1745
        /// radians. The curve is duplicated so that axisCurve is not changed; always returns true.
        /// </summary>
        public bool RotateAroundAxis(List<Point3d> inputPts, Curve axisCurve, double rotationAngle, out List<Point3d> rotatedPts, out Curve rotatedCurve)
        {
            rotationAngle *= -1;
            Vector3d axis = axisCurve.PointAtEnd - axisCurve.PointAtStart;
            Point3d center = axisCurve.PointAtStart;

            rotatedPts = new List<Point3d>();
            rotatedCurve = null;

            for (int i = 0; i < inputPts.Count; i++)
            {
                Point3d inputPt = inputPts[i];
                Point3d addPt = Transform.Rotation(rotationAngle * Math.PI / 180, axis, center) * inputPt;
                rotatedPts.Add(addPt);
            }

            rotatedCurve = axisCurve.DuplicateCurve();
            rotatedCurve.Rotate(rotationAngle * Math.PI / 180, axis, center);

            return true;
        }

        /// <summary>
        /// For each selected profile, fits its sampler's curve between the inner luff point and its
        /// batten end point, then rotates it and twists it about X by the values picked with
        /// BattenFlags. twists, battens and both trimmed point lists need at least as many entries
        /// as rotations.
        /// </summary>
        public bool ComputeBattenPoints(List<CurveSampler> battens, List<Point3d> luffPts, out List<Point3d> outputPts, out List<Curve> battenCurves, out List<Curve> extraCurves)
        {
            extraCurves = new List<Curve>();
            outputPts = new List<Point3d>();
            battenCurves = new List<Curve>();

            List<double> rotations = CurveGeometryHelpers.SelectWhere<double>(BattenFlags, ProfileRotations);
            List<double> twists = CurveGeometryHelpers.SelectWhere<double>(BattenFlags, ProfileTwists);

            List<Point3d> endPts = new List<Point3d>(BattenEndPoints);
            // Drops the duplicated first and last end points that the builder added.
            endPts.RemoveAt(0);
            endPts.RemoveAt(endPts.Count - 1);

            // A copy, so removing the end stations here leaves the list passed in, which is
            // rotatedLuffPoints in TryGenerate, whole.
            List<Point3d> startPts = new List<Point3d>(luffPts);
            startPts.RemoveAt(0);
            startPts.RemoveAt(startPts.Count - 1);

            for (int i = 0; i < rotations.Count; i++)
            {
                double rotation = rotations[i];
                double twist = twists[i];
                Point3d startPt = startPts[i];
                Point3d endPt = endPts[i];

                battens[i].FitCurveBetween(battens[i].Curve, startPt, endPt);
                battens[i].RotateCurve(rotation);
                battens[i].RotateAboutXAxis(twist);

                battenCurves.Add(battens[i].Curve);
                outputPts.AddRange(battens[i].SamplePoints());
                Battens = battens;
            }

            return true;
        }
    }

}
