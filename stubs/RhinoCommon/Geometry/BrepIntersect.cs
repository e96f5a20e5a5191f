// Stand-in for the CAD program's geometry API (curves against surfaces and breps), written from the plug-in's calls.
// Works on the curve polyline and the face triangles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    internal static class TriSearch
    {
        // Closest point over triangles, skipping those whose box is farther than the best so far.
        public static Point3d Closest(List<Tri> tris, List<BoundingBox> boxes, Point3d p)
        {
            int i = ClosestIndex(tris, boxes, p);
            return i < 0 ? Point3d.Unset : tris[i].Closest(p, out _, out _);
        }

        public static int ClosestIndex(List<Tri> tris, List<BoundingBox> boxes, Point3d p)
        {
            int best = -1;
            double bd = double.MaxValue;
            for (int i = 0; i < tris.Count; i++)
            {
                if (boxes[i].ClosestPoint(p).DistanceToSquared(p) >= bd)
                    continue;
                double d = tris[i].Closest(p, out _, out _).DistanceToSquared(p);
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        public static List<BoundingBox> Boxes(List<Tri> tris) => tris.Select(t => new BoundingBox(new[] { t.A, t.B, t.C })).ToList();

        // Arc lengths along the curve where samples are taken: the polyline points, subdivided to at most 1/400 of the length.
        public static List<double> Samples(Curve c)
        {
            List<Point3d> p = c.PolylinePoints;
            double step = c.GetLength() / 400, s = 0;
            var r = new List<double> { 0 };
            for (int i = 1; i < p.Count; i++)
            {
                double seg = p[i].DistanceTo(p[i - 1]);
                int n = Math.Max(1, (int)Math.Ceiling(seg / Math.Max(step, 1e-12)));
                for (int k = 1; k <= n; k++)
                    r.Add(s + seg * k / n);
                s += seg;
            }
            return r;
        }

        // Segment p0-p1 through triangle: fraction along the segment, or NaN.
        public static double SegmentHit(Point3d p0, Point3d p1, Tri t)
        {
            Vector3d d = p1 - p0, e1 = t.B - t.A, e2 = t.C - t.A, h = Vector3d.CrossProduct(d, e2);
            double a = e1 * h;
            if (Math.Abs(a) <= 1e-14 * Math.Max(1, d.Length * e1.Length * e2.Length))
                return double.NaN;
            Vector3d s = p0 - t.A;
            double u = (s * h) / a;
            if (u < 0 || u > 1) return double.NaN;
            Vector3d q = Vector3d.CrossProduct(s, e1);
            double v = (d * q) / a;
            if (v < 0 || u + v > 1) return double.NaN;
            double f = (e2 * q) / a;
            return f >= 0 && f <= 1 ? f : double.NaN;
        }

        // Crossings of the curve polyline with the triangles, as arc lengths.
        public static List<double> Crossings(Curve c, List<Tri> tris, List<BoundingBox> boxes)
        {
            List<Point3d> p = c.PolylinePoints;
            var r = new List<double>();
            double s = 0;
            for (int i = 0; i < p.Count - 1; i++)
            {
                var sb = new BoundingBox(new[] { p[i], p[i + 1] });
                double seg = p[i].DistanceTo(p[i + 1]);
                for (int k = 0; k < tris.Count; k++)
                {
                    BoundingBox b = boxes[k];
                    if (b.Min.X > sb.Max.X || b.Max.X < sb.Min.X || b.Min.Y > sb.Max.Y || b.Max.Y < sb.Min.Y || b.Min.Z > sb.Max.Z || b.Max.Z < sb.Min.Z)
                        continue;
                    double f = SegmentHit(p[i], p[i + 1], tris[k]);
                    if (!double.IsNaN(f) && !r.Any(x => Math.Abs(x - (s + f * seg)) <= 1e-9 * Math.Max(1, s)))
                        r.Add(s + f * seg);
                }
                s += seg;
            }
            r.Sort();
            return r;
        }

        // Runs of samples that satisfy the test, as (first, last) arc lengths.
        public static List<Tuple<double, double>> Runs(List<double> samples, Func<double, bool> on)
        {
            var runs = new List<Tuple<double, double>>();
            double start = double.NaN, last = double.NaN;
            foreach (double s in samples)
            {
                if (on(s))
                {
                    if (double.IsNaN(start)) start = s;
                    last = s;
                }
                else if (!double.IsNaN(start))
                {
                    runs.Add(Tuple.Create(start, last));
                    start = double.NaN;
                }
            }
            if (!double.IsNaN(start))
                runs.Add(Tuple.Create(start, last));
            return runs.Where(r => r.Item2 > r.Item1).ToList();
        }
    }

    public abstract partial class Curve
    {
        public Curve[] PullToBrepFace(BrepFace face, double tolerance) => PullToBrepFace(this, face, tolerance);

        // The curve's points moved to their closest points on the face; parts over the face's trimmed-away
        // area (where the closest point on the face differs from that on its whole surface) or past its edge
        // (where the closest point lies on the face's boundary and the move is not along the face normal) are
        // left out. A closest point on a fold between two of the face's triangles is over the face.
        public static Curve[] PullToBrepFace(Curve curve, BrepFace face, double tolerance)
        {
            if (curve == null || face == null)
                return new Curve[0];
            List<Tri> region = face.Triangles, whole = face.GridTriangles().ToList();
            List<BoundingBox> rb = TriSearch.Boxes(region), wb = TriSearch.Boxes(whole);
            List<Line> boundary = Brep.BoundarySides(face);
            double tol = Math.Max(tolerance, 1e-6);
            var pulled = new Dictionary<double, Point3d>();
            var runs = TriSearch.Runs(TriSearch.Samples(curve), s =>
            {
                Point3d p = curve.PointAtArc(s);
                int k = TriSearch.ClosestIndex(region, rb, p);
                Point3d q = region[k].Closest(p, out _, out _);
                Vector3d n = region[k].Cross, d = p - q;
                n.Unitize();
                pulled[s] = q;
                return q.DistanceTo(TriSearch.Closest(whole, wb, p)) <= tol
                    && ((d - n * (d * n)).Length <= tol + 0.1 * d.Length || !boundary.Any(e => e.DistanceTo(q, true) <= tol));
            });
            // Points that land within the tolerance of the previous one (where the curve runs past the face and
            // collapses onto its edge or a corner) are dropped.
            Func<IEnumerable<Point3d>, List<Point3d>> distinct = ps => ps.Aggregate(new List<Point3d>(), (l, q) => { if (l.Count == 0 || l[l.Count - 1].DistanceTo(q) > tol) l.Add(q); return l; });
            return runs.Select(r => distinct(pulled.Keys.Where(s => s >= r.Item1 && s <= r.Item2).OrderBy(s => s).Select(s => pulled[s]))).Where(l => l.Count >= 2).Select(l => (Curve)new PolylineCurve(l)).ToArray();
        }
    }
}

namespace Rhino.Geometry.Intersect
{
    public static partial class Intersection
    {
        // Overlaps: parts of the curve within the tolerance of the brep; points: crossings outside them.
        public static bool CurveBrep(Curve curve, Brep brep, double tolerance, out Curve[] overlapCurves, out Point3d[] intersectionPoints)
        {
            overlapCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (curve == null || brep == null)
                return false;
            List<Tri> tris = brep.AllTriangles.ToList();
            List<BoundingBox> boxes = TriSearch.Boxes(tris);
            double tol = Math.Max(tolerance, 1e-6);
            var runs = TriSearch.Runs(TriSearch.Samples(curve), s =>
            {
                Point3d p = curve.PointAtArc(s);
                return TriSearch.Closest(tris, boxes, p).DistanceTo(p) <= tol;
            });
            overlapCurves = runs.Select(r => curve.Trim(curve.ParameterAtLength(r.Item1), curve.ParameterAtLength(r.Item2))).Where(c => c != null).ToArray();
            intersectionPoints = TriSearch.Crossings(curve, tris, boxes).Where(s => !runs.Any(r => s >= r.Item1 - tol && s <= r.Item2 + tol)).Select(curve.PointAtArc).ToArray();
            return true;
        }

        // Crossings, and the closest point of each pass of the curve within the tolerance of the surface that does
        // not cross it, in order along the curve.
        public static CurveIntersections CurveSurface(Curve curve, Surface surface, double tolerance, double overlapTolerance)
        {
            if (curve == null || surface == null)
                return null;
            List<Tri> tris = surface.GridTriangles().ToList();
            List<BoundingBox> boxes = TriSearch.Boxes(tris);
            double tol = Math.Max(tolerance, 1e-9);
            Func<double, double> distance = s => { Point3d p = curve.PointAtArc(s); return TriSearch.Closest(tris, boxes, p).DistanceTo(p); };
            List<double> hits = TriSearch.Crossings(curve, tris, boxes), samples = TriSearch.Samples(curve);
            List<double> d = samples.Select(distance).ToList();
            for (int i = 0; i + 1 < samples.Count; i++)
            {
                // Between two samples the distance falls by at most their spacing, so only spans that may come
                // within the tolerance are searched (golden section) for their closest point.
                double a = samples[i], b = samples[i + 1];
                if ((d[i] + d[i + 1] - (b - a)) / 2 > tol)
                    continue;
                double g = (Math.Sqrt(5) - 1) / 2, x1 = b - g * (b - a), x2 = a + g * (b - a), f1 = distance(x1), f2 = distance(x2);
                for (int k = 0; k < 40 && b - a > 1e-9; k++)
                {
                    if (f1 <= f2) { b = x2; x2 = x1; f2 = f1; x1 = b - g * (b - a); f1 = distance(x1); }
                    else { a = x1; x1 = x2; f1 = f2; x2 = a + g * (b - a); f2 = distance(x2); }
                }
                if (Math.Min(f1, f2) <= tol)
                    hits.Add(f1 <= f2 ? x1 : x2);
            }
            hits.Sort();
            var r = new CurveIntersections();
            foreach (double s in hits)
            {
                Point3d p = curve.PointAtArc(s);
                if (r.Any(e => e.PointA.DistanceTo(p) <= tol))
                    continue;
                r.Add(new IntersectionEvent { ParameterA = curve.ParameterAtLength(s), PointA = p, PointA2 = p });
            }
            return r;
        }

        // Triangle against triangle, the pieces chained into curves.
        public static bool BrepBrep(Brep brepA, Brep brepB, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionCurves = new Curve[0];
            intersectionPoints = new Point3d[0];
            if (brepA == null || brepB == null)
                return false;
            List<Tri> ta = brepA.AllTriangles.ToList(), tb = brepB.AllTriangles.ToList();
            List<BoundingBox> ba = TriSearch.Boxes(ta), bb = TriSearch.Boxes(tb);
            var segments = new List<Line>();
            for (int i = 0; i < ta.Count; i++)
                for (int j = 0; j < tb.Count; j++)
                    if (Overlaps(ba[i], bb[j]) && TriTri(ta[i], tb[j], out Line seg))
                        segments.Add(seg);
            double tol = Math.Max(tolerance, 1e-6);
            var chains = new List<List<Point3d>>();
            var left = segments.Where(s => s.Length > 1e-12).ToList();
            while (left.Count > 0)
            {
                var chain = new List<Point3d> { left[0].From, left[0].To };
                left.RemoveAt(0);
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    for (int k = 0; k < left.Count; k++)
                    {
                        Line s = left[k];
                        Point3d end = chain[chain.Count - 1], start = chain[0];
                        if (s.From.DistanceTo(end) <= tol) chain.Add(s.To);
                        else if (s.To.DistanceTo(end) <= tol) chain.Add(s.From);
                        else if (s.To.DistanceTo(start) <= tol) chain.Insert(0, s.From);
                        else if (s.From.DistanceTo(start) <= tol) chain.Insert(0, s.To);
                        else continue;
                        left.RemoveAt(k--);
                        grown = true;
                    }
                }
                chains.Add(chain);
            }
            intersectionCurves = chains.Select(c => (Curve)new PolylineCurve(c)).Where(c => c.GetLength() > tol).ToArray();
            return true;
        }

        private static bool TriTri(Tri a, Tri b, out Line seg)
        {
            seg = Line.Unset;
            if (!PlaneCut(a, b, out Point3d a0, out Point3d a1) || !PlaneCut(b, a, out Point3d b0, out Point3d b1))
                return false;
            Vector3d dir = Vector3d.CrossProduct(a.Cross, b.Cross);
            if (!dir.Unitize())
                return false;
            double sa0 = (Vector3d)a0 * dir, sa1 = (Vector3d)a1 * dir, sb0 = (Vector3d)b0 * dir, sb1 = (Vector3d)b1 * dir;
            if (sa0 > sa1) { (sa0, sa1) = (sa1, sa0); (a0, a1) = (a1, a0); }
            if (sb0 > sb1) { (sb0, sb1) = (sb1, sb0); (b0, b1) = (b1, b0); }
            double lo = Math.Max(sa0, sb0), hi = Math.Min(sa1, sb1);
            if (hi < lo)
                return false;
            Func<double, Point3d> at = s => sa1 > sa0 ? a0 + (a1 - a0) * ((s - sa0) / (sa1 - sa0)) : a0;
            seg = new Line(at(lo), at(hi));
            return true;
        }

        // Where triangle t crosses the plane of triangle p: the two points on t's sides.
        private static bool PlaneCut(Tri t, Tri p, out Point3d q0, out Point3d q1)
        {
            q0 = q1 = Point3d.Unset;
            Vector3d n = p.Cross;
            if (!n.Unitize())
                return false;
            double[] d = { (t.A - p.A) * n, (t.B - p.A) * n, (t.C - p.A) * n };
            if ((d[0] > 0 && d[1] > 0 && d[2] > 0) || (d[0] < 0 && d[1] < 0 && d[2] < 0) || (d[0] == 0 && d[1] == 0 && d[2] == 0))
                return false;
            var pts = new List<Point3d>();
            for (int k = 0; k < 3; k++)
            {
                int k2 = (k + 1) % 3;
                if (d[k] == 0) pts.Add(t[k]);
                else if (d[k] * d[k2] < 0) pts.Add(t[k] + (t[k2] - t[k]) * (d[k] / (d[k] - d[k2])));
            }
            if (pts.Count == 0)
                return false;
            q0 = pts[0];
            q1 = pts[pts.Count - 1];
            return true;
        }
    }
}
