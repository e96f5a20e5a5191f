using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using App.Resources;
using UIAndProjectManager;

namespace CurveTools
{
    public class SailComponent: GH_Component
    {
    /// IN-CODE AVAILABLE PARAMETERS
    /// <summary>
    /// Default constructor; defines the name, tooltip, icon, category, and subcategory of the component.
    /// </summary>
    public SailComponent() : base(StringTable.GetCachedString205(), StringTable.GetCachedString205(), StringTable.GetCachedString150(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
    {
    }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        /// Name, Nickname, Description, Access (0 for item, 1 for list)
        pManager.AddPointParameter(StringTable.GetCachedString206(), StringTable.GetCachedString206(), StringTable.GetCachedString207(), GH_ParamAccess.list);
        pManager.AddPointParameter(StringTable.GetCachedString096(), StringTable.GetCachedString096(), StringTable.GetCachedString208(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString209(), StringTable.GetCachedString210(), StringTable.GetCachedString211(), GH_ParamAccess.list);
        pManager.AddPointParameter(StringTable.GetCachedString212(), StringTable.GetCachedString213(), StringTable.GetCachedString214(), GH_ParamAccess.list);
        pManager.AddNumberParameter(StringTable.GetCachedString084(), StringTable.GetCachedString215(), StringTable.GetCachedString216(), GH_ParamAccess.item);
        pManager.AddNumberParameter(StringTable.GetCachedString082(), StringTable.GetCachedString217(), StringTable.GetCachedString218(), GH_ParamAccess.item);
        pManager.AddVectorParameter(StringTable.GetCachedString107(), StringTable.GetCachedString107(), StringTable.GetCachedString219(), GH_ParamAccess.list);
        pManager.AddPointParameter(StringTable.GetCachedString220(), StringTable.GetCachedString220(), StringTable.GetCachedString221(), GH_ParamAccess.list);
        pManager.AddBooleanParameter(StringTable.GetCachedString109(), StringTable.GetCachedString109(), StringTable.GetCachedString222(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString113(), StringTable.GetCachedString113(), StringTable.GetCachedString223(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString224(), StringTable.GetCachedString224(), StringTable.GetCachedString184(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString102(), StringTable.GetCachedString102(), StringTable.GetCachedString225(), GH_ParamAccess.item);
        pManager.AddCurveParameter(StringTable.GetCachedString226(), StringTable.GetCachedString227(), StringTable.GetCachedString228(), GH_ParamAccess.list);
        pManager.AddBooleanParameter(StringTable.GetCachedString229(), StringTable.GetCachedString229(), StringTable.GetCachedString230(), GH_ParamAccess.item);
        pManager.AddGenericParameter(StringTable.GetCachedString231(), StringTable.GetCachedString231(), StringTable.GetCachedString232(), GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        /// Name, Nickname, Description
        pManager.AddCircleParameter(StringTable.GetCachedString233(), StringTable.GetCachedString234(), StringTable.GetCachedString235(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString236(), StringTable.GetCachedString237(), StringTable.GetCachedString238(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString239(), StringTable.GetCachedString240(), StringTable.GetCachedString241(), GH_ParamAccess.item);

        pManager.AddPointParameter(StringTable.GetCachedString131(), StringTable.GetCachedString242(), StringTable.GetCachedString243(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString244(), StringTable.GetCachedString245(), StringTable.GetCachedString246(), GH_ParamAccess.list);
        pManager.AddPointParameter(StringTable.GetCachedString247(), StringTable.GetCachedString248(), StringTable.GetCachedString249(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString250(), StringTable.GetCachedString251(), StringTable.GetCachedString252(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString253(), StringTable.GetCachedString254(), StringTable.GetCachedString255(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString256(), StringTable.GetCachedString257(), StringTable.GetCachedString258(), GH_ParamAccess.item);
        pManager.AddPointParameter(StringTable.GetCachedString259(), StringTable.GetCachedString260(), StringTable.GetCachedString261(), GH_ParamAccess.list);
        pManager.AddCurveParameter(StringTable.GetCachedString262(), StringTable.GetCachedString263(), StringTable.GetCachedString264(), GH_ParamAccess.list);
        pManager.AddPointParameter(StringTable.GetCachedString265(), StringTable.GetCachedString266(), StringTable.GetCachedString267(), GH_ParamAccess.list);
        pManager.AddVectorParameter(StringTable.GetCachedString268(), StringTable.GetCachedString269(), StringTable.GetCachedString270(), GH_ParamAccess.list);
        pManager.AddGenericParameter(StringTable.GetCachedString271(), StringTable.GetCachedString271(), StringTable.GetCachedString272(), GH_ParamAccess.list);
        pManager.AddGenericParameter(StringTable.GetCachedString273(), StringTable.GetCachedString273(), StringTable.GetCachedString274(), GH_ParamAccess.list);

        }

    /// <summary>
    /// This is the method that actually does the work.
    /// Method takes params, assigns to cooresponding values, then assigns new values based on user input.
    /// Then, sets the output params to the corresponding values.
    /// </summary>
    /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
    /// to store data in output parameters.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Sail values such as the boom cutout, seam lists, tangents, rotations and offsets come
        // from the stored sail data, not from the wired inputs.
        SailData JSONData = CurveHelpers.GetSailData(DA);
        // Boom Cutout Calction
        // Create the big list of sleevepoints. 
        List<Point3d> BottomSleevePoints = new List<Point3d>();
        Point3d BoomPoint = new Point3d();
        double BoomCutout = 0;
        // Any required input that is missing ends the solve early, so outputs set later in the
        // method stay empty for this run.
        if ( !DA.GetDataList(StringTable.GetCachedString206(), BottomSleevePoints) ) return;
        if ( !DA.GetData(StringTable.GetCachedString096(), ref BoomPoint) ) return;
        // Figure out the boom diameter then calculate boom cutout
        BoomCutout = JSONData.BoomCutout;

        // The cutout value is passed on as a diameter; the fitter halves it, so a cutout of 60
        // gives a circle of radius 30.
        SleeveCircleFitter circleFitter = new SleeveCircleFitter(BottomSleevePoints, BoomPoint, BoomCutout);
        Circle boomCutoutCircle;
        Point3d circleIntersectLowerPoint,circleIntersectHighestPoint;
        // When no circle fits, outputs 0 to 2 stay unset and only a warning is raised, but the
        // solve carries on to build the sail.
        if (circleFitter.TryGetIntersections(out boomCutoutCircle, out circleIntersectLowerPoint, out circleIntersectHighestPoint))
        {
            DA.SetData(0, boomCutoutCircle);
            DA.SetData(1, circleIntersectLowerPoint);
            DA.SetData(2, circleIntersectHighestPoint);


        }
        else AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString275());

        // Get the new sock curve points
        List<Point3d> AttachmentDeckPoints = new List<Point3d>();
        List<Point3d> AttachmentBoomPoints = new List<Point3d>();
        if (!DA.GetDataList(StringTable.GetCachedString209(), AttachmentDeckPoints)) return;
        if (!DA.GetDataList(StringTable.GetCachedString212(), AttachmentBoomPoints)) return;
        // Foot extension from the sock end, as in SailComponent2.ComputeClewPoint (084 length, 082 angle)
        double FootExtensionLength = 0, FootExtensionAngle = 0;
        DA.GetData(StringTable.GetCachedString084(), ref FootExtensionLength);
        DA.GetData(StringTable.GetCachedString082(), ref FootExtensionAngle);
        new FootExtensionSolver(AttachmentDeckPoints, AttachmentBoomPoints, FootExtensionLength, FootExtensionAngle).TryGetFootExtension(out Point3d FootExtendedPoint);
        DA.SetData(3, FootExtendedPoint);
        
        bool builtOk = false;
        // The seam, tangent, rotation and offset lists are handed to the builder as they stand,
        // with no length check here.
        List<List<double>> VerticalSeams = JSONData.VerticalSeams;

        // Get the need variables for calculations
        // Sail Plane normal to calculate points cutout
        List<Vector3d> SailPlaneNormal = new List<Vector3d>();
        if (!DA.GetDataList(StringTable.GetCachedString107(), SailPlaneNormal)) return;

        // Sail Plane point to intersect with Sail Plane Normal, to calculate points cutout
        List<Point3d> FinalLuffSectionPoints = new List<Point3d>();
        if (!DA.GetDataList(StringTable.GetCachedString220(), FinalLuffSectionPoints)) return;

        // Batten flags: which stations have a batten
        List<bool> BattenExists = new List<bool>();
        if (!DA.GetDataList(StringTable.GetCachedString109(), BattenExists)) return;

        // Bottom sleeve. to identify whether KH is present
        Curve BottomSleeveCurveParameter = null;
        if (!DA.GetData(StringTable.GetCachedString113(), ref BottomSleeveCurveParameter)) return;

        // Luff cross inception points
        List<Point3d> BattenEndPoints = new List<Point3d>();
        if (!DA.GetDataList(StringTable.GetCachedString224(), BattenEndPoints)) return;

        // Extended bottom sleeve
        Curve ExtendedBottomSleeveCurveParameter = null;
        if (!DA.GetData(StringTable.GetCachedString102(), ref ExtendedBottomSleeveCurveParameter)) return;

        List<Curve> Profiles = new List<Curve> { };
        if (!DA.GetDataList(StringTable.GetCachedString226(), Profiles)) return;

        
        
        List<double> StartTangents = JSONData.SeamStartTangents;
        List<double> EndTangents = JSONData.SeamEndTangents;

        // Get, then set ProfileRotations
        List<double> LuffProfileRotations = JSONData.ProfileRotations;
        List<double> LuffProfileTwists = JSONData.ProfileTwists;
        double LuffYprRotation = JSONData.LuffRotation;

        // Get the attributes for the seams
        List<int> SeamCurveAttributes = JSONData.SeamCurveAttributes.ConvertAll(Convert.ToInt32);
        // Get the cutting yes or no
        List<int> SeamCurveCuttingYN = JSONData.SeamCurveCuttingYN.ConvertAll(Convert.ToInt32);

        List<double> SeamOffsets = JSONData.SeamOffsets;
        // Recalc JSON first line only, thus flag doesnt recalc JSON because it provides the output
        bool recalcOnly = false;
        // This input is optional; a failed read leaves the flag false, so a plain build run is the
        // default.
        DA.GetData(StringTable.GetCachedString229(), ref recalcOnly);

        SailBuilder sailBuilder = new SailBuilder(VerticalSeams, SailPlaneNormal, FinalLuffSectionPoints,
            BattenExists, BottomSleeveCurveParameter, BattenEndPoints, ExtendedBottomSleeveCurveParameter,
            StartTangents, EndTangents, Profiles, AttachmentBoomPoints, LuffProfileRotations, LuffProfileTwists,
            LuffYprRotation, SeamCurveAttributes, SeamCurveCuttingYN, SeamOffsets);
        // The same flag that asks for a recalculation run also switches the builder's luff
        // computation on.
        sailBuilder.ComputeLuff = recalcOnly;
        List<Point3d> seamPoints;
        List<Point3d> battenPoints;
        List<Curve> seamCurves;
        List<Curve> battenCurves;
        Curve rotatedLuffEdge;
        List<Point3d> rotatedLuffPoints;
        List<Curve> extraCurves;
        // The out lists are written to outputs 4 to 10 below whatever the builder's result, so
        // their content on failure is whatever the builder assigned.
        if (sailBuilder.TryGenerate( out seamPoints,
           out battenPoints, out seamCurves, out battenCurves,
           out rotatedLuffEdge, out rotatedLuffPoints, out extraCurves)) { builtOk = true; }
        else
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString276());
            builtOk = false;
            
        }

        // Set out bound data AKA post sock
        DA.SetDataList(4, seamPoints);
        DA.SetDataList(5, battenPoints);
        DA.SetDataList(6, seamCurves);
        DA.SetDataList(7, battenCurves);
        DA.SetData(8, rotatedLuffEdge);
        DA.SetDataList(9, rotatedLuffPoints);
        DA.SetDataList(10, extraCurves);
        DA.SetDataList(StringTable.GetCachedString273(), sailBuilder.Seams);
        // Batten end points and offsets are produced only on a recalculation run; on other runs
        // outputs 11 and 12 are left untouched.
        if (recalcOnly)
        {
            List<Point3d> postCutoutPoints = new List<Point3d> { };
            List<Vector3d> outboundList = new List<Vector3d> { };
            // After a failed build both lists are still sent out empty, which clears any earlier
            // result on those outputs.
            if (builtOk)
            {
                List<CurveSampler> battens = sailBuilder.Battens;
                for (int i = 0; i < battens.Count; i++)
                {
                    Point3d battenEnd = battens[i].Curve.PointAtEnd;
                    // Each batten end and its luff section point are flattened onto the world XY
                    // plane before the offset is measured, so every offset has zero Z.
                    Point3d projectedEnd = Transform.PlanarProjection(Plane.WorldXY) * battenEnd;
                    postCutoutPoints.Add(projectedEnd);
                    // Battens and luff section points are paired by index, so there must be at
                    // least as many luff section points as battens or this lookup throws.
                    Vector3d diffVect = projectedEnd - Transform.PlanarProjection(Plane.WorldXY) * FinalLuffSectionPoints[i];
                    outboundList.Add(diffVect);
                }
                // Battens are output only after a successful build; on failure this output is left
                // unset.
                DA.SetDataList(StringTable.GetCachedString271(), battens);
            }
            else AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString277());
            DA.SetDataList(11, postCutoutPoints);
            DA.SetDataList(12, outboundList);
        }

    }


    /// Method looks at the icon file in the embedded resources
    protected override System.Drawing.Bitmap Icon
    {
        get
        {
            return ImageResources.ResourceBitmap4();
        }
    }


    // Method returns the module guid
    public override Guid ComponentGuid
    {
        // The component id must stay the same across releases, or saved definitions will no longer
        // find this component.
        get { return new Guid(StringTable.GetCachedString278()); }
    }

    /// Checks for a circle made around the sleeve
    /// 
    public class SleeveCircleFitter
    {
        List<Point3d> bottomSleevePoints;
        Point3d boomPoint;
        double boomCutout;

        /// <param name="inBottomSleevePts"> Bottom Sleeve Points from TransAndRot</param>
        /// <param name="inBoomPoint">Boom Point from GH</param>
        /// <param name="inboomCutout">Boom Cutout from GH</param>
        public SleeveCircleFitter(in List<Point3d> inBottomSleevePts, in Point3d inBoomPoint, in double inboomCutout)
        {
            bottomSleevePoints = inBottomSleevePts;
            boomPoint = inBoomPoint;
            boomCutout = inboomCutout;
        }

        /// <summary>
        /// Fits a circle of the cutout diameter on the sleeve where the sleeve meets the boom
        /// point's line, and returns the first two points where the circle crosses the sleeve.
        /// </summary>
        public bool TryGetIntersections(out Circle outCircle, out Point3d lowerPoint, out Point3d upperPoint)
        {
            // Y is taken as the line direction for finding the circle centre on the sleeve.
            Vector3d buildUp = new Vector3d(0, 1, 0);
            // Degree 5 interpolation with chord spacing needs enough sleeve points; with too few
            // the curve may not be built.
            Curve sleeveSpline = Curve.CreateInterpolatedCurve(bottomSleevePoints, 5, CurveKnotStyle.Chord);
            // Find the scv splines point in plane nearest to the inputed boom point
            Point3d circleCenter = CurveGeometryHelpers.FindLineIntersection(sleeveSpline, boomPoint, buildUp, 1);

            // The circle lies in the world XY plane by default, so the crossing search works in
            // that plane.
            Circle boomCutoutCircle = new Circle(circleCenter, boomCutout / 2);
            outCircle = boomCutoutCircle;
            // Find the two intersection points

            Curve circleCurve = boomCutoutCircle.ToNurbsCurve();
            // Zero tolerances are passed here, which leaves the tolerance choice to the
            // intersection routine.
            var intersection = Rhino.Geometry.Intersect.Intersection.CurveCurve(sleeveSpline, circleCurve, 0, 0);
            Point3d firstPoint, secondPoint;
            firstPoint = new Point3d();
            secondPoint = new Point3d();
            // Both out points are set up front so every return path has them assigned; on failure
            // they stay at the origin.
            lowerPoint = firstPoint;
            upperPoint = secondPoint;
            if (intersection != null && intersection.Count > 0)
            {
                // The first two hits are taken in the order they are returned, so "lower" and
                // "upper" are never sorted by height here.
                firstPoint = intersection[0].PointA;
                // A single touch point counts as a failure, since two crossing points are needed.
                if (intersection.Count > 1) { secondPoint = intersection[1].PointA; }
                else return false;
            }
            
            else return false;
            lowerPoint = firstPoint;
            upperPoint = secondPoint;
            return true;
            }
        }
    /// <summary>
    /// Rotates the direction from the luff end to the sock end about world Z by the given angle,
    /// then extends the sock end by the given length along it.
    /// </summary>
    public class FootExtensionSolver
        {
                List<Point3d> sockCurvePoints;
                Vector3d buildUp;
                List<Point3d> luffCurvePoints;
                double footExtensionLength;
                double footExtensionAngle;

                /// <summary>
                /// Constructor for Profile translate Points
                /// </summary>
                /// <param name="inSockCurvePoints">List of Sock Curve Point3D</param>
                /// <param name="inLuffCurvePoints">List of luff curve points, ie BSS or EBS</param>
                /// <param name="inFootExtensionLength">Foot extension value</param>
                /// <param name="inFootExtensionAngle">Degrees foot extension angle</param>
                public FootExtensionSolver(in List<Point3d> inSockCurvePoints, in List<Point3d> inLuffCurvePoints,
                    in double inFootExtensionLength, in double inFootExtensionAngle)
                {
                    sockCurvePoints = inSockCurvePoints;
                    buildUp = new Vector3d(0, 0, 1);
                    // The luff points are copied, while the sock point list is held by reference
                    // and shares any later changes made by the caller.
                    luffCurvePoints = new List<Point3d>(inLuffCurvePoints);
                    footExtensionLength = inFootExtensionLength;
                    // Degrees to radians: an input of 90 gives about 1.5708.
                    footExtensionAngle = Math.PI * inFootExtensionAngle / 180;
                }

                /// <summary>
                /// Both point lists must be non-empty or indexing the last item throws; it always
                /// returns true.
                /// </summary>
                public bool TryGetFootExtension(out Point3d extendedPoint)
                {
                    var count = sockCurvePoints.Count;
                    var sockCurveEnd = sockCurvePoints[count - 1];
                    count = luffCurvePoints.Count;
                    var luffCurveEnd = luffCurvePoints[count - 1];
                    var extensionVector = sockCurveEnd - luffCurveEnd;
                    // If both end points coincide the vector is zero, Unitize fails, and the
                    // extended point stays on the sock end.
                    extensionVector.Unitize();

                    extensionVector.Rotate(footExtensionAngle, buildUp);
                    var extensionVecChange = extensionVector * footExtensionLength;
                    extendedPoint = sockCurveEnd + extensionVecChange;

                    return true;
                }
        }
    }
}
