// Stand-in for the CAD program's geometry API (making and joining curves), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public abstract partial class Curve
    {
        // Degree 1: the polyline through the points; otherwise a cubic spline through them with chord
        // parametrisation (natural ends, or the given end tangents), sampled densely.
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) => CreateInterpolatedCurve(points, degree, knots, Vector3d.Unset, Vector3d.Unset);

        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
        {
            var p = new List<Point3d>();
            foreach (Point3d q in points ?? Enumerable.Empty<Point3d>())
                if (p.Count == 0 || q.DistanceTo(p[p.Count - 1]) > 1e-12)
                    p.Add(q);
            if (p.Count < 2 || degree < 1)
                return null;
            if (degree == 1)
                return new NurbsCurve(p, 1);
            var t = new double[p.Count];
            for (int i = 1; i < p.Count; i++)
            {
                double d = p[i].DistanceTo(p[i - 1]);
                t[i] = t[i - 1] + (knots == CurveKnotStyle.Uniform ? 1 : knots == CurveKnotStyle.ChordSquareRoot ? Math.Sqrt(d) : d);
            }
            var c = new NurbsCurve(SampleSpline(p, t, startTangent, endTangent), degree);
            return c;
        }

        internal static List<Point3d> SampleSpline(List<Point3d> p, double[] t, Vector3d startTangent, Vector3d endTangent)
        {
            int n = p.Count - 1;
            double chord = 0;
            for (int i = 0; i < n; i++)
                chord += p[i + 1].DistanceTo(p[i]);
            double speed = chord / (t[n] - t[0]);
            Vector3d[] m = SplineMoments(p, t, Scaled(startTangent, speed), Scaled(endTangent, speed));
            int per = Math.Max(8, (int)Math.Ceiling(256.0 / n));
            var r = new List<Point3d> { p[0] };
            for (int i = 0; i < n; i++)
            {
                double h = t[i + 1] - t[i];
                for (int k = 1; k <= per; k++)
                {
                    double a = (double)k / per, b = 1 - a;
                    Vector3d v = (Vector3d)p[i] * b + (Vector3d)p[i + 1] * a + (m[i] * (b * b * b - b) + m[i + 1] * (a * a * a - a)) * (h * h / 6);
                    r.Add(k == per ? p[i + 1] : (Point3d)v);
                }
            }
            return r;
        }

        private static Vector3d? Scaled(Vector3d v, double speed)
        {
            if (!v.IsValid || !v.Unitize())
                return null;
            return v / speed;
        }

        // Second derivatives of the cubic spline at the points (tridiagonal solve per coordinate).
        private static Vector3d[] SplineMoments(List<Point3d> p, double[] t, Vector3d? d0, Vector3d? dn)
        {
            int n = p.Count - 1;
            var a = new double[n + 1];
            var b = new double[n + 1];
            var c = new double[n + 1];
            var rhs = new Vector3d[n + 1];
            for (int i = 1; i < n; i++)
            {
                double h0 = t[i] - t[i - 1], h1 = t[i + 1] - t[i];
                a[i] = h0;
                b[i] = 2 * (h0 + h1);
                c[i] = h1;
                rhs[i] = ((p[i + 1] - p[i]) / h1 - (p[i] - p[i - 1]) / h0) * 6;
            }
            double hs = t[1] - t[0], he = t[n] - t[n - 1];
            if (d0.HasValue)
            {
                b[0] = 2 * hs;
                c[0] = hs;
                rhs[0] = ((p[1] - p[0]) / hs - d0.Value) * 6;
            }
            else
                b[0] = 1;
            if (dn.HasValue)
            {
                a[n] = he;
                b[n] = 2 * he;
                rhs[n] = (dn.Value - (p[n] - p[n - 1]) / he) * 6;
            }
            else
                b[n] = 1;
            for (int i = 1; i <= n; i++)
            {
                double w = a[i] / b[i - 1];
                b[i] -= w * c[i - 1];
                rhs[i] -= rhs[i - 1] * w;
            }
            var m = new Vector3d[n + 1];
            m[n] = rhs[n] / b[n];
            for (int i = n - 1; i >= 0; i--)
                m[i] = (rhs[i] - m[i + 1] * c[i]) / b[i];
            return m;
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0, false);
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);

        // Chains curves whose ends meet within the tolerance (none given: the document's); a chain of several becomes a PolyCurve.
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
        {
            double tol = joinTolerance > 0 ? joinTolerance : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var left = inputCurves.Where(c => c != null && c.pts.Count >= 2).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (left.Count > 0)
            {
                var chain = new List<Curve> { left[0] };
                left.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= tol))
                {
                    grown = false;
                    for (int i = 0; i < left.Count && !grown; i++)
                    {
                        Curve c = left[i];
                        Point3d end = chain[chain.Count - 1].PointAtEnd, start = chain[0].PointAtStart;
                        if (c.PointAtStart.DistanceTo(end) <= tol || (!preserveDirection && c.PointAtEnd.DistanceTo(end) <= tol && c.Reverse()))
                            chain.Add(c);
                        else if (c.PointAtEnd.DistanceTo(start) <= tol || (!preserveDirection && c.PointAtStart.DistanceTo(start) <= tol && c.Reverse()))
                            chain.Insert(0, c);
                        else
                            continue;
                        left.RemoveAt(i);
                        grown = true;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : new PolyCurve(chain));
            }
            return result.ToArray();
        }

        public NurbsCurve Rebuild(int pointCount, int degree, bool preserveTangents)
        {
            if (pointCount < 2 || pts.Count < 2)
                return null;
            double l = TotalLength;
            var p = Enumerable.Range(0, pointCount).Select(i => PointAtArc(l * i / (pointCount - 1))).ToList();
            var t = new double[pointCount];
            for (int i = 1; i < pointCount; i++)
                t[i] = t[i - 1] + p[i].DistanceTo(p[i - 1]);
            List<Point3d> dense = degree <= 1 || pointCount < 3 ? p : SampleSpline(p, t, preserveTangents ? TangentAtStart : Vector3d.Unset, preserveTangents ? TangentAtEnd : Vector3d.Unset);
            var c = new NurbsCurve(dense, degree);
            c.Domain = Domain;
            return c;
        }

        // Cubic Hermite blend from curve A at tA to curve B at tB; each tangent (reversed when asked) leads into the blend.
        public static Curve CreateBlendCurve(Curve curveA, double tA, bool reverseA, BlendContinuity continuityA, Curve curveB, double tB, bool reverseB, BlendContinuity continuityB)
        {
            if (curveA == null || curveB == null)
                return null;
            Point3d a = curveA.PointAt(tA), b = curveB.PointAt(tB);
            double d = a.DistanceTo(b);
            if (d <= 0)
                return null;
            Vector3d ta = continuityA == BlendContinuity.Position ? b - a : curveA.TangentAt(tA) * (reverseA ? -1 : 1);
            Vector3d tb = continuityB == BlendContinuity.Position ? a - b : curveB.TangentAt(tB) * (reverseB ? -1 : 1);
            ta.Unitize();
            tb.Unitize();
            var p = new List<Point3d>();
            for (int i = 0; i <= 64; i++)
            {
                double s = i / 64.0, h00 = 2 * s * s * s - 3 * s * s + 1, h10 = s * s * s - 2 * s * s + s, h01 = -2 * s * s * s + 3 * s * s, h11 = s * s * s - s * s;
                p.Add((Point3d)((Vector3d)a * h00 + ta * (d * h10) + (Vector3d)b * h01 - tb * (d * h11)));
            }
            return new NurbsCurve(p, 3);
        }

        // Drops polyline segments shorter than the tolerance; true when any was removed.
        public bool RemoveShortSegments(double tolerance)
        {
            var p = new List<Point3d> { pts[0] };
            for (int i = 1; i < pts.Count - 1; i++)
                if (pts[i].DistanceTo(p[p.Count - 1]) >= tolerance)
                    p.Add(pts[i]);
            if (p.Count > 1 && pts[pts.Count - 1].DistanceTo(p[p.Count - 1]) < tolerance)
                p.RemoveAt(p.Count - 1);
            p.Add(pts[pts.Count - 1]);
            bool removed = p.Count < pts.Count;
            if (removed)
                SetPoints(p);
            return removed;
        }
    }

    // Joined curves: one polyline plus the normalised lengths where the segments meet.
    public partial class PolyCurve : Curve
    {
        internal List<double> breaks = new List<double>();

        internal PolyCurve(List<Curve> segments)
        {
            var p = new List<Point3d>();
            var lengths = new List<double>();
            foreach (Curve c in segments)
            {
                p.AddRange(p.Count == 0 ? c.pts : c.pts.Skip(1));
                lengths.Add(c.GetLength());
            }
            SetPoints(p);
            double total = lengths.Sum(), acc = 0;
            for (int i = 0; i < lengths.Count - 1; i++)
                breaks.Add((acc += lengths[i]) / total);
        }

        protected override void CopyDeep()
        {
            base.CopyDeep();
            breaks = new List<double>(breaks);
        }

        public Curve[] Explode()
        {
            double l = GetLength();
            var b = new List<double> { 0 };
            b.AddRange(breaks.Select(x => x * l));
            b.Add(l);
            var r = new List<Curve>();
            for (int i = 0; i < b.Count - 1; i++)
            {
                List<Point3d> p = PointsBetween(b[i], b[i + 1]);
                r.Add(p.Count == 2 ? (Curve)new LineCurve(p[0], p[1]) : new PolylineCurve(p));
            }
            return r.ToArray();
        }

        internal override Curve Make(List<Point3d> points, Interval newDomain)
        {
            double l = GetLength(), a = LengthAt(newDomain.T0), b = LengthAt(newDomain.T1);
            var c = (PolyCurve)base.Make(points, newDomain);
            c.breaks = b > a ? breaks.Select(x => x * l).Where(x => x > a && x < b).Select(x => (x - a) / (b - a)).ToList() : new List<double>();
            return c;
        }
    }
}
