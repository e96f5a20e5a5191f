// Stand-in for the CAD program's intersection API (Rhino.Geometry.Intersect), written from the plug-in's calls.
// Curves intersect as their polylines; surfaces and breps as the triangles of their faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    public enum LineCircleIntersection { None, Single, Multiple }

    public partial class IntersectionEvent
    {
        public bool IsOverlap { get; internal set; }
        public bool IsPoint => !IsOverlap;
        public Point3d PointA { get; internal set; }
        public Point3d PointA2 { get; internal set; }
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
    }

    public partial class CurveIntersections : List<IntersectionEvent>
    {
    }

    public static partial class Intersection
    {
        private const double DefaultTolerance = 0.001;

        private struct Hit
        {
            public double SA, SB, SA2, D;
            public bool Overlap;
        }

        // Closest points of two segments p0-p1 and q0-q1: fractions s, t in [0,1].
        internal static void SegmentSegment(Point3d p0, Point3d p1, Point3d q0, Point3d q1, out double s, out double t)
        {
            Vector3d d1 = p1 - p0, d2 = q1 - q0, r = p0 - q0;
            double a = d1 * d1, e = d2 * d2, f = d2 * r;
            if (a <= 1e-300 && e <= 1e-300)
            {
                s = t = 0;
                return;
            }
            if (a <= 1e-300)
            {
                s = 0;
                t = Math.Max(0, Math.Min(1, f / e));
                return;
            }
            double c = d1 * r;
            if (e <= 1e-300)
            {
                t = 0;
                s = Math.Max(0, Math.Min(1, -c / a));
                return;
            }
            double b = d1 * d2, denom = a * e - b * b;
            s = denom > 1e-14 * a * e ? Math.Max(0, Math.Min(1, (b * f - c * e) / denom)) : 0;
            t = (b * s + f) / e;
            if (t < 0)
            {
                t = 0;
                s = Math.Max(0, Math.Min(1, -c / a));
            }
            else if (t > 1)
            {
                t = 1;
                s = Math.Max(0, Math.Min(1, (b - c) / a));
            }
        }

        private static BoundingBox[] SegmentBoxes(List<Point3d> p, double tol)
        {
            var boxes = new BoundingBox[Math.Max(0, p.Count - 1)];
            for (int i = 0; i < boxes.Length; i++)
            {
                var b = new BoundingBox(new[] { p[i], p[i + 1] });
                b.Inflate(tol);
                boxes[i] = b;
            }
            return boxes;
        }

        private static bool Overlaps(BoundingBox a, BoundingBox b) =>
            a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;

        // Raw hits between two polylines, in arc length along each; self = skip neighbouring segments.
        private static List<Hit> PolylineHits(List<Point3d> a, List<Point3d> b, double tol, bool self, bool closed)
        {
            var hits = new List<Hit>();
            BoundingBox[] ba = SegmentBoxes(a, tol), bb = self ? ba : SegmentBoxes(b, tol);
            double[] ca = Cum(a), cb = self ? ca : Cum(b);
            for (int i = 0; i < ba.Length; i++)
            {
                for (int j = self ? i + 2 : 0; j < bb.Length; j++)
                {
                    if (self && closed && i == 0 && j == bb.Length - 1)
                        continue;
                    if (!Overlaps(ba[i], bb[j]))
                        continue;
                    Point3d p0 = a[i], p1 = a[i + 1], q0 = b[j], q1 = b[j + 1];
                    Vector3d da = p1 - p0, db = q1 - q0;
                    double la = da.Length, lb = db.Length;
                    if (la <= 0 || lb <= 0)
                        continue;
                    bool parallel = Vector3d.CrossProduct(da, db).Length <= 1e-9 * la * lb;
                    var line = new Line(p0, p1);
                    if (parallel && line.DistanceTo(q0, false) <= tol)
                    {
                        double u0 = line.ClosestParameter(q0), u1 = line.ClosestParameter(q1);
                        double lo = Math.Max(0, Math.Min(u0, u1)), hi = Math.Min(1, Math.Max(u0, u1));
                        if (hi < lo - tol / la)
                            continue;
                        if ((hi - lo) * la > tol)
                        {
                            double vlo = new Line(q0, q1).ClosestParameter(line.PointAt(lo));
                            hits.Add(new Hit { Overlap = true, SA = ca[i] + lo * la, SA2 = ca[i] + hi * la, SB = cb[j] + vlo * lb });
                            continue;
                        }
                    }
                    SegmentSegment(p0, p1, q0, q1, out double s, out double t);
                    if ((p0 + da * s).DistanceTo(q0 + db * t) <= tol)
                        hits.Add(new Hit { SA = ca[i] + s * la, SB = cb[j] + t * lb, D = (p0 + da * s).DistanceTo(q0 + db * t) });
                }
            }
            return hits;
        }

        private static double[] Cum(List<Point3d> p)
        {
            var c = new double[p.Count];
            for (int i = 1; i < p.Count; i++)
                c[i] = c[i - 1] + p[i].DistanceTo(p[i - 1]);
            return c;
        }

        // Merges touching overlap pieces, drops points inside overlaps and repeated points.
        private static CurveIntersections Events(Curve ca, Curve cb, List<Hit> hits, double tol)
        {
            var r = new CurveIntersections();
            var overlaps = new List<Hit>();
            foreach (Hit h in hits.Where(x => x.Overlap).OrderBy(x => x.SA))
            {
                if (overlaps.Count > 0 && h.SA <= overlaps[overlaps.Count - 1].SA2 + tol)
                {
                    Hit last = overlaps[overlaps.Count - 1];
                    if (h.SA2 > last.SA2)
                        last.SA2 = h.SA2;
                    overlaps[overlaps.Count - 1] = last;
                }
                else
                    overlaps.Add(h);
            }
            var points = new List<Hit>();
            foreach (Hit h in hits.Where(x => !x.Overlap).OrderBy(x => x.SA))
            {
                if (overlaps.Any(o => h.SA >= o.SA - tol && h.SA <= o.SA2 + tol))
                    continue;
                Point3d p = ca.PointAtArc(h.SA);
                int k = points.FindIndex(q => ca.PointAtArc(q.SA).DistanceTo(p) <= tol);
                if (k < 0)
                    points.Add(h);
                else if (h.D < points[k].D)
                    points[k] = h; // of hits within the tolerance of each other, the closest (a crossing) wins
            }
            foreach (Hit h in points.Concat(overlaps).OrderBy(x => x.SA))
            {
                var e = new IntersectionEvent
                {
                    IsOverlap = h.Overlap,
                    ParameterA = ca.ParameterAtLength(h.SA),
                    ParameterB = cb.ParameterAtLength(h.SB),
                    PointA = ca.PointAtArc(h.SA),
                };
                double a2 = h.Overlap ? h.SA2 : h.SA;
                e.PointA2 = ca.PointAtArc(a2);
                e.OverlapA = new Interval(e.ParameterA, ca.ParameterAtLength(a2));
                r.Add(e);
            }
            return r;
        }

        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            if (curveA == null || curveB == null)
                return null;
            double tol = tolerance > 0 ? tolerance : DefaultTolerance;
            BoundingBox a = curveA.GetBoundingBox(false), b = curveB.GetBoundingBox(false);
            a.Inflate(tol);
            if (!Overlaps(a, b))
                return new CurveIntersections();
            return Events(curveA, curveB, PolylineHits(curveA.PolylinePoints, curveB.PolylinePoints, tol, false, false), tol);
        }

        public static CurveIntersections CurveSelf(Curve curve, double tolerance)
        {
            if (curve == null)
                return null;
            double tol = tolerance > 0 ? tolerance : DefaultTolerance;
            var hits = PolylineHits(curve.PolylinePoints, curve.PolylinePoints, tol, true, curve.IsClosed).Where(h => Math.Abs(h.SB - h.SA) > 2 * tol).ToList();
            return Events(curve, curve, hits, tol);
        }

        // The line counts as infinite: it is lengthened past the curve's bounding box. Null when nothing is
        // found (the callers test null, some Count as well).
        public static CurveIntersections CurveLine(Curve curve, Line line, double tolerance, double overlapTolerance)
        {
            if (curve == null || !line.IsValid)
                return null;
            BoundingBox box = curve.GetBoundingBox(false);
            double reach = box.Diagonal.Length + box.Center.DistanceTo(line.From) + line.Length;
            var lc = new LineCurve(line, 0, 1);
            Curve longLine = lc.Extend(CurveEnd.Both, reach, CurveExtensionStyle.Line);
            CurveIntersections r = CurveCurve(curve, longLine, tolerance, overlapTolerance);
            return r.Count == 0 ? null : r;
        }

        // Closest points of two infinite lines; false when parallel.
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            a = b = 0;
            Vector3d d1 = lineA.Direction, d2 = lineB.Direction, r = lineA.From - lineB.From;
            double aa = d1 * d1, bb = d1 * d2, cc = d2 * d2, dd = d1 * r, ee = d2 * r, den = aa * cc - bb * bb;
            if (aa <= 0 || cc <= 0 || den <= 1e-12 * aa * cc)
                return false;
            a = (bb * ee - cc * dd) / den;
            b = (aa * ee - bb * dd) / den;
            return true;
        }

        // The infinite line against the circle, in the circle's plane (line projected to it).
        public static LineCircleIntersection LineCircle(Line line, Circle circle, out double t1, out Point3d point1, out double t2, out Point3d point2)
        {
            Plane pl = circle.Plane;
            pl.ClosestParameter(line.From, out double x0, out double y0);
            pl.ClosestParameter(line.To, out double x1, out double y1);
            double dx = x1 - x0, dy = y1 - y0, a = dx * dx + dy * dy, b = 2 * (x0 * dx + y0 * dy), c = x0 * x0 + y0 * y0 - circle.Radius * circle.Radius;
            double disc = b * b - 4 * a * c;
            t1 = t2 = 0;
            point1 = point2 = Point3d.Unset;
            if (a <= 0 || disc < 0)
                return LineCircleIntersection.None;
            double sq = Math.Sqrt(disc);
            t1 = (-b - sq) / (2 * a);
            t2 = (-b + sq) / (2 * a);
            point1 = line.PointAt(t1);
            point2 = line.PointAt(t2);
            return disc == 0 ? LineCircleIntersection.Single : LineCircleIntersection.Multiple;
        }
    }
}
