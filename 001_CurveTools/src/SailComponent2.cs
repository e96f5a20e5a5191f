/*
 * Reads a base point and a set of lengths, angles, percentages and per-anchor lists, then builds a
 * planar chain of geometry from them in a fixed order. SailLayout places a tip point on the X axis
 * and a foot point, and interpolates a curve through seven points. SailPointBuilder turns the
 * inputs into anchor positions with directions. SailCurveBuilder intersects those anchor rays with
 * the layout curve, offsets the hits along curve normals, and derives a main curve, an offset
 * curve, a shifted profile, a top point, a clew point and an enclosed area. When any solver value
 * is nonzero, LuffCurveSolver replaces the final curve with an iteratively solved one. Each stage
 * reads public lists left by the one before, so the calls in SolveInstance must run in the order
 * shown.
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
    public class SailComponent2 : GH_Component
    {
        /// <summary>
        /// Rebuilt on every solve and kept in fields so that WriteOutputs can read the anchor lists
        /// and curve results after SolveInstance has filled them.
        /// </summary>
        private SailComponent2.SailLayout layout;
        private SailComponent2.SailPointBuilder pointBuilder;
        private SailComponent2.SailCurveBuilder curveBuilder;

        /// <summary>
        /// The arguments go to the GH_Component base as name, nickname, description, category and
        /// subcategory; the name and nickname use the same string.
        /// </summary>
        public SailComponent2() : base(StringTable.GetCachedString032(),

                          StringTable.GetCachedString032(),
                          StringTable.GetCachedString033(),
                          StringTable.GetCachedString011(),StringTable.GetCachedString012())
        {

        }
        /// <summary>
        /// Registers 23 inputs. ReadLayout reads indices 0 to 7 by position and SailPointBuilder
        /// reads index 8 by position, so inserting or reordering parameters here shifts what those
        /// reads return. Every later read goes by name.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter(StringTable.GetCachedString034(), StringTable.GetCachedString035(), StringTable.GetCachedString036(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString037(), StringTable.GetCachedString038(), StringTable.GetCachedString039(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString040(), StringTable.GetCachedString041(), StringTable.GetCachedString042(), GH_ParamAccess.item); 
            pManager.AddNumberParameter(StringTable.GetCachedString043(), StringTable.GetCachedString044(), StringTable.GetCachedString045(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString046(), StringTable.GetCachedString047(), StringTable.GetCachedString048(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString049(), StringTable.GetCachedString050(), StringTable.GetCachedString051(), GH_ParamAccess.item);
            // Index 6 is a list. SailLayout scales it in place and needs at least five entries,
            // using the third entry as the scale.
            pManager.AddNumberParameter(StringTable.GetCachedString052(), StringTable.GetCachedString053(), StringTable.GetCachedString054(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString055(), StringTable.GetCachedString056(), StringTable.GetCachedString057(), GH_ParamAccess.item);

            // Indices 8 to 12 are single values read by SailPointBuilder. The four lists after
            // them hold one entry per anchor slot: clew, each luff percentage, boom and base,
            // matching the order of IncludeFlags.
            pManager.AddNumberParameter(StringTable.GetCachedString058(), StringTable.GetCachedString058(), StringTable.GetCachedString059(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString060(), StringTable.GetCachedString060(), StringTable.GetCachedString061(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString062(), StringTable.GetCachedString062(), StringTable.GetCachedString063(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString064(), StringTable.GetCachedString064(), StringTable.GetCachedString065(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString066(), StringTable.GetCachedString066(), StringTable.GetCachedString067(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString068(), StringTable.GetCachedString068(), StringTable.GetCachedString069(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString070(), StringTable.GetCachedString070(), StringTable.GetCachedString071(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString072(), StringTable.GetCachedString072(), StringTable.GetCachedString073(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString074(), StringTable.GetCachedString074(), StringTable.GetCachedString075(), GH_ParamAccess.list);

            // The single values here feed SailCurveBuilder. The last input is the list whose
            // nonzero entries switch WriteOutputs over to LuffCurveSolver.
            pManager.AddNumberParameter(StringTable.GetCachedString076(), StringTable.GetCachedString076(), StringTable.GetCachedString077(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString078(), StringTable.GetCachedString078(), StringTable.GetCachedString079(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString080(), StringTable.GetCachedString080(), StringTable.GetCachedString081(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString082(), StringTable.GetCachedString082(), StringTable.GetCachedString083(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString084(), StringTable.GetCachedString084(), StringTable.GetCachedString083(), GH_ParamAccess.item);
            pManager.AddNumberParameter(StringTable.GetCachedString085(), StringTable.GetCachedString085(), StringTable.GetCachedString086(), GH_ParamAccess.list);
        }


        /// <summary>
        /// Registers 25 outputs. ReadLayout writes indices 0, 2, 4 and 5 by position, so those four
        /// must stay the foot point, tip point, point list and curve. All other writes go by name.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter(StringTable.GetCachedString087(), StringTable.GetCachedString088(), StringTable.GetCachedString089(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString090(), StringTable.GetCachedString091(), StringTable.GetCachedString092(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString093(), StringTable.GetCachedString094(), StringTable.GetCachedString095(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString096(), StringTable.GetCachedString097(), StringTable.GetCachedString098(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString099(), StringTable.GetCachedString100(), StringTable.GetCachedString101(), GH_ParamAccess.list);

            pManager.AddCurveParameter(StringTable.GetCachedString102(), StringTable.GetCachedString103(), StringTable.GetCachedString104(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString105(), StringTable.GetCachedString105(), StringTable.GetCachedString106(), GH_ParamAccess.list);
            pManager.AddVectorParameter(StringTable.GetCachedString107(), StringTable.GetCachedString107(), StringTable.GetCachedString108(), GH_ParamAccess.list);
            pManager.AddBooleanParameter(StringTable.GetCachedString109(), StringTable.GetCachedString109(), StringTable.GetCachedString110(), GH_ParamAccess.list);

            pManager.AddCurveParameter(StringTable.GetCachedString111(), StringTable.GetCachedString111(), StringTable.GetCachedString112(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString113(), StringTable.GetCachedString113(), StringTable.GetCachedString114(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString115(), StringTable.GetCachedString115(), StringTable.GetCachedString116(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString117(), StringTable.GetCachedString117(), StringTable.GetCachedString118(), GH_ParamAccess.list);

            pManager.AddPointParameter(StringTable.GetCachedString119(), StringTable.GetCachedString119(), StringTable.GetCachedString120(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString121(), StringTable.GetCachedString121(), StringTable.GetCachedString122(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString123(), StringTable.GetCachedString123(), StringTable.GetCachedString124(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString125(), StringTable.GetCachedString125(), StringTable.GetCachedString126(), GH_ParamAccess.list);

            pManager.AddCurveParameter(StringTable.GetCachedString127(), StringTable.GetCachedString127(), StringTable.GetCachedString128(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString129(), StringTable.GetCachedString129(), StringTable.GetCachedString130(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString131(), StringTable.GetCachedString131(), StringTable.GetCachedString132(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString133(), StringTable.GetCachedString133(), StringTable.GetCachedString134(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString135(), StringTable.GetCachedString135(), StringTable.GetCachedString136(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString137(), StringTable.GetCachedString137(), StringTable.GetCachedString138(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString139(), StringTable.GetCachedString140(), StringTable.GetCachedString141(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString142(), StringTable.GetCachedString142(), StringTable.GetCachedString143(), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Geometry is built only when ValidateLicence returns true. Otherwise only the text
            // output is set.
            if (UnrollApi.ValidateLicence(out int licence))
            {
                this.layout = this.ReadLayout(DA);
                this.pointBuilder = new SailComponent2.SailPointBuilder(DA, this.layout);
                this.pointBuilder.Build();
                this.curveBuilder = new SailComponent2.SailCurveBuilder(DA, this.layout, this.pointBuilder);

                // MainCurve from TryBuildCurve is needed by SolveTopPoint and BuildOffsetCurve, so
                // a failed build stops the solve with an error. OffsetCurve is needed by the
                // profile, clew and area steps, so these calls cannot be reordered.
                if (!this.curveBuilder.TryBuildCurve())
                {
                    base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString147());
                    return;
                }
                this.curveBuilder.SolveTopPoint();
                this.curveBuilder.BuildOffsetCurve();
                this.curveBuilder.ComputeProfileOutputs();
                this.curveBuilder.ComputeClewPoint();
                this.curveBuilder.ComputeArea();

                // The text output gets a fixed prefix followed by the number returned through
                // ValidateLicence.
                DA.SetData(StringTable.GetCachedString133(), StringTable.GetCachedString144() + licence.ToString());

                // Runs last because it reads AdjustedPoints, ResultPoints and OffsetCurve, which
                // only exist after BuildOffsetCurve.
                this.WriteOutputs(DA);
            }
            else
            {
                DA.SetData(StringTable.GetCachedString133(), StringTable.GetCachedString145());
            }
        }
        /// <summary>
        /// Chooses between two final results and writes them to the same three outputs. It uses the
        /// solved luff curve when any solver value is nonzero, and otherwise the offset curve with
        /// its ray hits.
        /// </summary>
        public void WriteOutputs(IGH_DataAccess DA)
        {
            bool useSolver = false;
            List<double> solverValues = new List<double>();
            DA.GetDataList(StringTable.GetCachedString085(), solverValues);
            // A single nonzero entry is enough. An empty or all-zero list keeps the offset-curve
            // path.
            for (int i = 0; i < solverValues.Count; i++)
            {
                if (solverValues[i] != 0.0)
                {
                    useSolver = true;
                }
            }
            // The solver adds to and inserts into the lists it is given, so copies go in and the
            // builders' own lists stay unchanged for the fallback outputs.
            List<bool> includeFlags = new List<bool>(this.pointBuilder.IncludeFlags);
            List<Point3d> anchorPoints = new List<Point3d>(this.pointBuilder.OutputPoints);
            List<Vector3d> anchorDirections = new List<Vector3d>(this.pointBuilder.OutputDirections);
            List<Point3d> adjustedPoints = new List<Point3d>(this.curveBuilder.AdjustedPoints);
            List<Point3d> resultPoints = new List<Point3d>(this.curveBuilder.ResultPoints);
            if (useSolver)
            {
                // Start and end come from the first and last adjusted points, so AdjustedPoints
                // must be non-empty here. Passing true makes the solver negate every angle after
                // the first.
                SailComponent2.LuffCurveSolver solver = new SailComponent2.LuffCurveSolver(includeFlags, solverValues, anchorPoints, anchorDirections, adjustedPoints[0], adjustedPoints[adjustedPoints.Count - 1], true, resultPoints);
                Curve resultCurve = solver.ResultCurve;
                List<Point3d> trimmedPoints = solver.TrimmedPoints;
                DA.SetDataList(StringTable.GetCachedString135(), solver.CurvePoints);
                DA.SetData(StringTable.GetCachedString137(), resultCurve);
                DA.SetDataList(StringTable.GetCachedString139(), trimmedPoints);
                return;
            }

            // curvePoints refers to the copied list, so the adjusted end points added here do not
            // change curveBuilder.ResultPoints. That list is written unchanged on the last line.
            List<Point3d> curvePoints = resultPoints;
            curvePoints.Add(this.curveBuilder.AdjustedPoints[this.curveBuilder.AdjustedPoints.Count - 1]);
            curvePoints.Insert(0, this.curveBuilder.AdjustedPoints[0]);
            Curve offsetCurve = this.curveBuilder.OffsetCurve;
            DA.SetDataList(StringTable.GetCachedString135(), curvePoints);
            DA.SetData(StringTable.GetCachedString137(), offsetCurve);
            DA.SetDataList(StringTable.GetCachedString139(), this.curveBuilder.ResultPoints);
        }
        /// <summary>
        /// Reads the first eight inputs by index into a SailLayout and builds it. A missing input
        /// or a failed build adds an error message but does not stop the method: the value stays at
        /// zero or empty, and the layout is still written out and returned.
        /// </summary>
        private SailComponent2.SailLayout ReadLayout(IGH_DataAccess DA)
        {
            Point3d basePoint;
            basePoint = default(Point3d);
            double inBoomHeight = 0.0;
            double inClewHeight = 0.0;
            double inFootLength = 0.0;
            double inFootAngle = 0.0;
            double inLuffLength = 0.0;
            List<double> luffOffsets = new List<double>();
            double inBoomLength = 0.0;
            if (!DA.GetData<Point3d>(0, ref basePoint))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(1, ref inLuffLength))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(2, ref inBoomHeight))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(3, ref inClewHeight))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(4, ref inFootLength))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(5, ref inFootAngle))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetDataList<double>(6, luffOffsets))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            if (!DA.GetData<double>(7, ref inBoomLength))
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString146());
            }
            // The constructor takes luff length, then clew height, then boom height, which is a
            // different order from the reads above. The arguments are passed to match the
            // constructor.
            SailComponent2.SailLayout sailLayout = new SailComponent2.SailLayout(basePoint, inLuffLength, inClewHeight, inBoomHeight, inFootLength, inFootAngle, luffOffsets, inBoomLength);
            // TryBuild catches every exception, for example from fewer than five luff offsets. In
            // that case the outputs below get default points, an empty list and a null curve.
            if (!sailLayout.TryBuild())
            {
                base.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetCachedString147());
            }
            DA.SetData(0, sailLayout.FootPoint);
            DA.SetData(2, sailLayout.LuffTip);
            DA.SetDataList(4, sailLayout.CurvePoints);
            DA.SetData(5, sailLayout.CurveResult);
            return sailLayout;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ImageResources.ResourceBitmap1();
            }
        }

        /// <summary>
        /// A new Guid is parsed from the cached string on every get, so the string must stay a
        /// valid and unchanging GUID.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid(StringTable.GetCachedString148());
            }
        }
        /// <summary>
        /// Searches for a starting rotation so that a chain of rays ends near EndPoint. Each ray is
        /// turned by a running sum of angle offsets and cut against one anchor ray. The search, the
        /// final pass and the interpolated curve all run inside the constructor, so the result
        /// fields are ready as soon as it returns.
        /// </summary>
        public class LuffCurveSolver
        {
            public Point3d LastPoint;
            public Line FirstRay;
            public Line SecondRay;
            public List<Line> FirstRays;
            public List<Line> SecondRays;
            public Point3d ReferencePoint;
            protected List<bool> ActiveFlags;
            /// <summary>
            /// Slot 0 is the search variable that MeasureError overwrites. Each later slot is a
            /// filtered input value plus a curvature angle, possibly negated.
            /// </summary>
            public List<double> Offsets;
            public List<double> InputValues;
            /// <summary>
            /// BasePoints and Directions are the anchor rays, matched to Offsets by index. The
            /// constructor appends StartPoint with the chord direction as a final ray.
            /// </summary>
            public List<Point3d> BasePoints;
            /// <summary>
            /// Grows by one point per step on every MeasureError call and is never cleared. Only
            /// its last entry is read.
            /// </summary>
            public List<Point3d> ComputedPoints;
            /// <summary>
            /// This is the caller's list, and AddEndpointsAndAngles adds StartPoint and EndPoint to
            /// it directly.
            /// </summary>
            public List<Point3d> EndpointList;
            protected List<Vector3d> Directions;
            protected Point3d StartPoint;
            protected Point3d EndPoint;
            protected Vector3d UpVector;
            protected Vector3d ChordVector;
            protected Line ChordLine;
            protected double CurrentOffset;
            public string StatusText;
            public Point3d CurrentPoint;
            public Vector3d CurrentVector;
            protected bool ApplyCurvature;
            public Curve ResultCurve;
            public List<Point3d> TrimmedPoints;
            public List<double> CurvatureAngles;
            /// <summary>
            /// Filled only by the final MeasureError pass. Afterwards its last point is replaced by
            /// EndPoint and StartPoint is put in front.
            /// </summary>
            public List<Point3d> CurvePoints;
            /// <summary>
            /// Mutates the caller's inPoints, inVectors and angleVectorEnds lists by adding and
            /// inserting items, which is why WriteOutputs passes copies.
            /// </summary>
            public LuffCurveSolver(List<bool> inActiveFlags, List<double> inInputValues, List<Point3d> inPoints, List<Vector3d> inVectors, Point3d inStart, Point3d inEnd, bool inApplyCurvature, List<Point3d> angleVectorEnds)
            {
                this.TrimmedPoints = new List<Point3d>();
                this.StartPoint = new Point3d(inStart);
                this.EndPoint = new Point3d(inEnd);
                this.EndpointList = angleVectorEnds;
                this.CurvatureAngles = new List<double>();
                this.ComputedPoints = new List<Point3d>();
                this.ApplyCurvature = inApplyCurvature;
                this.CurvePoints = new List<Point3d>();
                this.FirstRays = new List<Line>();
                this.SecondRays = new List<Line>();
                this.StatusText = StringTable.GetCachedString279();
                this.UpVector = new Vector3d(0.0, 0.0, 1.0);
                this.ActiveFlags = inActiveFlags;
                this.InputValues = inInputValues;
                // FilterByFlags returns a new list, so the in-place additions and the insert below
                // leave InputValues untouched.
                this.Offsets = SailComponent2.GeometryHelpers.FilterByFlags<double>(this.ActiveFlags, this.InputValues);
                // Runs before the slot-0 insert, so curvature angle j is added to filtered offset
                // j at its original index.
                this.AddEndpointsAndAngles(this.EndpointList);
                this.BasePoints = inPoints;
                this.Directions = inVectors;
                // The chord is a unit vector from start to end. MeasureError rotates a fresh copy
                // of it on every call.
                this.ChordVector = this.EndPoint - this.StartPoint;
                this.ChordVector.Unitize();
                this.ChordLine = new Line(this.StartPoint, this.EndPoint);
                this.CurrentOffset = 0.0;
                this.Offsets.Insert(0, this.CurrentOffset);
                // When every flag is true, Offsets and BasePoints end up the same length, so the
                // last step meets the chord ray from StartPoint.
                this.BasePoints.Add(this.StartPoint);
                this.Directions.Add(this.ChordVector);
                if (this.ApplyCurvature)
                {
                    // FlipAlternateSigns keeps slot 0 and negates every later entry, so the search
                    // variable keeps its sign.
                    this.Offsets = this.FlipAlternateSigns(this.Offsets);
                }
                this.BuildSailCurve();
            }
            public bool BuildSailCurve()
            {
                // Raises CurrentOffset in steps that shrink as the error drops, until the signed
                // end error is at most 0.1 or the pass cap is hit.
                int passes = 0;
                this.CurrentOffset = 0.0;
                this.MeasureError(this.CurrentOffset, false);
                // The result of the call above is discarded. Starting the error at 100 makes the
                // loop body run at least once.
                double error = 100.0;
                // Any negative error ends the loop at once, because the exit test is only error ≤
                // 0.1. A negative error means the chain ends short of EndPoint in X.
                while (error > 0.1)
                {
                    this.StatusText = StringTable.GetCachedString505() + this.CurrentOffset.ToString() + StringTable.GetCachedString280();
                    error = this.MeasureError(this.CurrentOffset, false);
                    this.StatusText = string.Concat(new string[]
                    {
                        this.StatusText,
                        StringTable.GetCachedString506(),
                        error.ToString(),
                        StringTable.GetCachedString280()
                    });
                    // Step sizes: above 100 adds 0.1, above 10 adds 0.01, above 5 adds 0.005,
                    // above 1 adds 0.001, and above 0.2 adds 0.0005. An error between 0.1 and 0.2
                    // matches no branch, so the offset and the error stay the same until the pass
                    // cap ends the loop.
                    if (error > 100.0)
                    {
                        this.CurrentOffset += 0.1;
                    }
                    else if (error > 10.0)
                    {
                        this.CurrentOffset += 0.01;
                    }
                    else if (error > 5.0)
                    {
                        this.CurrentOffset += 0.005;
                    }
                    else if (error > 1.0)
                    {
                        this.CurrentOffset += 0.001;
                    }
                    else if (error > 0.2)
                    {
                        this.CurrentOffset += 0.0005;
                    }
                    passes++;
                    // The cap limits the search to about 100,001 MeasureError calls. Whatever
                    // CurrentOffset has reached by then is used.
                    if (passes > 100000)
                    {
                        break;
                    }
                }
                // Only this call has addNewPoints set, so CurvePoints gets exactly one point per
                // Offsets entry.
                error = this.MeasureError(this.CurrentOffset, true);
                // The computed end point is replaced by EndPoint itself, so the interpolated curve
                // runs exactly from StartPoint to EndPoint whatever error is left.
                this.CurvePoints[this.CurvePoints.Count - 1] = this.EndPoint;
                this.CurvePoints.Insert(0, this.StartPoint);
                this.ResultCurve = Curve.CreateInterpolatedCurve(this.CurvePoints, 5, CurveKnotStyle.Chord);
                // TrimmedPoints holds only the interior chain points: the start and end added just
                // above are removed.
                this.TrimmedPoints = new List<Point3d>(this.CurvePoints);
                this.TrimmedPoints.RemoveAt(0);
                this.TrimmedPoints.RemoveAt(this.TrimmedPoints.Count - 1);
                return true;
            }
            /// <summary>
            /// Walks the chain once for a given starting rotation and returns the signed distance
            /// from its last point to EndPoint. The sign is positive when that point lies at or
            /// beyond EndPoint in X.
            /// </summary>
            public double MeasureError(double startRotation, bool addNewPoints)
            {
                // Only slot 0 changes between calls. The other slots keep the angles fixed in the
                // constructor.
                this.Offsets[0] = startRotation;
                Vector3d vector3d = new Vector3d(this.ChordVector);
                this.CurrentVector = vector3d;
                Point3d point3d = new Point3d(0.0, 0.0, 0.0);
                Point3d point3d2 = new Point3d(0.0, 0.0, 0.0);
                for (int i = 0; i < this.Offsets.Count; i++)
                {
                    // The rotation accumulates because the vector is never reset. For example,
                    // offsets of 2° and then 3° give a first ray at 2° and a second at 5° from the
                    // chord, both measured about +Z.
                    vector3d.Rotate(this.DegreesToRadians(this.Offsets[i]), this.UpVector);
                    if (i == 0)
                    {
                        // The first ray starts at StartPoint. Each later ray starts at the point
                        // found in the step before it.
                        point3d2 = this.IntersectRays(this.StartPoint, vector3d, this.BasePoints[i], this.Directions[i]);
                        this.CurrentPoint = point3d2;
                        this.ComputedPoints.Add(this.CurrentPoint);
                        if (addNewPoints)
                        {
                            this.CurvePoints.Add(this.CurrentPoint);
                        }
                    }
                    else
                    {
                        point3d2 = this.IntersectRays(point3d, vector3d, this.BasePoints[i], this.Directions[i]);
                        this.CurrentPoint = point3d2;
                        this.ComputedPoints.Add(this.CurrentPoint);
                        if (addNewPoints)
                        {
                            this.CurvePoints.Add(this.CurrentPoint);
                        }
                    }
                    point3d = point3d2;
                }
                // This is the last point of the current pass, because ComputedPoints only grows
                // and this pass added its points last.
                Point3d lastPoint = this.ComputedPoints[this.ComputedPoints.Count - 1];
                this.LastPoint = lastPoint;
                int sign = 1;
                if (lastPoint.X - this.EndPoint.X >= 0.0)
                {
                    sign = 1;
                }
                else
                {
                    sign = -1;
                }
                // Example: a last point at X 105 with EndPoint at X 100 and a distance of 5.4
                // returns +5.4. BuildSailCurve then steps by 0.005.
                return (double)sign * lastPoint.DistanceTo(this.EndPoint);
            }
            /// <summary>
            /// Builds a line from each point that spans 100 times its vector backwards. It records
            /// both lines and returns the hit point on the first line. If Intersection.LineLine
            /// reports no intersection, it returns the origin.
            /// </summary>
            public Point3d IntersectRays(Point3d inPointA, Vector3d inVectorA, Point3d inPointB, Vector3d inVectorB)
            {
                Line line = new Line(inPointA, inVectorA * -100.0);
                Line line2 = new Line(inPointB, inVectorB * -100.0);
                this.FirstRay = line;
                this.SecondRay = line2;
                this.FirstRays.Add(this.FirstRay);
                this.SecondRays.Add(this.SecondRay);
                double num;
                double num2;
                if (!Intersection.LineLine(line, line2, out num, out num2))
                {
                    return new Point3d(0.0, 0.0, 0.0);
                }
                Point3d result = line.PointAt(num);
                // The point on the second line is computed and not used, so the result depends on
                // the first line only.
                line2.PointAt(num2);
                return result;
            }
            /// <summary>
            /// Converts each angle from degrees to radians in a new list. 180 becomes π.
            /// </summary>
            public List<double> ListToRadians(List<double> listToConvert)
            {
                List<double> list = new List<double>();
                for (int i = 0; i < listToConvert.Count; i++)
                {
                    list.Add(listToConvert[i] * Math.PI / 180.0);
                }
                return list;
            }
            /// <summary>
            /// Copies the list, keeping index 0 and negating every other index. For example, [0, 5,
            /// -3] becomes [0, -5, 3].
            /// </summary>
            public List<double> FlipAlternateSigns(List<double> listToConvert)
            {
                List<double> list = new List<double>();
                for (int i = 0; i < listToConvert.Count; i++)
                {
                    if (i != 0)
                    {
                        list.Add(listToConvert[i] * -1.0);
                    }
                    else
                    {
                        list.Add(listToConvert[i]);
                    }
                }
                return list;
            }
            /// <summary>
            /// Degrees to radians; for example, 90 gives π/2.
            /// </summary>
            public double DegreesToRadians(double inAngle)
            {
                return inAngle * Math.PI / 180.0;
            }
            /// <summary>
            /// Puts StartPoint at the front of the point list and EndPoint at the back, then takes
            /// the turn angle at each interior point and adds it to the Offsets entry with the same
            /// index.
            /// </summary>
            public void AddEndpointsAndAngles(List<Point3d> inPoints)
            {
                inPoints.Insert(0, this.StartPoint);
                inPoints.Add(this.EndPoint);
                new Point3d(0.0, 0.0, 0.0);
                new Vector3d(0.0, 0.0, 0.0);
                Vector3d vector3d = new Vector3d(0.0, 0.0, 0.0);
                double num = 0.0;
                for (int i = 0; i < inPoints.Count; i++)
                {
                    if (i > 1)
                    {
                        Vector3d vector3d2 = inPoints[i - 1] - inPoints[i - 2];
                        vector3d = inPoints[i] - inPoints[i - 1];
                        // The angle between the incoming and outgoing segments is measured around
                        // UpVector, then converted to degrees.
                        num = Vector3d.VectorAngle(vector3d2, vector3d, this.UpVector);
                        num = num * 180.0 / Math.PI;
                        // Mapping: 0° stores 180; 30° stores 210; 200° becomes -20 and is stored
                        // as 160.
                        if (num > 180.0)
                        {
                            num -= 180.0;
                            num *= -1.0;
                        }
                        num += 180.0;
                        this.CurvatureAngles.Add(num);
                    }
                }
                // Needs at least as many curvature angles as offsets. A list of n points before
                // the insert gives n angles.
                for (int j = 0; j < this.Offsets.Count; j++)
                {
                    this.Offsets[j] += this.CurvatureAngles[j];
                }
            }
        }
        /// <summary>
        /// Static helpers shared by the solver and both builders: flag filtering, the unit normal
        /// or tangent at the closest curve point, and curve-ray intersection.
        /// </summary>
        public static class GeometryHelpers
        {
            /// <summary>
            /// Keeps the items of inItems whose matching flag is true. Extra items or flags
            /// beyond the shorter list are dropped.
            /// </summary>
            public static List<T0> FilterByFlags<T0>(List<bool> inFlags, List<T0> inItems)
            {
                List<T0> list = new List<T0>();
                // Zip pairs flags and items by index up to the shorter list. The where clause
                // keeps only the pairs whose flag is true.
                foreach (Tuple<bool, T0> tuple in from Pattern in inFlags.Zip(inItems,
delegate(bool localA, T0 localB)             {
                    return Tuple.Create<bool, T0>(localA, localB);
                })
                                                  where Pattern.Item1
                                                  select Pattern)
                {
                    bool item = tuple.Item1;
                    T0 item2 = tuple.Item2;
                    list.Add(item2);
                }
                return list;
            }
            /// <summary>
            /// Finds the unit tangent at the closest curve point and turns it -90° about +Z. A
            /// tangent of (1,0,0) gives (0,-1,0).
            /// </summary>
            public static Vector3d ClosestNormal(Curve inCurve, Point3d inPoint)
            {
                Vector3d vector3d = new Vector3d(0.0, 0.0, 1.0);
                double t = 0.0;
                inCurve.ClosestPoint(inPoint, out t);
                Vector3d vector3d2 = inCurve.TangentAt(t);
                vector3d2.Unitize();
                vector3d2.Rotate(-Math.PI / 2.0, vector3d);
                return vector3d2;
            }
            /// <summary>
            /// Same closest-point lookup as ClosestNormal, but returns the unit tangent without
            /// turning it.
            /// </summary>
            public static Vector3d ClosestTangent(Curve inCurve, Point3d inPoint)
            {
                Vector3d vector3d = new Vector3d(0.0, 0.0, 1.0);
                double t = 0.0;
                inCurve.ClosestPoint(inPoint, out t);
                Vector3d vector3d2 = inCurve.TangentAt(t);
                vector3d2.Unitize();
                return vector3d2;
            }
            /// <summary>
            /// Intersects the curve with a line from inPoint along inVector times sense, with
            /// tolerance 20, and returns the first hit.
            /// </summary>
            public static Point3d IntersectCurveAlong(Curve inCurve, Point3d inPoint, Vector3d inVector, int sense)
            {
                inVector *= (double)sense;
                Point3d origin;
                Vector3d vector3d = inVector;
                Line line = new Line(inPoint, vector3d);
                CurveIntersections curveIntersections = Intersection.CurveLine(inCurve, line, 20.0, 20.0);
                if (curveIntersections != null)
                {
                    origin = curveIntersections[0].PointA;
                }
                else
                {
                    // When there is no intersection result, a far-off fixed point is returned
                    // instead of throwing, so later code receives a point either way.
                    origin = new Point3d(-100000.0, -100000.0, -100000.0);
                }
                return origin;
            }
            /// <summary>
            /// Applies IntersectCurveAlong with sense +1 to each point and the direction at the
            /// same index. inVectors must be at least as long as inPoints.
            /// </summary>
            public static List<Point3d> IntersectCurveAlongAll(Curve inCurve, List<Point3d> inPoints, List<Vector3d> inVectors)
            {
                List<Point3d> list = new List<Point3d>();
                for (int i = 0; i < inPoints.Count; i++)
                {
                    Point3d item = SailComponent2.GeometryHelpers.IntersectCurveAlong(inCurve, inPoints[i], inVectors[i], 1);
                    list.Add(item);
                }
                return list;
            }
        }
        /// <summary>
        /// A position paired with a direction, used to describe one anchor ray.
        /// </summary>
        public struct AnchorFrame
        {
            public Point3d Position;
            public Vector3d Direction;
        }

        /// <summary>
        /// Computes the tip and foot points and a seven-point interpolated curve from the layout
        /// inputs. TryBuild must run before the points and curve are read.
        /// </summary>
        public class SailLayout
        {
            public Point3d BasePoint;
            public double LuffLength;
            public double ClewHeight;
            public double BoomHeight;
            public double FootLength;
            public double FootAngle;
            public double BoomLength;
            /// <summary>
            /// The caller's list is kept by reference. BuildLuffCurve rescales it in place, so the
            /// list read in ReadLayout is changed too.
            /// </summary>
            private List<double> luffOffsets;
            public Point3d FootPoint;
            public Point3d TopPoint;
            public Point3d LuffTip;
            public Point3d CircleCenter;
            public List<Point3d> CurvePoints;
            public Curve CurveResult;
            /// <summary>
            /// Stores the values as given, with no checks. Points and curves are computed only when
            /// TryBuild runs.
            /// </summary>
            public SailLayout(in Point3d inBasePoint, in double inLuffLength, in double inClewHeight, in double inBoomHeight, in double inFootLength, in double inFootAngle, in List<double> inLuffOffsets, in double inBoomLength)
            {
                this.BasePoint = inBasePoint;
                this.LuffLength = inLuffLength;
                this.ClewHeight = inClewHeight;
                this.BoomHeight = inBoomHeight;
                this.FootLength = inFootLength;
                this.FootAngle = inFootAngle;
                this.BoomLength = inBoomLength;
                this.luffOffsets = inLuffOffsets;
            }
            /// <summary>
            /// Clears the previous results, then runs ComputeLayout before BuildLuffCurve, since
            /// the curve needs LuffTip. Any exception, such as a short offsets list, returns false
            /// and leaves the cleared defaults in place.
            /// </summary>
            public bool TryBuild()
            {
                this.FootPoint = default(Point3d);
                this.LuffTip = default(Point3d);
                this.CurvePoints = new List<Point3d>();
                this.CurveResult = null;
                bool result;
                try
                {
                    this.ComputeLayout();
                    this.BuildLuffCurve();
                    result = true;
                }
                catch
                {
                    result = false;
                }
                return result;
            }
            /// <summary>
            /// Spaces five points along X between LuffTip and BasePoint, each pushed to -Y by a
            /// scaled offset. It then interpolates a degree-5 curve through tip, the five points
            /// and base.
            /// </summary>
            private void BuildLuffCurve()
            {
                double num = this.BasePoint.DistanceTo(this.LuffTip) / 6.0;
                // The third entry is the scale and stays raw. Every other entry becomes a
                // percentage of it. For example, [50,80,40,100,60] becomes [20,32,40,40,24].
                double num2 = this.luffOffsets[2];
                for (int i = 0; i < this.luffOffsets.Count; i++)
                {
                    if (i != 2)
                    {
                        this.luffOffsets[i] = num2 * this.luffOffsets[i] / 100.0;
                    }
                }
                this.CurvePoints.Add(this.LuffTip);
                // Only the first five offsets are used. With BasePoint at the origin and
                // LuffLength 600, the step is 100, so the points sit at X 500, 400, 300, 200 and
                // 100.
                for (int j = 1; j < 6; j++)
                {
                    double num3 = num * (double)j;
                    Vector3d vector3d = new Vector3d(0.0, -this.luffOffsets[j - 1], 0.0);
                    Point3d item = this.BasePoint + new Point3d(this.BasePoint.DistanceTo(this.LuffTip) - num3, 0.0, 0.0) + vector3d;
                    this.CurvePoints.Add(item);
                }
                this.CurvePoints.Add(this.BasePoint);
                this.CurveResult = Curve.CreateInterpolatedCurve(this.CurvePoints, 5, CurveKnotStyle.Chord);
            }
            /// <summary>
            /// LuffTip is set to (LuffLength,0,0) in absolute coordinates, not relative to
            /// BasePoint. FootPoint is BasePoint plus a unit X vector turned by FootAngle about +Z
            /// and scaled by FootLength.
            /// </summary>
            public void ComputeLayout()
            {
                this.LuffTip.X = this.LuffLength;
                this.LuffTip.Y = 0.0;
                this.LuffTip.Z = 0.0;
                Vector3d vector3d = new Vector3d(1.0, 0.0, 0.0);
                // Example: FootAngle 90 and FootLength 200 put FootPoint at BasePoint + (0,200,0).
                vector3d.Rotate(this.FootAngle * Math.PI / 180.0, new Vector3d(0.0, 0.0, 1.0));
                vector3d *= this.FootLength;
                this.FootPoint = this.BasePoint + vector3d;
            }
        }
        /// <summary>
        /// Turns the anchor inputs into an ordered list of anchor rays: clew, each nonzero luff,
        /// boom, then base. Build writes the rays and the per-slot include flags both to the
        /// component outputs and to public lists that SailCurveBuilder and WriteOutputs read.
        /// </summary>
        public class SailPointBuilder
        {
            public IGH_DataAccess DataAccess;
            private SailComponent2.SailLayout layout;
            private double baseOffset;
            private double clewPercentage;
            private double clewAngle;
            private double boomOffset;
            private double boomAngle;
            private double remainingLuff;
            private List<double> luffAngles;
            private List<double> luffPercentages;
            private bool inputsValid;
            private Point3d basePosition;
            private Point3d boomPosition;
            private Point3d clewPosition;
            private Vector3d baseDirection;
            private Vector3d boomDirection;
            private Vector3d clewDirection;
            public List<Point3d> OutputPoints;
            public List<Vector3d> OutputDirections;
            public List<SailComponent2.AnchorFrame> Anchors;
            /// <summary>
            /// Has one entry per input slot, including luff percentages that are zero. Anchors
            /// skips those, so the flags are used to filter per-slot input lists rather than to
            /// index Anchors.
            /// </summary>
            public List<bool> IncludeFlags;
            public SailComponent2.AnchorFrame BaseAnchor;
            public SailComponent2.AnchorFrame BoomAnchor;
            public SailComponent2.AnchorFrame ClewAnchor;
            /// <summary>
            /// ReadInputs runs before layout is assigned, which works because it only touches the
            /// data access.
            /// </summary>
            public SailPointBuilder(IGH_DataAccess DA, SailComponent2.SailLayout inLayout)
            {
                this.DataAccess = DA;
                this.luffAngles = new List<double>();
                this.luffPercentages = new List<double>();
                this.inputsValid = this.ReadInputs();
                this.layout = inLayout;
            }
            /// <summary>
            /// Index 8 is read by position and the rest by name. Failed reads are ignored and leave
            /// zeros or empty lists, which later switch the matching flags off. Only an exception
            /// returns false.
            /// </summary>
            public bool ReadInputs()
            {
                try
                {
                    this.DataAccess.GetData<double>(8, ref this.baseOffset);
                    this.DataAccess.GetData<double>(StringTable.GetCachedString060(), ref this.clewPercentage);
                    this.DataAccess.GetData<double>(StringTable.GetCachedString062(), ref this.clewAngle);
                    this.DataAccess.GetData<double>(StringTable.GetCachedString064(), ref this.boomOffset);
                    this.DataAccess.GetData<double>(StringTable.GetCachedString066(), ref this.boomAngle);
                    this.DataAccess.GetDataList<double>(StringTable.GetCachedString068(), this.luffPercentages);
                    this.DataAccess.GetDataList<double>(StringTable.GetCachedString070(), this.luffAngles);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Sets the base anchor at BasePoint + baseOffset along X, pointing by a unit vector
            /// toward FootPoint.
            /// </summary>
            private bool ComputeBaseAnchor()
            {
                this.basePosition = this.layout.BasePoint + new Point3d(this.baseOffset, 0.0, 0.0);
                this.baseDirection = this.layout.FootPoint - this.basePosition;
                this.baseDirection.Unitize();
                this.BaseAnchor = default(SailComponent2.AnchorFrame);
                this.BaseAnchor.Position = this.basePosition;
                this.BaseAnchor.Direction = this.baseDirection;
                return true;
            }
            private bool ComputeBoomAnchor()
            {
                this.boomPosition = this.layout.BasePoint + new Point3d(this.boomOffset, 0.0, 0.0);
                // Stored for ComputeClewAnchor, so this method must run before it.
                this.remainingLuff = this.layout.LuffLength - this.boomOffset;
                this.boomDirection = new Vector3d(1.0, 0.0, 0.0);
                this.boomDirection.Rotate(this.boomAngle * Math.PI / 180.0, new Vector3d(0.0, 0.0, 1.0));
                this.BoomAnchor = default(SailComponent2.AnchorFrame);
                this.BoomAnchor.Position = this.boomPosition;
                this.BoomAnchor.Direction = this.boomDirection;
                return true;
            }
            /// <summary>
            /// Places the clew a percentage of the remaining luff back from LuffTip along -X, with
            /// its direction turned from +X by clewAngle.
            /// </summary>
            private bool ComputeClewAnchor()
            {
                // Example: LuffLength 600 and boomOffset 100 leave 500. A clewPercentage of 20
                // moves the clew 100 back from the tip.
                double num = this.remainingLuff * this.clewPercentage / 100.0;
                this.clewPosition = this.layout.LuffTip + new Point3d(-num, 0.0, 0.0);
                this.clewDirection = new Vector3d(1.0, 0.0, 0.0);
                this.clewDirection.Rotate(this.clewAngle * Math.PI / 180.0, new Vector3d(0.0, 0.0, 1.0));
                this.ClewAnchor = default(SailComponent2.AnchorFrame);
                this.ClewAnchor.Position = this.clewPosition;
                this.ClewAnchor.Direction = this.clewDirection;
                return true;
            }
            /// <summary>
            /// Places a luff anchor a percentage of the clew-to-boom distance back from the clew
            /// along -X. Both of those positions must already be computed.
            /// </summary>
            private SailComponent2.AnchorFrame CreateLuffAnchor(double inluffPercentage, double inluffAngle)
            {
                // Example: clew at X 500 and boom at X 100 are 400 apart. 25% places the anchor at
                // X 400.
                double num = this.clewPosition.DistanceTo(this.boomPosition) * (inluffPercentage / 100.0);
                Point3d point3d = this.clewPosition + new Point3d(-num, 0.0, 0.0);
                Vector3d vector3d = new Vector3d(1.0, 0.0, 0.0);
                vector3d.Rotate(inluffAngle * Math.PI / 180.0, new Vector3d(0.0, 0.0, 1.0));
                return new SailComponent2.AnchorFrame
                {
                    Position = point3d,
                    Direction = vector3d
                };
            }
            /// <summary>
            /// Computes boom, clew and base in that order, then lists the anchors and writes
            /// points, directions and flags to their outputs.
            /// </summary>
            public bool Build()
            {
                this.ComputeBoomAnchor();
                this.ComputeClewAnchor();
                this.ComputeBaseAnchor();
                this.Anchors = new List<SailComponent2.AnchorFrame>();
                this.Anchors.Add(this.ClewAnchor);
                // luffAngles is read at the same index as each nonzero percentage, so it needs at
                // least as many entries.
                for (int i = 0; i < this.luffPercentages.Count; i++)
                {
                    if (this.luffPercentages[i] != 0.0)
                    {
                        SailComponent2.AnchorFrame item = this.CreateLuffAnchor(this.luffPercentages[i], this.luffAngles[i]);
                        this.Anchors.Add(item);
                    }
                }
                this.Anchors.Add(this.BoomAnchor);
                this.Anchors.Add(this.BaseAnchor);
                this.CollectAnchors();
                this.BuildFlags();
                this.DataAccess.SetDataList(StringTable.GetCachedString105(), this.OutputPoints);
                this.DataAccess.SetDataList(StringTable.GetCachedString107(), this.OutputDirections);
                this.DataAccess.SetDataList(StringTable.GetCachedString109(), this.IncludeFlags);
                return true;
            }
            private bool CollectAnchors()
            {
                this.OutputPoints = new List<Point3d>();
                this.OutputDirections = new List<Vector3d>();
                for (int i = 0; i < this.Anchors.Count; i++)
                {
                    this.OutputPoints.Add(this.Anchors[i].Position);
                    this.OutputDirections.Add(this.Anchors[i].Direction);
                }
                return true;
            }
            /// <summary>
            /// An entry is true when the value that controls that slot is nonzero. The clew, boom
            /// and base anchors are still in Anchors when their flag is false.
            /// </summary>
            public bool BuildFlags()
            {
                this.IncludeFlags = new List<bool>();
                this.IncludeFlags.Add(!(this.clewPercentage == 0.0));
                for (int i = 0; i < this.luffPercentages.Count; i++)
                {
                    this.IncludeFlags.Add(!(this.luffPercentages[i] == 0.0));
                }
                this.IncludeFlags.Add(!(this.boomOffset == 0.0));
                this.IncludeFlags.Add(!(this.baseOffset == 0.0));
                return true;
            }
        }
        /// <summary>
        /// Builds the main curve, offset curve, profile points, top point, clew point and area from
        /// the layout curve and the anchor rays. Its methods share state through fields and must be
        /// called in the SolveInstance order.
        /// </summary>
        public class SailCurveBuilder
        {
            private IGH_DataAccess dataAccess;
            private SailComponent2.SailLayout layout;
            private SailComponent2.SailPointBuilder pointBuilder;
            private List<double> depths = new List<double>();
            private List<double> filteredDepths = new List<double>();
            private List<double> offsets = new List<double>();
            private List<double> filteredOffsets = new List<double>();
            private double verticalOffset;
            private double startOffset;
            private double endOffset;
            private double clewAngle;
            private double clewDistance;
            private Point3d shift;
            /// <summary>
            /// Holds LuffTip, then one point per anchor, then BasePoint. Later steps match offsets
            /// to it by index.
            /// </summary>
            public List<Point3d> LuffPoints = new List<Point3d>();
            public List<Point3d> AnchorPoints = new List<Point3d>();
            public Curve MainCurve;
            public Curve OffsetCurve;
            /// <summary>
            /// Filled by BuildOffsetCurve, with one point per filtered offset including the start
            /// and end values.
            /// </summary>
            public List<Point3d> AdjustedPoints = new List<Point3d>();
            public List<Point3d> ResultPoints = new List<Point3d>();
            public List<Point3d> ShiftedPoints = new List<Point3d>();
            public List<Point3d> ShiftedAnchors = new List<Point3d>();
            public Curve ProfileCurve;
            public Curve AuxiliaryCurve;
            public Point3d CurvePoint;
            public Point3d TopPoint;
            public Point3d ClewPoint;
            public SailCurveBuilder(IGH_DataAccess DA, SailComponent2.SailLayout inLayout, SailComponent2.SailPointBuilder inPointBuilder)
            {
                this.dataAccess = DA;
                this.layout = inLayout;
                this.pointBuilder = inPointBuilder;
                // A fixed translation of -LuffLength/2.4 in Y that is applied to the profile
                // outputs. For LuffLength 600 it is -250.
                this.shift = new Point3d(0.0, -this.layout.LuffLength / 2.4, 0.0);
                this.ReadInputs();
            }
            /// <summary>
            /// Stops at the first missing input, leaving that value and every one after it at its
            /// default. The return value is not checked.
            /// </summary>
            private bool ReadInputs()
            {
                this.depths = new List<double>();
                if (!this.dataAccess.GetDataList<double>(StringTable.GetCachedString072(), this.depths))
                {
                    return false;
                }
                if (!this.dataAccess.GetDataList<double>(StringTable.GetCachedString074(), this.offsets))
                {
                    return false;
                }
                if (!this.dataAccess.GetData<double>(StringTable.GetCachedString076(), ref this.verticalOffset))
                {
                    return false;
                }
                if (!this.dataAccess.GetData<double>(StringTable.GetCachedString078(), ref this.startOffset))
                {
                    return false;
                }
                if (!this.dataAccess.GetData<double>(StringTable.GetCachedString080(), ref this.endOffset))
                {
                    return false;
                }
                return true;
            }
            private bool BuildLuffPoints()
            {
                // Depths are filtered by the per-slot flags and then indexed per anchor. The
                // filtered list needs at least as many entries as OutputPoints, or the loop
                // throws.
                this.filteredDepths = SailComponent2.GeometryHelpers.FilterByFlags<double>(this.pointBuilder.IncludeFlags, this.depths);
                this.LuffPoints.Add(this.layout.LuffTip);
                for (int i = 0; i < this.pointBuilder.OutputPoints.Count; i++)
                {
                    // Each anchor ray is cut against the layout curve, with sense -1 reversing the
                    // direction.
                    Point3d point3d = SailComponent2.GeometryHelpers.IntersectCurveAlong(this.layout.CurveResult, this.pointBuilder.OutputPoints[i], this.pointBuilder.OutputDirections[i], -1);
                    this.AnchorPoints.Add(point3d);
                    Vector3d vector3d = SailComponent2.GeometryHelpers.ClosestNormal(this.layout.CurveResult, point3d);
                    vector3d.Unitize();
                    // The hit is moved opposite the curve normal by the depth. A depth of 10 at a
                    // normal of (0,-1,0) moves the point 10 in +Y.
                    Vector3d vector3d2 = vector3d * -this.filteredDepths[i];
                    Point3d item = point3d + vector3d2;
                    this.LuffPoints.Add(item);
                }
                this.LuffPoints.Add(this.layout.BasePoint);
                return true;
            }
            /// <summary>
            /// Any exception while building points or the curve, such as too few depths, is caught
            /// and returns false. SolveInstance then stops the solve.
            /// </summary>
            public bool TryBuildCurve()
            {
                bool result = false;
                try
                {
                    this.BuildLuffPoints();
                    this.MainCurve = Curve.CreateInterpolatedCurve(this.LuffPoints, 5, CurveKnotStyle.Chord);
                    this.dataAccess.SetData(StringTable.GetCachedString111(), this.MainCurve);
                    this.dataAccess.SetDataList(StringTable.GetCachedString115(), this.AnchorPoints);
                    this.dataAccess.SetDataList(StringTable.GetCachedString117(), this.LuffPoints);
                    result = true;
                }
                catch
                {
                    result = false;
                }
                return result;
            }
            /// <summary>
            /// Finds the point on the main curve at the clew height, then cuts a +Y line from the
            /// boom base point against a circle of radius boomLength centred there. The second
            /// intersection point becomes TopPoint. Both points are also written to the shared
            /// layout.
            /// </summary>
            public Point3d SolveTopPoint()
            {
                double clewHeight = 0.0;
                double boomHeight = 0.0;
                double boomLength = 0.0;
                this.dataAccess.GetData<double>(StringTable.GetCachedString043(), ref clewHeight);
                this.dataAccess.GetData<double>(StringTable.GetCachedString040(), ref boomHeight);
                this.dataAccess.GetData<double>(StringTable.GetCachedString055(), ref boomLength);
                // Heights are measured along X from BasePoint, matching how LuffTip lies on the X
                // axis.
                Point3d boomBasePoint = this.layout.BasePoint + new Point3d(boomHeight, 0.0, 0.0);
                this.CurvePoint = this.FindCurvePoint(clewHeight);
                Circle circle = new Circle(this.CurvePoint, boomLength);
                double t1;
                Point3d pointA;
                double t2;
                Point3d pointB;
                // The returned intersection count is ignored, and pointB is used whatever that
                // count is.
                Intersection.LineCircle(new Line(boomBasePoint, new Vector3d(0.0, 100000000.0, 0.0)), circle, out t1, out pointA, out t2, out pointB);
                this.TopPoint = pointB;
                this.layout.TopPoint = this.TopPoint;
                this.layout.CircleCenter = this.CurvePoint;
                this.dataAccess.SetData(StringTable.GetCachedString090(), this.TopPoint);
                this.dataAccess.SetData(StringTable.GetCachedString096(), this.CurvePoint);
                return this.TopPoint;
            }
            /// <summary>
            /// Cuts the main curve with a -Y line through BasePoint + inHeight along X. It also
            /// stores the hit in CurvePoint.
            /// </summary>
            private Point3d FindCurvePoint(double inHeight)
            {
                Point3d point3d = this.layout.BasePoint + new Point3d(inHeight, 0.0, 0.0);
                this.CurvePoint = SailComponent2.GeometryHelpers.IntersectCurveAlong(this.MainCurve, point3d, new Vector3d(0.0, -1.0, 0.0), 1);
                return this.CurvePoint;
            }
            /// <summary>
            /// Moves each LuffPoint along the main-curve normal by its offset minus verticalOffset,
            /// then interpolates a degree-3 curve and cuts each anchor ray against it.
            /// </summary>
            public bool BuildOffsetCurve()
            {
                this.filteredOffsets = SailComponent2.GeometryHelpers.FilterByFlags<double>(this.pointBuilder.IncludeFlags, this.offsets);
                // The start and end values go around the filtered offsets so that the indices
                // match LuffPoints: tip, the anchors, then base.
                this.filteredOffsets.Insert(0, this.startOffset);
                this.filteredOffsets.Add(this.endOffset);
                List<Point3d> list = new List<Point3d>(this.pointBuilder.OutputPoints);
                list.Insert(0, this.layout.LuffTip);
                list.Add(this.layout.BasePoint);
                for (int i = 0; i < this.filteredOffsets.Count; i++)
                {
                    // Example: an offset of 30 with a verticalOffset of 10 moves the point 20
                    // along the normal.
                    double num = this.filteredOffsets[i] - this.verticalOffset;
                    Point3d point3d = this.LuffPoints[i];
                    Vector3d vector3d = SailComponent2.GeometryHelpers.ClosestNormal(this.MainCurve, point3d);
                    vector3d.Unitize();
                    vector3d *= num;
                    Point3d item = point3d + vector3d;
                    this.AdjustedPoints.Add(item);
                }
                this.OffsetCurve = Curve.CreateInterpolatedCurve(this.AdjustedPoints, 3, CurveKnotStyle.Chord);
                // Uses sense +1, unlike BuildLuffPoints, which cut the layout curve with sense -1.
                this.ResultPoints = SailComponent2.GeometryHelpers.IntersectCurveAlongAll(this.OffsetCurve, this.pointBuilder.OutputPoints, this.pointBuilder.OutputDirections);
                this.dataAccess.SetData(StringTable.GetCachedString113(), this.OffsetCurve);
                this.dataAccess.SetDataList(StringTable.GetCachedString119(), this.AdjustedPoints);
                this.dataAccess.SetDataList(StringTable.GetCachedString121(), this.ResultPoints);
                return true;
            }
            /// <summary>
            /// Closes a region from the main curve, a line joining the two curves' starts, the
            /// offset curve and a line joining their ends. It then trims a WorldXY plane to that
            /// loop and reports the area divided by 1,000,000.
            /// </summary>
            public void ComputeArea()
            {
                double num = 0.0;
                LineCurve t = new LineCurve(this.MainCurve.PointAtStart, this.OffsetCurve.PointAtStart);
                LineCurve t2 = new LineCurve(this.MainCurve.PointAtEnd, this.OffsetCurve.PointAtEnd);
                List<Curve> list = new List<Curve>
                {
                    this.MainCurve,
                    t,
                    this.OffsetCurve,
                    t2
                };
                // The four pieces must join into one closed loop for CreateTrimmedPlane to return
                // a Brep.
                Curve[] list2 = Curve.JoinCurves(list);
                Brep brep = Brep.CreateTrimmedPlane(Plane.WorldXY, list2);
                // Example: 2,500,000 square units is reported as 2.5.
                num = brep.GetArea() / 1000000.0;
                this.dataAccess.SetData(StringTable.GetCachedString142(), num);
            }
            /// <summary>
            /// Moves each point by the curve normal times (offset − inVerticalAdd). It loops over
            /// inOffset, so inAllPoints must be at least as long.
            /// </summary>
            public List<Point3d> OffsetPointsAlongCurve(List<Point3d> inAllPoints, Curve inCurve, List<double> inOffset, double inVerticalAdd)
            {
                List<Point3d> list = new List<Point3d>();
                for (int i = 0; i < inOffset.Count; i++)
                {
                    double num = inOffset[i] - inVerticalAdd;
                    Point3d point3d = inAllPoints[i];
                    Vector3d vector3d = SailComponent2.GeometryHelpers.ClosestNormal(inCurve, point3d);
                    vector3d.Unitize();
                    vector3d *= num;
                    Point3d item = point3d + vector3d;
                    list.Add(item);
                }
                return list;
            }
            /// <summary>
            /// Builds the shifted profile points and the shifted luff points and writes both lists.
            /// </summary>
            public bool ComputeProfileOutputs()
            {
                this.BuildProfileCurve();
                this.ComputeClearancePoints();
                this.dataAccess.SetDataList(StringTable.GetCachedString123(), this.ShiftedPoints);
                this.dataAccess.SetDataList(StringTable.GetCachedString125(), this.ShiftedAnchors);
                return true;
            }
            public bool BuildProfileCurve()
            {
                // Needs filteredOffsets from BuildOffsetCurve, and uses no vertical subtraction.
                this.ShiftedPoints = this.OffsetPointsAlongCurve(this.LuffPoints, this.MainCurve, this.filteredOffsets, 0.0);
                this.ProfileCurve = Curve.CreateInterpolatedCurve(this.ShiftedPoints, 5, CurveKnotStyle.Chord);
                // The ray hits get the first and last profile points added at each end, and then
                // every point is moved by shift.
                List<Point3d> list = SailComponent2.GeometryHelpers.IntersectCurveAlongAll(this.ProfileCurve, this.pointBuilder.OutputPoints, this.pointBuilder.OutputDirections);
                list.Insert(0, this.ShiftedPoints[0]);
                list.Add(this.ShiftedPoints[this.ShiftedPoints.Count - 1]);
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] += this.shift;
                }
                this.ShiftedPoints = list;
                return true;
            }
            /// <summary>
            /// Puts each LuffPoint, moved by shift, into ShiftedAnchors.
            /// </summary>
            public bool ComputeClearancePoints()
            {
                bool flag = true;
                Point3d point3d;
                point3d = default(Point3d);
                for (int i = 0; i < this.LuffPoints.Count; i++)
                {
                    if (!flag)
                    {
                        if (this.LuffPoints[i].X < this.CurvePoint[0])
                        {
                            point3d = this.shift + this.CurvePoint;
                            this.ShiftedAnchors.Add(point3d);
                            flag = true;
                        }
                    }
                    point3d = this.LuffPoints[i] + this.shift;
                    this.ShiftedAnchors.Add(point3d);
                }
                return true;
            }
            /// <summary>
            /// Starts at the last adjusted point and steps clewDistance along the direction from
            /// the last LuffPoint to that point, turned by clewAngle about +Z.
            /// </summary>
            public bool ComputeClewPoint()
            {
                this.dataAccess.GetData<double>(StringTable.GetCachedString082(), ref this.clewAngle);
                this.dataAccess.GetData<double>(StringTable.GetCachedString084(), ref this.clewDistance);
                List<Point3d> list = this.AdjustedPoints;
                Vector3d vector3d = new Vector3d(0.0, 0.0, 1.0);
                List<Point3d> list2 = this.LuffPoints;
                double d = this.clewDistance;
                double num = Math.PI * this.clewAngle / 180.0;
                int count = list.Count;
                Point3d point3d = list[count - 1];
                count = list2.Count;
                Point3d point3d2 = list2[count - 1];
                // Points from the last LuffPoint, which is BasePoint, to the last adjusted point.
                Vector3d vector3d2 = point3d - point3d2;
                vector3d2.Unitize();
                // Example: a direction of (0,-1,0) turned by 90° becomes (1,0,0). A distance of 50
                // from (0,-20,0) then puts ClewPoint at (50,-20,0).
                vector3d2.Rotate(num, vector3d);
                Vector3d vector3d3 = vector3d2 * d;
                Point3d point3d3 = point3d + vector3d3;
                this.ClewPoint = point3d3;
                this.dataAccess.SetData(StringTable.GetCachedString131(), this.ClewPoint);
                return true;
            }
        }
    }
}
