// Stand-in for the CAD program's geometry API (curves), written from the plug-in's calls.
// A curve keeps a dense polyline; its Domain maps linearly to arc length along that polyline.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum CurveKnotStyle { Uniform, Chord, ChordSquareRoot }
    public enum CurveEnd { Start, End, Both }
    public enum CurveExtensionStyle { Line, Smooth }
    public enum BlendContinuity { Position, Tangency }
    public enum PointContainment { Unset, Inside, Outside, Coincident }

    public abstract partial class Curve : GeometryBase
    {
        internal List<Point3d> pts = new List<Point3d>();
        private double[] cum;
        private Interval domain;
        private bool domainSet;

        protected Curve() { }

        internal void SetPoints(IEnumerable<Point3d> points)
        {
            pts = new List<Point3d>();
            foreach (Point3d p in points)
                if (pts.Count == 0 || p.DistanceTo(pts[pts.Count - 1]) > 1e-12)
                    pts.Add(p);
            if (pts.Count == 1)
                pts.Add(pts[0]);
            cum = null;
            if (!domainSet)
                domain = new Interval(0, Cumulative()[pts.Count - 1]);
        }

        internal List<Point3d> PolylinePoints => pts;

        protected override IEnumerable<Point3d> DefiningPoints() => pts;

        protected override void TransformPoints(Transform xform)
        {
            for (int i = 0; i < pts.Count; i++)
                pts[i] = xform * pts[i];
            cum = null;
        }

        protected override void CopyDeep()
        {
            pts = new List<Point3d>(pts);
            cum = null;
        }

        private double[] Cumulative()
        {
            if (cum != null && cum.Length == pts.Count)
                return cum;
            cum = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++)
                cum[i] = cum[i - 1] + pts[i].DistanceTo(pts[i - 1]);
            return cum;
        }

        private double TotalLength => pts.Count < 2 ? 0 : Cumulative()[pts.Count - 1];

        public Interval Domain
        {
            get { return domain; }
            set { domain = value; domainSet = true; }
        }

        public override bool IsValid => pts.Count >= 2 && TotalLength > 0;
        public virtual int Degree => 1;
        public bool IsClosed => pts.Count > 2 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-8 * Math.Max(1.0, TotalLength);

        // Arc length from the start at a parameter, and the reverse.
        internal double LengthAt(double t)
        {
            double s = domain.Length == 0 ? 0 : (t - domain.T0) / domain.Length;
            return s * TotalLength;
        }

        internal double ParameterAtLength(double length)
        {
            double l = TotalLength;
            return l == 0 ? domain.T0 : domain.T0 + domain.Length * length / l;
        }

        // Point at an arc length, extrapolating along the end segments beyond the ends.
        internal Point3d PointAtArc(double s)
        {
            double[] c = Cumulative();
            int n = pts.Count;
            if (n < 2)
                return n == 1 ? pts[0] : Point3d.Unset;
            int i = SegmentAt(s);
            double seg = c[i + 1] - c[i];
            double f = seg <= 0 ? 0 : (s - c[i]) / seg;
            return pts[i] + (pts[i + 1] - pts[i]) * f;
        }

        internal int SegmentAt(double s)
        {
            double[] c = Cumulative();
            int n = pts.Count;
            int lo = 0, hi = n - 2;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (c[mid] <= s)
                    lo = mid;
                else
                    hi = mid - 1;
            }
            while (lo < n - 2 && c[lo + 1] - c[lo] <= 0)
                lo++;
            return lo;
        }

        public Point3d PointAt(double t) => PointAtArc(LengthAt(t));
        public Point3d PointAtStart => pts.Count > 0 ? pts[0] : Point3d.Unset;
        public Point3d PointAtEnd => pts.Count > 0 ? pts[pts.Count - 1] : Point3d.Unset;
        public Point3d PointAtLength(double length) => PointAtArc(length);
        public Point3d PointAtNormalizedLength(double length) => PointAtArc(length * TotalLength);

        public bool NormalizedLengthParameter(double s, out double t)
        {
            t = ParameterAtLength(s * TotalLength);
            return s >= -1e-12 && s <= 1 + 1e-12;
        }

        public double GetLength() => TotalLength;

        public double GetLength(Interval subdomain) => Math.Abs(LengthAt(Clamp(subdomain.T1)) - LengthAt(Clamp(subdomain.T0)));

        private double Clamp(double t) => Math.Max(domain.Min, Math.Min(domain.Max, t));

        // Tangent of the polyline segment at t; at a vertex, the mean of the two segments.
        public Vector3d TangentAt(double t)
        {
            if (pts.Count < 2)
                return Vector3d.Zero;
            double s = LengthAt(t);
            double[] c = Cumulative();
            int i = SegmentAt(s);
            Vector3d v = pts[i + 1] - pts[i];
            v.Unitize();
            double eps = 1e-9 * Math.Max(1.0, TotalLength);
            if (i > 0 && Math.Abs(s - c[i]) <= eps)
            {
                Vector3d w = pts[i] - pts[i - 1];
                w.Unitize();
                v = v + w;
            }
            else if (i + 2 < pts.Count && Math.Abs(s - c[i + 1]) <= eps)
            {
                Vector3d w = pts[i + 2] - pts[i + 1];
                w.Unitize();
                v = v + w;
            }
            v.Unitize();
            return v;
        }

        public Vector3d TangentAtStart => TangentAt(domain.T0);
        public Vector3d TangentAtEnd => TangentAt(domain.T1);

        public bool ClosestPoint(Point3d testPoint, out double t) => ClosestPoint(testPoint, out t, 0.0);

        public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
        {
            t = domain.T0;
            if (pts.Count < 2)
                return false;
            double[] c = Cumulative();
            double best = double.MaxValue, bestS = 0;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var seg = new Line(pts[i], pts[i + 1]);
                double f = Math.Max(0, Math.Min(1, seg.ClosestParameter(testPoint)));
                double d = seg.PointAt(f).DistanceToSquared(testPoint);
                if (d < best)
                {
                    best = d;
                    bestS = c[i] + f * (c[i + 1] - c[i]);
                }
            }
            if (maximumDistance > 0 && Math.Sqrt(best) > maximumDistance)
                return false;
            t = ParameterAtLength(bestS);
            return true;
        }

        // Polyline points between two arc lengths (a < b), both within the curve.
        internal List<Point3d> PointsBetween(double a, double b)
        {
            double[] c = Cumulative();
            var r = new List<Point3d> { PointAtArc(a) };
            for (int i = 0; i < pts.Count; i++)
                if (c[i] > a && c[i] < b)
                    r.Add(pts[i]);
            r.Add(PointAtArc(b));
            return r;
        }

        // A new curve of the same kind made of the given points, with the given domain.
        internal virtual Curve Make(List<Point3d> points, Interval newDomain)
        {
            var c = (Curve)Duplicate();
            c.domainSet = true;
            c.domain = newDomain;
            c.SetPoints(points);
            return c;
        }

        public Curve Trim(double t0, double t1)
        {
            double a = LengthAt(Clamp(t0)), b = LengthAt(Clamp(t1));
            if (a > b && IsClosed)
            {
                List<Point3d> p = PointsBetween(a, TotalLength);
                p.AddRange(PointsBetween(0, b).Skip(1));
                return Make(p, new Interval(t0, t1 + domain.Length));
            }
            if (b - a <= 1e-9 * Math.Max(1, TotalLength))
                return null;
            return Make(PointsBetween(a, b), new Interval(Clamp(t0), Clamp(t1)));
        }

        public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);

        public Curve Trim(CurveEnd side, double length)
        {
            double l = TotalLength;
            double a = side == CurveEnd.Start || side == CurveEnd.Both ? length : 0;
            double b = side == CurveEnd.End || side == CurveEnd.Both ? l - length : l;
            return b > a ? Trim(ParameterAtLength(a), ParameterAtLength(b)) : null;
        }

        public Curve[] Split(double t) => Split(new[] { t });

        public Curve[] Split(IEnumerable<double> t)
        {
            double eps = 1e-9 * Math.Max(1, TotalLength);
            var cuts = t.Select(x => LengthAt(Clamp(x))).Where(s => s > eps && s < TotalLength - eps).OrderBy(s => s).ToList();
            var r = new List<Curve>();
            if (cuts.Count == 0)
                return r.ToArray();
            var bounds = new List<double> { 0 };
            foreach (double s in cuts)
                if (s - bounds[bounds.Count - 1] > eps)
                    bounds.Add(s);
            bounds.Add(TotalLength);
            if (IsClosed && bounds.Count > 2)
            {
                List<Point3d> p = PointsBetween(bounds[bounds.Count - 2], TotalLength);
                p.AddRange(PointsBetween(0, bounds[1]).Skip(1));
                for (int i = 1; i < bounds.Count - 2; i++)
                    r.Add(Make(PointsBetween(bounds[i], bounds[i + 1]), new Interval(ParameterAtLength(bounds[i]), ParameterAtLength(bounds[i + 1]))));
                r.Add(Make(p, new Interval(ParameterAtLength(bounds[bounds.Count - 2]), ParameterAtLength(bounds[1]) + domain.Length)));
                return r.ToArray();
            }
            for (int i = 0; i < bounds.Count - 1; i++)
                r.Add(Make(PointsBetween(bounds[i], bounds[i + 1]), new Interval(ParameterAtLength(bounds[i]), ParameterAtLength(bounds[i + 1]))));
            return r.ToArray();
        }

        // Extends along the end tangent (Line) or by continuing the end's turning (Smooth).
        public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
        {
            if (IsClosed || pts.Count < 2 || length < 0)
                return null;
            double k = TotalLength > 0 ? domain.Length / TotalLength : 1;
            var p = new List<Point3d>(pts);
            bool atStart = side == CurveEnd.Start || side == CurveEnd.Both, atEnd = side == CurveEnd.End || side == CurveEnd.Both;
            if (atEnd)
                p.AddRange(ExtensionPoints(pts, length, style));
            if (atStart)
            {
                var rev = new List<Point3d>(pts);
                rev.Reverse();
                var e = ExtensionPoints(rev, length, style);
                e.Reverse();
                e.AddRange(p);
                p = e;
            }
            return Make(p, new Interval(domain.T0 - (atStart ? length * k : 0), domain.T1 + (atEnd ? length * k : 0)));
        }

        public Curve Extend(CurveEnd side, CurveExtensionStyle style, Point3d endPoint)
        {
            Point3d e = side == CurveEnd.Start ? PointAtStart : PointAtEnd;
            return Extend(side, e.DistanceTo(endPoint), style);
        }

        private static List<Point3d> ExtensionPoints(List<Point3d> p, double length, CurveExtensionStyle style)
        {
            var r = new List<Point3d>();
            if (length <= 0)
                return r;
            int n = p.Count;
            Point3d end = p[n - 1];
            Vector3d d = end - p[n - 2];
            double segLen = d.Length;
            d.Unitize();
            double turn = 0;
            Vector3d axis = Vector3d.ZAxis;
            if (style != CurveExtensionStyle.Line && n >= 3)
            {
                Vector3d d0 = p[n - 2] - p[n - 3];
                axis = Vector3d.CrossProduct(d0, d);
                double ang = Vector3d.VectorAngle(d0, d);
                turn = axis.Unitize() && Point3d.IsValidDouble(ang) ? ang / Math.Max(0.5 * (d0.Length + segLen), 1e-12) : 0;
            }
            if (turn == 0)
            {
                r.Add(end + d * length);
                return r;
            }
            int steps = Math.Max(4, Math.Min(200, (int)(length / Math.Max(segLen, length / 200))));
            double h = length / steps;
            for (int i = 0; i < steps; i++)
            {
                d.Rotate(turn * h, axis);
                end = end + d * h;
                r.Add(end);
            }
            return r;
        }

        public bool Reverse()
        {
            pts.Reverse();
            cum = null;
            domain = new Interval(-domain.T1, -domain.T0);
            return true;
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        public virtual NurbsCurve ToNurbsCurve()
        {
            var n = new NurbsCurve(pts);
            n.Domain = domain;
            return n;
        }

        public bool MakeClosed(double tolerance)
        {
            if (IsClosed)
                return true;
            if (pts.Count < 3 || (tolerance > 0 && PointAtStart.DistanceTo(PointAtEnd) > tolerance))
                return false;
            pts.Add(pts[0]);
            cum = null;
            return true;
        }

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-6);

        // Plane through the start point with the normal from the polyline's area vector (or from its bend).
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            plane = Plane.WorldXY;
            if (pts.Count < 2)
                return false;
            Point3d o = pts[0];
            Vector3d n = Vector3d.Zero;
            for (int i = 1; i < pts.Count - 1; i++)
                n += Vector3d.CrossProduct(pts[i] - o, pts[i + 1] - o);
            Vector3d dir = PointAtEnd - o;
            if (n.IsTiny(1e-12 * Math.Max(1, TotalLength * TotalLength)))
            {
                if (pts.Any(p => new Line(o, PointAtEnd).DistanceTo(p, false) > tolerance))
                    return false;
                Vector3d x = dir;
                n = Vector3d.CrossProduct(x, Vector3d.ZAxis);
                if (n.IsTiny(1e-12))
                    n = Vector3d.CrossProduct(x, Vector3d.XAxis);
                n = Vector3d.CrossProduct(n, x);
            }
            plane = new Plane(o, n);
            var pl = plane;
            return pts.All(p => Math.Abs(pl.DistanceTo(p)) <= Math.Max(tolerance, 1e-9));
        }

        // Signed area of the outline projected along the normal.
        internal double SignedArea(Vector3d normal)
        {
            normal.Unitize();
            Vector3d a = Vector3d.Zero;
            Point3d o = pts[0];
            for (int i = 1; i < pts.Count - 1; i++)
                a += Vector3d.CrossProduct(pts[i] - o, pts[i + 1] - o);
            return 0.5 * (a * normal);
        }

        // Point in the closed outline, tested in the plane by crossing count.
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
                return PointContainment.Unset;
            if (ClosestPoint(testPoint, out double t) && PointAt(t).DistanceTo(testPoint) <= Math.Max(tolerance, 1e-12))
                return PointContainment.Coincident;
            plane.ClosestParameter(testPoint, out double x, out double y);
            bool inside = false;
            for (int i = 0; i < pts.Count - 1; i++)
            {
                plane.ClosestParameter(pts[i], out double x0, out double y0);
                plane.ClosestParameter(pts[i + 1], out double x1, out double y1);
                if ((y0 > y) != (y1 > y) && x < x0 + (y - y0) * (x1 - x0) / (y1 - y0))
                    inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }
    }

    public partial class LineCurve : Curve
    {
        public LineCurve(Line line) { SetPoints(new[] { line.From, line.To }); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(Line line, double t0, double t1) : this(line) { Domain = new Interval(t0, t1); }

        internal override Curve Make(List<Point3d> points, Interval newDomain) => new LineCurve(new Line(points[0], points[points.Count - 1]), newDomain.T0, newDomain.T1);
    }

    public partial class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) { SetPoints(points); }
    }

    public partial class NurbsCurve : Curve
    {
        private int degree = 3;

        public NurbsCurve(IEnumerable<Point3d> densePoints) { SetPoints(densePoints); }
        public NurbsCurve(IEnumerable<Point3d> densePoints, int degree) : this(densePoints) { this.degree = degree; }

        public override int Degree => degree;
        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Duplicate();
    }
}
