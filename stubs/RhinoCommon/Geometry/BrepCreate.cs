// Stand-in for the CAD program's geometry API (making, splitting breps; area properties), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        // Each curve resampled by normalised length into a column, so the curves run along v and North/South are
        // their ends (the panel code extends lofts past the curve ends there); columns joined by a cubic spline
        // (sampled) when there are more than two curves, else straight.
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            var list = curves?.Where(c => c != null && c.pts.Count >= 2).ToList();
            if (list == null || list.Count < 2)
                return new Brep[0];
            int cols = Math.Max(2, Math.Min(256, list.Max(c => c.pts.Count)));
            var sections = list.Select(c => Enumerable.Range(0, cols).Select(j => c.PointAtNormalizedLength((double)j / (cols - 1))).ToList()).ToList();
            if (closed)
                sections.Add(sections[0]);
            var columns = new List<List<Point3d>>();
            for (int j = 0; j < cols; j++)
            {
                var p = sections.Select(s => s[j]).ToList();
                if (p.Count > 2 && loftType != LoftType.Straight)
                {
                    var t = new double[p.Count];
                    for (int i = 1; i < p.Count; i++)
                        t[i] = t[i - 1] + Math.Max(p[i].DistanceTo(p[i - 1]), 1e-9);
                    p = Curve.SampleSpline(p, t, Vector3d.Unset, Vector3d.Unset);
                }
                columns.Add(p);
            }
            var g = new Point3d[cols, columns[0].Count];
            for (int i = 0; i < columns[0].Count; i++)
                for (int j = 0; j < cols; j++)
                    g[j, i] = columns[j][i];
            var b = new Brep();
            b.AddFace(new BrepFace(g, null));
            return new[] { b };
        }

        public static Brep[] CreateFromLoftRebuild(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed, int rebuildPointCount)
        {
            return CreateFromLoft(curves.Select(c => c?.Rebuild(rebuildPointCount, 3, true)), start, end, loftType, closed);
        }

        // A planar region bounded by the largest closed curve, less any other closed curves inside it.
        public static Brep CreateTrimmedPlane(Plane plane, IEnumerable<Curve> curves)
        {
            var closedCurves = curves.Where(c => c != null && c.IsClosed).OrderByDescending(c => Math.Abs(c.SignedArea(plane.ZAxis))).ToList();
            if (closedCurves.Count == 0)
                return null;
            var outline = closedCurves[0].pts.Select(p => plane.ClosestPoint(p)).ToList();
            List<Tri> tris = EarClip(outline, plane);
            foreach (Curve hole in closedCurves.Skip(1))
                tris = tris.Where(t => hole.Contains(t.Centroid, plane, 0) != PointContainment.Inside).ToList();
            if (tris.Count == 0)
                return null;
            var box = new BoundingBox(outline.Select(p => { plane.ClosestParameter(p, out double x, out double y); return new Point3d(x, y, 0); }));
            var g = new Point3d[2, 2];
            g[0, 0] = plane.PointAt(box.Min.X, box.Min.Y); g[0, 1] = plane.PointAt(box.Max.X, box.Min.Y);
            g[1, 0] = plane.PointAt(box.Min.X, box.Max.Y); g[1, 1] = plane.PointAt(box.Max.X, box.Max.Y);
            var b = new Brep();
            b.AddFace(new BrepFace(g, tris));
            return b;
        }

        public static Brep CreateTrimmedPlane(Plane plane, Curve curve) => CreateTrimmedPlane(plane, new[] { curve });

        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var r = new List<Brep>();
            foreach (Curve c in inputLoops.Where(c => c != null && c.IsClosed))
                if (c.TryGetPlane(out Plane pl, Math.Max(tolerance, 1e-6)))
                {
                    Brep b = CreateTrimmedPlane(pl, c);
                    if (b != null) r.Add(b);
                }
            return r.Count == 0 ? null : r.ToArray();
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => CreatePlanarBreps(new[] { inputLoop }, tolerance);

        private static List<Tri> EarClip(List<Point3d> outline, Plane plane)
        {
            var p = new List<Point3d>(outline);
            if (p.Count > 1 && p[0].DistanceTo(p[p.Count - 1]) < 1e-9)
                p.RemoveAt(p.Count - 1);
            Func<Point3d, Point3d, Point3d, double> cross = (a, b, c) => Vector3d.CrossProduct(b - a, c - a) * plane.ZAxis;
            double area = 0;
            for (int i = 0; i < p.Count; i++)
                area += cross(plane.Origin, p[i], p[(i + 1) % p.Count]);
            if (area < 0)
                p.Reverse();
            var tris = new List<Tri>();
            int guard = 0;
            while (p.Count > 3 && guard++ < 100000)
            {
                bool clipped = false;
                for (int i = 0; i < p.Count && !clipped; i++)
                {
                    Point3d a = p[(i - 1 + p.Count) % p.Count], b = p[i], c = p[(i + 1) % p.Count];
                    double cr = cross(a, b, c);
                    if (cr <= 0)
                    {
                        if (Math.Abs(cr) <= 1e-12 * Math.Max(1, (b - a).SquareLength)) { p.RemoveAt(i); clipped = true; }
                        continue;
                    }
                    bool empty = p.All(q => q == a || q == b || q == c || cross(a, b, q) < 0 || cross(b, c, q) < 0 || cross(c, a, q) < 0);
                    if (empty)
                    {
                        tris.Add(new Tri(a, b, c));
                        p.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped)
                    break;
            }
            if (p.Count == 3 && cross(p[0], p[1], p[2]) > 0)
                tris.Add(new Tri(p[0], p[1], p[2]));
            return tris;
        }

        public Brep[] Split(Brep cutter, double intersectionTolerance) => Split(new[] { cutter }, intersectionTolerance);

        // Cuts the face triangles along each cutter (where a point's closest point on the cutter is square to it),
        // then collects the pieces that stay connected. No cut across: an empty array.
        public Brep[] Split(IEnumerable<Brep> cutters, double intersectionTolerance)
        {
            double tol = Math.Max(intersectionTolerance, 1e-9);
            var faceTris = faces.Select(f => f.Triangles.Select(t => Tuple.Create(t, 0)).ToList()).ToList();
            var made = new List<Point3d>();
            int cutIndex = 0;
            foreach (Brep cutter in cutters.Where(c => c != null))
            {
                cutIndex++;
                var ct = cutter.AllTriangles.ToList();
                var boxes = TriSearch.Boxes(ct);
                if (ct.Count == 0)
                    continue;
                var memo = new Dictionary<string, Tuple<double, double>>();
                var rim = cutter.faces.SelectMany(BoundarySides).ToList();
                var rimBoxes = rim.Select(l => new BoundingBox(new[] { l.From, l.To })).ToList();
                var cutSides = ct.SelectMany(t => new[] { new Line(t.A, t.B), new Line(t.B, t.C), new Line(t.C, t.A) }).ToList();
                var sideBoxes = cutSides.Select(l => new BoundingBox(new[] { l.From, l.To })).ToList();
                // Where a side of a face triangle crosses the cutter: the hit nearest the interpolated point, the same for
                // both triangles on that side.
                var cuts = new Dictionary<string, Point3d>();
                Func<Point3d, Point3d, double, double, Point3d> cross = (a, b, sa, sb) =>
                {
                    if (string.CompareOrdinal(Key(a), Key(b)) > 0) { var p = a; a = b; b = p; var q = sa; sa = sb; sb = q; }
                    string k = Key(a) + "|" + Key(b);
                    if (cuts.TryGetValue(k, out Point3d r)) return r;
                    Point3d x = a + (b - a) * (sa / (sa - sb)), best = x;
                    double bestDist = double.MaxValue;
                    var box = new BoundingBox(new[] { a, b });
                    for (int i = 0; i < ct.Count; i++)
                        if (Touch(box, boxes[i]))
                        {
                            double f = TriSearch.SegmentHit(a, b, ct[i]);
                            if (!double.IsNaN(f) && (a + (b - a) * f).DistanceTo(x) < bestDist) { best = a + (b - a) * f; bestDist = best.DistanceTo(x); }
                        }
                    made.Add(best);
                    return cuts[k] = best;
                };
                // Side of the cutter, and the distance when the closest point is on the cutter's rim (else 0).
                Func<Point3d, Tuple<double, double>> side = p =>
                {
                    string k = Key(p);
                    if (memo.TryGetValue(k, out var v)) return v;
                    int ti = TriSearch.ClosestIndex(ct, boxes, p);
                    Point3d q = ct[ti].Closest(p, out _, out _);
                    Vector3d n = ct[ti].Cross;
                    n.Unitize();
                    double d = q.DistanceTo(p);
                    double e = 1e-7 * Math.Max(1, d);
                    var qb = new BoundingBox(q - new Vector3d(e, e, e), q + new Vector3d(e, e, e));
                    bool onRim = d > tol && Enumerable.Range(0, rim.Count).Any(i => Touch(rimBoxes[i], qb) && rim[i].DistanceTo(q, true) <= e);
                    return memo[k] = Tuple.Create((p - q) * n, onRim ? d : 0);
                };
                for (int fi = 0; fi < faceTris.Count; fi++)
                {
                    var next = new List<Tuple<Tri, int>>();
                    foreach (var item in faceTris[fi])
                    {
                        Tri t = item.Item1;
                        // Past the rim the side is unknown, unless within the triangle's size: a cut that ends on the
                        // face's edge (to the grid's resolution) still separates.
                        double reach = Math.Max(t.A.DistanceTo(t.B), Math.Max(t.B.DistanceTo(t.C), t.C.DistanceTo(t.A)));
                        double[] s = new[] { t.A, t.B, t.C }.Select(side).Select(x => x.Item2 > reach ? double.NaN : x.Item1).ToArray();
                        if (s.Any(double.IsNaN) || !(s.Max() > tol && s.Min() < -tol))
                        {
                            int sign = s.Where(x => !double.IsNaN(x) && Math.Abs(x) > tol).Select(x => Math.Sign(x)).FirstOrDefault();
                            // Corners all on the cutter (a cut that runs along the face's edge to a corner): its middle.
                            var mid = sign == 0 && !s.Any(double.IsNaN) ? side(t.Centroid) : null;
                            if (mid != null && mid.Item2 <= reach && Math.Abs(mid.Item1) > tol)
                                sign = Math.Sign(mid.Item1);
                            next.Add(Tuple.Create(t, item.Item2 * 3 + (sign == 0 ? 0 : sign < 0 ? 1 : 2)));
                            continue;
                        }
                        foreach (var part in CutAlong(t, s, cross, cutSides, sideBoxes, made) ?? Clip(t, s, cross))
                            next.Add(Tuple.Create(part.Item1, item.Item2 * 3 + (part.Item2 > 0 ? 2 : 1)));
                    }
                    faceTris[fi] = next;
                }
            }
            return Pieces(faceTris, made);
        }

        private static bool Touch(BoundingBox a, BoundingBox b) => a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;

        // Triangle cut along the cutter itself: from the crossing on one side through the points where the cutter's own
        // triangle sides pass through it to the crossing on the other, each part triangulated. Null when the cut is not
        // one line across, or the parts do not fill the triangle.
        private static List<Tuple<Tri, int>> CutAlong(Tri t, double[] s, Func<Point3d, Point3d, double, double, Point3d> cross, List<Line> cutSides, List<BoundingBox> sideBoxes, List<Point3d> made)
        {
            var ring = new List<Point3d>();
            var sign = new List<int>();
            for (int k = 0; k < 3; k++)
            {
                ring.Add(t[k]);
                sign.Add(Math.Sign(s[k]));
                if (s[k] * s[(k + 1) % 3] < 0)
                {
                    ring.Add(cross(t[k], t[(k + 1) % 3], s[k], s[(k + 1) % 3]));
                    sign.Add(0);
                }
            }
            var ends = Enumerable.Range(0, ring.Count).Where(i => sign[i] == 0).ToList();
            if (ends.Count != 2)
                return null;
            var box = new BoundingBox(new[] { t.A, t.B, t.C });
            double eps = 1e-7 * Math.Max(1, box.Diagonal.Length);
            var inner = new List<Point3d>();
            for (int i = 0; i < cutSides.Count; i++)
            {
                if (!Touch(box, sideBoxes[i]))
                    continue;
                double f = TriSearch.SegmentHit(cutSides[i].From, cutSides[i].To, t);
                Point3d p = cutSides[i].PointAt(double.IsNaN(f) ? 0 : f);
                if (!double.IsNaN(f) && Enumerable.Range(0, 3).All(k => new Line(t[k], t[(k + 1) % 3]).DistanceTo(p, true) > eps) && inner.All(q => q.DistanceTo(p) > eps))
                    inner.Add(p);
            }
            var chain = new List<Point3d>();
            Point3d cur = ring[ends[0]];
            while (inner.Count > 0)
            {
                Point3d c0 = cur;
                cur = inner.OrderBy(q => q.DistanceTo(c0)).First();
                chain.Add(cur);
                inner.Remove(cur);
            }
            var plane = new Plane(t.A, t.Cross);
            var parts = new List<Tuple<Tri, int>>();
            for (int side = 0; side < 2; side++)
            {
                int from = ends[side], to = ends[1 - side];
                var poly = new List<Point3d>();
                for (int i = from; i != to; i = (i + 1) % ring.Count)
                    poly.Add(ring[i]);
                poly.Add(ring[to]);
                int sg = sign[(from + 1) % ring.Count];
                poly.AddRange(side == 0 ? Enumerable.Reverse(chain) : chain);
                parts.AddRange(EarClip(poly, plane).Select(x => Tuple.Create(x, sg)));
            }
            if (!parts.All(x => x.Item2 != 0) || Math.Abs(parts.Sum(x => x.Item1.Area) - t.Area) > 1e-6 * t.Area)
                return null;
            made.AddRange(chain);
            return parts;
        }

        // Triangle cut by the zero level of the side values, as (triangle, side sign) parts.
        private static IEnumerable<Tuple<Tri, int>> Clip(Tri t, double[] s, Func<Point3d, Point3d, double, double, Point3d> cross)
        {
            for (int sign = -1; sign <= 1; sign += 2)
            {
                var poly = new List<Point3d>();
                for (int k = 0; k < 3; k++)
                {
                    int k2 = (k + 1) % 3;
                    if (s[k] * sign >= 0) poly.Add(t[k]);
                    if ((s[k] * sign > 0 && s[k2] * sign < 0) || (s[k] * sign < 0 && s[k2] * sign > 0))
                        poly.Add(cross(t[k], t[k2], s[k], s[k2]));
                }
                for (int i = 1; i + 1 < poly.Count; i++)
                    if (Vector3d.CrossProduct(poly[i] - poly[0], poly[i + 1] - poly[0]).SquareLength > 0)
                        yield return Tuple.Create(new Tri(poly[0], poly[i], poly[i + 1]), sign);
            }
        }

        // Connected groups of triangles: neighbours share a side and do not lie on opposite sides of a cut.
        private Brep[] Pieces(List<List<Tuple<Tri, int>>> faceTris, List<Point3d> made)
        {
            var all = new List<Tuple<int, Tri, int>>();
            for (int fi = 0; fi < faceTris.Count; fi++)
                all.AddRange(faceTris[fi].Select(x => Tuple.Create(fi, x.Item1, x.Item2)));
            var parent = Enumerable.Range(0, all.Count).ToArray();
            Func<int, int> find = null;
            find = i => parent[i] == i ? i : (parent[i] = find(parent[i]));
            var bySide = new Dictionary<string, List<int>>();
            double tol = Math.Max(joinTolerance, 1e-6);
            for (int i = 0; i < all.Count; i++)
                for (int k = 0; k < 3; k++)
                {
                    string ka = Key(all[i].Item2[k]), kb = Key(all[i].Item2[(k + 1) % 3]);
                    string key = string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka;
                    if (!bySide.TryGetValue(key, out var l)) bySide[key] = l = new List<int>();
                    l.Add(i);
                }
            foreach (var l in bySide.Values)
                for (int a = 0; a < l.Count; a++)
                    for (int b = a + 1; b < l.Count; b++)
                        if (Compatible(all[l[a]].Item3, all[l[b]].Item3))
                            parent[find(l[a])] = find(l[b]);
            var groups = Enumerable.Range(0, all.Count).GroupBy(find).ToList();
            if (groups.Count < 2)
                return new Brep[0];
            return groups.Select(g =>
            {
                var b = new Brep { joinTolerance = joinTolerance };
                foreach (var byFace in g.GroupBy(i => all[i].Item1))
                    b.AddFace(new BrepFace((Point3d[,])faces[byFace.Key].grid.Clone(), byFace.Select(i => all[i].Item2).ToList()) { cutPoints = faces[byFace.Key].cutPoints.Concat(made).ToList() });
                return b;
            }).ToArray();
        }

        // Side labels are base-3 digits per cutter (0 unknown, 1 negative, 2 positive); opposite known digits separate.
        private static bool Compatible(int a, int b)
        {
            for (; a > 0 || b > 0; a /= 3, b /= 3)
                if (a % 3 != 0 && b % 3 != 0 && a % 3 != b % 3)
                    return false;
            return true;
        }
    }

    public partial class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        public static AreaMassProperties Compute(Brep brep)
        {
            if (brep == null)
                return null;
            return FromTriangles(brep.AllTriangles);
        }

        public static AreaMassProperties Compute(Surface surface) => surface == null ? null : FromTriangles(surface.GridTriangles());

        internal static AreaMassProperties FromTriangles(IEnumerable<Tri> tris)
        {
            double a = 0;
            Vector3d m = Vector3d.Zero;
            foreach (Tri t in tris)
            {
                a += t.Area;
                m += (Vector3d)t.Centroid * t.Area;
            }
            return a > 0 ? new AreaMassProperties { Area = a, Centroid = (Point3d)(m / a) } : null;
        }
    }
}
