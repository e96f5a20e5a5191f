/*
 * Wraps a native unrolling library for Rhino geometry and adds a helper that records positions
 * along a curve. CurveSampler keeps one curve and a list of arc lengths measured from its start.
 * It can move, rotate or refit the curve and evaluate those lengths on it again. UnrollInput only
 * carries settings. NativeUnroller locates the native library, copies it to a temp folder and
 * loads it the first time any of its members is used. UnrollApi passes RhinoCommon geometry to
 * those native calls as pointers, copies the native output arrays into managed lists and then
 * disposes the interop wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;


using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Rhino.Collections;
using App.Resources;


namespace CurveTools
{
    /// <summary>
    /// Records positions as arc lengths from the curve start. The first can be an optional anchor,
    /// where a circle around the start meets the curve, and the rest are samples given as
    /// fractions. Lengths and Entries gain one item per recorded position, in call order.
    /// Parameters only receives the anchor's parameter.
    /// </summary>
    public class CurveSampler
    {
        public List<double> Parameters;
        /// <summary>
        /// Arc lengths, not parameters. SamplePoints evaluates these with PointAtLength.
        /// </summary>
        public List<double> Lengths;
        public Curve Curve;
        /// <summary>
        /// Vector from start point to end point. It is recomputed each time the curve is moved so
        /// that it matches the current geometry.
        /// </summary>
        private Vector3d chord;
        public bool HasAnchor;
        /// <summary>
        /// AnchorParameter and AnchorLength stay 0 until AddCircleIntersection sets them. AddSample
        /// reads AnchorLength only when HasAnchor is true.
        /// </summary>
        protected double AnchorParameter;
        protected double EndParameter;
        protected double AnchorLength;
        /// <summary>
        /// Refreshed by FitCurveBetween because scaling changes the length. Rotation does not, so
        /// the rotate methods leave it as it is.
        /// </summary>
        protected double TotalLength;

        /// <summary>
        /// Pairs each recorded length with a seam index. Its initializer creates it, so it exists
        /// even after the parameterless constructor.
        /// </summary>
        public List<Spacing> Entries = new List<Spacing>();

        /// <summary>
        /// Keeps a reference to the given curve rather than a copy, so the rotate methods also move
        /// the caller's curve object.
        /// </summary>
        public CurveSampler(Curve curve)
        {
            Parameters = new List<double>();
            Lengths = new List<double>();

            AnchorParameter = 0;
            AnchorLength = 0;
            Curve = curve;
            EndParameter = 0;
            Curve.ClosestPoint(Curve.PointAtEnd, out EndParameter);
            TotalLength = Curve.GetLength();
            HasAnchor = false;
            chord = Curve.PointAtEnd - Curve.PointAtStart;
        }

        /// <summary>
        /// Leaves Curve, Parameters and Lengths null. A curve and lists must be assigned before any
        /// method that uses them is called.
        /// </summary>
        public CurveSampler()
        {
            HasAnchor = false;

        }



        /// <summary>
        /// Turns the curve by ang degrees about its own chord line through the start point; for
        /// example, 90 becomes π/2 radians. Both ends lie on that axis and stay put, and arc
        /// lengths do not change, so recorded samples stay valid.
        /// </summary>
        public void RotateCurve(double ang)
        {
            // Built from the current end points, so the axis matches the curve even if the public
            // Curve field was replaced.
            chord = Curve.PointAtEnd - Curve.PointAtStart;
            Curve.Rotate(ang * Math.PI / 180.0, chord, Curve.PointAtStart);
        }


        /// <summary>
        /// Works on a copy of the given curve. The copy is scaled so its chord equals the distance
        /// from p1 to p2, its start is moved to p1, and it is rotated about p1 so its end lands on
        /// p2. The result then becomes this sampler's curve. For example, a chord of 10 fitted
        /// between points 25 apart gives scale 2.5, and a recorded length of 4 becomes 10.
        /// </summary>
        public Curve FitCurveBetween(Curve curve, Point3d p1, Point3d p2)
        {
            Curve newCurve = curve.DuplicateCurve();
            Vector3d vec1 = newCurve.PointAtEnd - newCurve.PointAtStart;
            Line line = new Line(p1, p2);
            // A curve whose ends coincide has a zero chord, and the factor from this division is
            // then not finite.
            double scale = line.Length / vec1.Length;

            // Scale(double) scales about the world origin. The translation that follows puts the
            // start on p1, so the centre of scaling does not affect the result.
            newCurve.Scale(scale);

            Vector3d translateVector = p1 - newCurve.PointAtStart;
            newCurve.Translate(translateVector);

            Vector3d vect = p2 - p1;
            // Scaling and translating keep the chord direction, so vec1 still gives the angle to
            // the p1–p2 direction. If the two directions are parallel, the cross product is zero
            // and gives no usable axis, so an axis perpendicular to the chord is taken; for
            // opposite directions it turns the curve half round.
            double angle = Vector3d.VectorAngle(vec1, vect);
            Vector3d axis = Vector3d.CrossProduct(vec1, vect);
            if (axis.IsTiny())
            {
                // PerpendicularTo changes axis itself, setting it to a vector at right angles to
                // vec1.
                axis.PerpendicularTo(vec1);
            }


            // VectorAngle returns radians, which is what Rotate expects, so no conversion is
            // needed here.
            newCurve.Rotate(angle, axis, p1);

            // This replaces the sampler's curve. The scaling changes every length along it by the
            // same factor, so the lengths recorded so far are scaled to match; parameters stay.
            this.Curve = newCurve;
            this.chord = Curve.PointAtEnd - Curve.PointAtStart;
            TotalLength = Curve.GetLength();
            AnchorLength *= scale;
            for (int i = 0; i < Lengths.Count; i++)
            {
                Lengths[i] *= scale;
            }
            for (int i = 0; i < Entries.Count; i++)
            {
                // Each entry is read out, scaled and stored back into the list at the same index.
                Spacing data = Entries[i];
                data.Length *= scale;
                Entries[i] = data;
            }

            return newCurve;
        }




        /// <summary>
        /// Turns the curve by ang degrees about the world X direction through its start point.
        /// Unlike RotateCurve, the chord direction changes, so chord is recomputed afterwards. Arc
        /// lengths are unchanged.
        /// </summary>
        public void RotateAboutXAxis(double ang)
        {
            Vector3d xAxis = new Vector3d(1, 0, 0);
            Curve.Rotate(ang * Math.PI / 180.0, xAxis, Curve.PointAtStart);
            this.chord = Curve.PointAtEnd - Curve.PointAtStart;
        }

        public List<Point3d> GetPoints()
        {
            return null;
        }

        /// <summary>
        /// Sets the anchor where a circle of radius distance, centred on the start point, meets the
        /// curve. The anchor's parameter and its arc length from the start are recorded in
        /// Parameters, Lengths and Entries, with seam index 0. Samples added before this call keep
        /// their whole-curve lengths, and only later ones are measured past the anchor.
        /// </summary>
        public Point3d AddCircleIntersection(double distance)
        {
            Point3d start = Curve.PointAtStart;
            // This constructor puts the circle in a plane parallel to world XY through the start
            // point, so the curve must cross that plane at the given distance.
            Circle circle = new Circle(start, distance);
            Curve arc = circle.ToNurbsCurve();
            // The first intersection event is used. The code relies on at least one existing, and
            // taking item 0 of an empty result fails.
            Point3d p = Rhino.Geometry.Intersect.Intersection.CurveCurve(Curve, arc, 0, 0)[0].PointA;
            HasAnchor = true;
            Curve.ClosestPoint(p, out AnchorParameter);
            double param;
            // param is the parameter at the start point, so the interval, and the length taken
            // over it, run from the start to the anchor.
            Curve.ClosestPoint(start, out param);
            Interval interval = new Interval(param, AnchorParameter);
            AnchorLength = Curve.GetLength(interval);
            Parameters.Add(AnchorParameter);
            Lengths.Add(AnchorLength);

            Spacing data;
            data = new Spacing();
            data.Length = AnchorLength;
            data.SeamIndex = 0;

            Entries.Add(data);
            return p;
        }

        /// <summary>
        /// Records a sample and returns its point. Fraction 0 gives the anchor, or the start when
        /// there is none, and 1 gives the end. Without an anchor, TotalLength 100 and fraction 0.25
        /// give a length of 25. Parameters is not extended here.
        /// </summary>
        public Point3d AddSample(double fraction, int seamIndex)
        {
            double measure;

            if (HasAnchor)
            {
                // With an anchor set, the fraction covers only the length past the anchor. For
                // example, with TotalLength 100, AnchorLength 20 and fraction 0.5, this gives 20 +
                // 80 * 0.5 = 60.
                measure = AnchorLength + (TotalLength - AnchorLength) * fraction;
            }
            else
            {
                measure = fraction * TotalLength;
            }

            Lengths.Add(measure);

            // Add seam index
            Spacing _data;
            _data = new Spacing();
            _data.Length = measure;
            // The caller's seam index is stored in SeamIndex. The anchor entry always uses 0.
            _data.SeamIndex = seamIndex;

            Entries.Add(_data);

            // PointAtLength measures from the curve start, the same origin used to build measure.
            return Curve.PointAtLength(measure);
        }

        /// <summary>
        /// Evaluates each stored length on the current curve, in the order of Lengths. Points
        /// therefore follow any rotation or fitting done after the samples were added. If the
        /// anchor was recorded first, it is the first point.
        /// </summary>
        public List<Point3d> SamplePoints()
        {
            List<Point3d> newPoints = new List<Point3d>();
            foreach (double length in Lengths)
            {
                Point3d p = Curve.PointAtLength(length);
                newPoints.Add(p);
            }

            return newPoints;
        }
    }


    /// <summary>
    /// Settings container with no behaviour beyond its constructors. Each constructor fills one
    /// subset of fields, and the others keep their defaults: null lists and curves, zero numbers,
    /// false flags.
    /// </summary>
    public class UnrollInput
    {
        Curve sourceCurve;
        Curve targetCurve;
        Curve guideCurve;
        Point3d startPoint;
        Point3d endPoint;
        double startParameter;
        double endParameter;
        bool reversed;
        int divisions;
        List<Point3d> points;
        List<Point3d> leftPoints;
        List<Point3d> rightPoints;
        bool isPlanar;
        bool keepEnds;
        bool extend;
        bool trim;
        bool flatten;
        double tolerance;

        public Curve SourceCurve { get { return sourceCurve; } set { sourceCurve = value; } }
        public Curve TargetCurve { get { return targetCurve; } set { targetCurve = value; } }
        public Curve GuideCurve { get { return guideCurve; } set { guideCurve = value; } }
        public Point3d StartPoint { get { return startPoint; } set { startPoint = value; } }
        public Point3d EndPoint { get { return endPoint; } set { endPoint = value; } }
        public double StartParameter { get { return startParameter; } set { startParameter = value; } }
        public double EndParameter { get { return endParameter; } set { endParameter = value; } }
        public bool Reversed { get { return reversed; } set { reversed = value; } }
        public int Divisions { get { return divisions; } set { divisions = value; } }
        public List<Point3d> Points { get { return points; } set { points = value; } }
        public List<Point3d> LeftPoints { get { return leftPoints; } set { leftPoints = value; } }
        public List<Point3d> RightPoints { get { return rightPoints; } set { rightPoints = value; } }
        public bool IsPlanar { get { return isPlanar; } set { isPlanar = value; } }
        public bool KeepEnds { get { return keepEnds; } set { keepEnds = value; } }
        public bool Extend { get { return extend; } set { extend = value; } }
        public bool Trim { get { return trim; } set { trim = value; } }
        public bool Flatten { get { return flatten; } set { flatten = value; } }
        public double Tolerance { get { return tolerance; } set { tolerance = value; } }

        public UnrollInput()
        {
            IsPlanar = false;
            KeepEnds = false;
        }

        /// <summary>
        /// Sets only the left-side points and the parameter range. RightPoints, Points and the
        /// curves stay null.
        /// </summary>
        public UnrollInput(List<Point3d> leftPoints, double startParameter, double endParameter)
        {
            IsPlanar = false;
            KeepEnds = false;
            LeftPoints = leftPoints;
            StartParameter = startParameter;
            EndParameter = endParameter;
        }

        /// <summary>
        /// Sets only the right-side points, both end points and the parameter range. LeftPoints,
        /// Points and the curves stay null.
        /// </summary>
        public UnrollInput(List<Point3d> rightPoints, Point3d startPoint, Point3d endPoint, double startParameter, double endParameter)
        {
            IsPlanar = false;
            KeepEnds = false;
            RightPoints = rightPoints;
            StartPoint = startPoint;
            EndPoint = endPoint;
            StartParameter = startParameter;
            EndParameter = endParameter;

        }
    }


    /// <summary>
    /// Platform-invoke declarations for the native libraries. The static constructor runs once,
    /// before the first call to any of these members.
    /// </summary>
    internal static class NativeUnroller
    {
        /// <summary>
        /// Handle returned by LoadLibrary. It is kept in this field and not released in this class,
        /// so the library stays loaded for the life of the process.
        /// </summary>
        private static nint libraryHandle;

        [DllImport("kernel32.dll", CharSet= CharSet.Unicode, SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern nint LoadLibrary(string libraryName);


        /// <summary>
        /// The string is marshalled as UTF-16.
        /// </summary>
        [DllImport(dllName: "nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UnrollerPrint([MarshalAs(UnmanagedType.LPWStr)] string? str);

        [DllImport("nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint UnrollSurface(nint ptrBrep, double fat);

        [DllImport("nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint UnrollSurfaceWithCurves(nint ptrBrep, nint inputCurves, double fat, nint curves);

        /// <summary>
        /// The seed points cross as a Point3d array, each element three doubles, with the count
        /// passed separately.
        /// </summary>
        [DllImport("nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern nint UnrollSurfaceAIO(nint ptrBrep, nint inputCurves, Point3d[] sPoints, int sPointsCount, double fat, nint curves, nint unrollPoints);

        [DllImport("nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool OffsetCurves(nint curves, nint offsets, double tolerance, double distance);

        [DllImport("LicenceTokenFenlatec.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ValidateLicenceC(out int lic);

        [DllImport("nativeUnrollRh.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Loft(nint curves, nint breps);

        /// <summary>
        /// Locates the library under the common application data folder, copies it to the temp
        /// folder and loads the copy. Windows returns an already loaded module for a later load by
        /// the same file name, so the imported calls to nativeUnrollRh.dll bind to this copy. An
        /// exception here reaches callers as a TypeInitializationException on their first call.
        /// </summary>
        static NativeUnroller()
        {
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // The first folder that holds the file wins, so a copy under McNeel takes precedence
            // over one under LormeMex. If neither exists, the type initializer throws, and every
            // member of NativeUnroller becomes unusable for the rest of the process.
            string libraryPath = GetLibraryPath(programData, "McNeel", "nativeUnrollRh.dll")
                ?? GetLibraryPath(programData, "LormeMex", "nativeUnrollRh.dll")
                ?? GetLibraryPath(programData, "LormeMex", "nativeUnrollRh.dll")
                ?? throw new DllNotFoundException("nativeUnrollRh.dll not found");

            // The library is copied to a per-user temp folder and loaded from there, so the file
            // under ProgramData is not the one held open by the process. Passing true to File.Copy
            // overwrites a copy left by an earlier session; a copy that a running session holds
            // loaded cannot be overwritten, and is loaded as it is.
            string tempPath = Path.Combine(Path.GetTempPath(), "LormeMex");
            Directory.CreateDirectory(tempPath);

            string tempFile = Path.Combine(tempPath, "nativeUnrollRh.dll");
            // If the copy fails with an IOException and no earlier copy exists, the exception
            // leaves the type initializer.
            try { File.Copy(libraryPath, tempFile, true); }
            catch (IOException) when (File.Exists(tempFile)) { }

            // Adds the temp folder to the DLL search path while the copy loads.
            SetDllDirectory(tempPath);


            libraryHandle = LoadLibrary(tempFile);


            // GetLastWin32Error is meaningful here because LoadLibrary is declared with
            // SetLastError.
            if (libraryHandle == IntPtr.Zero)
            {
                int errorCode = Marshal.GetLastWin32Error();
                throw new DllNotFoundException($"\"{libraryPath}\" is not a valid native library. Win32 error: {errorCode}");
            }

            // Set DLL directory for deployment
            SetDllDirectory(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
        }

        // Helper method to generate library path using string values
        private static string GetLibraryPath(string programData, string folder, string file)
        {
            string libraryPath = Path.Combine(programData, folder, file);
            return File.Exists(libraryPath) ? libraryPath : null; // Return null if the file doesn't exist
        }

    }


    /// <summary>
    /// Static wrappers over the native calls. Each gets native pointers from RhinoCommon interop,
    /// lets the native side fill output arrays, copies them into managed lists and disposes the
    /// wrappers.
    /// </summary>
    public class UnrollApi
    {

        public static void PrintMessage(string str)
        {
            NativeUnroller.UnrollerPrint(str);
        }


        /// <summary>
        /// Throws on a null brep and passes fatness through unchanged. A zero pointer from the
        /// native side yields null instead of an exception.
        /// </summary>
        public static Brep UnrollSurface(Brep brepA, double fatness)
        {
            if (brepA == null)
                throw new ArgumentNullException(StringTable.GetCachedString008());

            // A const pointer, so the native side receives the brep for reading.
            var ptrA = Rhino.Runtime.Interop.NativeGeometryConstPointer(brepA);
            var ptrC = NativeUnroller.UnrollSurface(ptrA, fatness);

            if (ptrC == IntPtr.Zero)
                return null;

            return Rhino.Runtime.Interop.CreateFromNativePointer(ptrC) as Brep;
        }



        /// <summary>
        /// brepA is not checked for null here. unrolledCurves is always created, even when the
        /// unroll fails.
        /// </summary>
        public static bool UnrollSurfaceWithCurves(Brep brepA, List<Curve> inputCurves, double fat, out List<Curve> unrolledCurves, out Brep s)
        {
            var ptrA = Rhino.Runtime.Interop.NativeGeometryConstPointer(brepA);
            var curves = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer(inputCurves);
            var ptrB = curves.ConstPointer();

            var simpleArray = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer();
            var ptr_curves_new = simpleArray.NonConstPointer();
            var ptrC = NativeUnroller.UnrollSurfaceWithCurves(ptrA, ptrB, fat, ptr_curves_new);
            // A zero pointer from the native side means the unroll failed: s is then null and
            // the method returns false.
            s = Rhino.Runtime.Interop.CreateFromNativePointer(ptrC) as Brep;

            // The curves are copied out before Dispose, which releases the native array.
            var Curves = simpleArray.ToNonConstArray();
            unrolledCurves = new List<Curve>();
            foreach (var curve in Curves)
            {
                unrolledCurves.Add(curve);
            }
            simpleArray.Dispose();
            curves.Dispose();


            return s != null;
        }


        /// <summary>
        /// Like UnrollSurfaceWithCurves, plus seed points that are passed in and returned in
        /// unrolled form. The seed list is turned into an array so it can be passed with its
        /// length.
        /// </summary>
        public static bool UnrollSurfaceAIO(Brep brepA, List<Curve> inputCurves, List<Point3d> sPoints, double fat, out List<Curve> unrolledCurves, out Brep s, out List<Point3d> unrolledPoints)
        {
            var ptrA = Rhino.Runtime.Interop.NativeGeometryConstPointer(brepA);
            var curves = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer(inputCurves);
            var ptrB = curves.ConstPointer();


            Point3d[] sP = sPoints.ToArray();


            var curvesArray = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer();
            var ptr_curves_new = curvesArray.NonConstPointer();

            var pointsArray = new Rhino.Runtime.InteropWrappers.SimpleArrayPoint3d();
            var ptr_points_new = pointsArray.NonConstPointer();

            var ptrC = NativeUnroller.UnrollSurfaceAIO(ptrA, ptrB, sP, sP.Length, fat, ptr_curves_new, ptr_points_new);
            // As above, a zero pointer means the unroll failed: s is null and false is returned.
            s = Rhino.Runtime.Interop.CreateFromNativePointer(ptrC) as Brep;

            var Curves = curvesArray.ToNonConstArray();
            unrolledCurves = new List<Curve>();
            foreach (var curve in Curves)
            {
                unrolledCurves.Add(curve);
            }
            curvesArray.Dispose();
            curves.Dispose();

            // The points are copied before pointsArray is disposed.
            Point3d[] unrollPoints = pointsArray.ToArray();
            unrolledPoints = new List<Point3d>();
            foreach (var point in unrollPoints)
            {
                unrolledPoints.Add(point);
            }
            pointsArray.Dispose();

            return s != null;
        }

        /// <summary>
        /// The native function takes an array of curves, so the single curve is wrapped in a
        /// one-element list.
        /// </summary>
        public static bool OffsetCurves(Curve c, out List<Curve> offsets, double tolerance, double distance)
        {
            List<Curve> aux = new List<Curve>();
            aux.Add(c);

            offsets = new List<Curve>();
            var input = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer(aux);
            var ptrB = input.ConstPointer();

            var new_curves = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer();
            var new_curves_ptr = new_curves.NonConstPointer();

            // The native result is false when the curve gave no offset. offsets holds whatever curves
            // the native side produced, which may be none.
            bool result = NativeUnroller.OffsetCurves(ptrB, new_curves_ptr, tolerance, distance);

            Curve[] curves = new_curves.ToNonConstArray();
            foreach (var curve in curves)
            {
                offsets.Add(curve);
            }
            new_curves.Dispose();
            input.Dispose();
            return result;
        }

        /// <summary>
        /// Forwards to the native licence check, which sets lic.
        /// </summary>
        public static bool ValidateLicence(out int lic)
        {
            return NativeUnroller.ValidateLicenceC(out lic);
        }


        /// <summary>
        /// Returns the native result. breps holds whatever surfaces the native side produced,
        /// whether the result is true or false.
        /// </summary>
        public static bool LoftCurves(List<Curve> crvs, out List<Brep> breps)
        {
            bool result = false;

            breps = new List<Brep>();

            var input = new Rhino.Runtime.InteropWrappers.SimpleArrayCurvePointer(crvs);
            var Curves = input.ConstPointer();

            var Breps = new Rhino.Runtime.InteropWrappers.SimpleArrayBrepPointer();
            var ptr_brep_new = Breps.NonConstPointer();

            result = NativeUnroller.Loft(Curves, ptr_brep_new);

            // The breps are copied out before Breps is disposed.
            var newBreps = Breps.ToNonConstArray();

            foreach (var brep in newBreps)
            {
                breps.Add(brep);
            }

            Breps.Dispose();
            input.Dispose();

            return result;


        }


    }
}
