// Stand-in for the CAD program's geometry API (Brep, its faces, edges, vertices), written from the plug-in's calls.
// Edges are found from the face triangles: boundary sides, shared with another face within the join tolerance
// or naked, chained and broken at corners.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    public partial class Brep : GeometryBase
    {
        internal List<BrepFace> faces = new List<BrepFace>();
        internal double joinTolerance = 0.001;
        private List<BrepEdge> edges;
        private List<bool> edgeOuter;

        public Brep() { }

        internal void AddFace(BrepFace f)
        {
            faces.Add(f);
            edges = null;
        }

        protected override IEnumerable<Point3d> DefiningPoints() => faces.SelectMany(f => f.Triangles.SelectMany(t => new[] { t.A, t.B, t.C }));

        protected override void TransformPoints(Transform xform)
        {
            foreach (BrepFace f in faces)
                f.Transform(xform);
            edges = null;
        }

        protected override void CopyDeep()
        {
            List<BrepFace> source = faces;
            faces = new List<BrepFace>();
            edges = null;
            foreach (BrepFace f in source)
                AddFace((BrepFace)f.Duplicate());
        }

        public Brep DuplicateBrep() => (Brep)Duplicate();
        public override bool IsValid => faces.Count > 0 && GetArea() > 0;
        public bool Repair(double tolerance) => IsValid;
        public void Compact() { edges = null; }
        public bool CullUnusedTrims() => false;
        public bool CullUnusedVertices() => false;

        // Edges are found from the faces, so two edges count as joined only when they already coincide.
        public bool JoinEdges(int edgeIndex0, int edgeIndex1, double joinTolerance, bool compact)
        {
            List<BrepEdge> e = EdgeList();
            if (edgeIndex0 < 0 || edgeIndex1 < 0 || edgeIndex0 >= e.Count || edgeIndex1 >= e.Count || edgeIndex0 == edgeIndex1)
                return false;
            BrepEdge a = e[edgeIndex0], b = e[edgeIndex1];
            return a.pts.All(p => b.ClosestPoint(p, out double t) && b.PointAt(t).DistanceTo(p) <= joinTolerance)
                && b.pts.All(p => a.ClosestPoint(p, out double t) && a.PointAt(t).DistanceTo(p) <= joinTolerance);
        }

        public BrepFaceList Faces => new BrepFaceList(faces);
        public BrepSurfaceList Surfaces => new BrepSurfaceList(faces.Select(f => new Surface((Point3d[,])f.grid.Clone())).ToList());
        public BrepEdgeList Edges => new BrepEdgeList(EdgeList());
        public BrepVertexList Vertices => new BrepVertexList(VertexList());

        internal IEnumerable<Tri> AllTriangles => faces.SelectMany(f => f.Triangles);

        public double GetArea() => AllTriangles.Sum(t => t.Area);

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            double bd = double.MaxValue;
            foreach (BrepFace f in faces)
            {
                Point3d q = f.ClosestOnRegion(testPoint);
                if (q.IsValid && q.DistanceToSquared(testPoint) < bd) { bd = q.DistanceToSquared(testPoint); best = q; }
            }
            return best;
        }

        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            List<BrepEdge> list = EdgeList();
            return list.Where((e, i) => e.Valence == EdgeAdjacency.Naked && (edgeOuter[i] ? nakedOuter : nakedInner)).Select(e => (Curve)new PolylineCurve(e.pts)).ToArray();
        }

        private static string Key(Point3d p) => Math.Round(p.X, 6) + "," + Math.Round(p.Y, 6) + "," + Math.Round(p.Z, 6);

        // Boundary sides of one face: triangle sides used once, oriented as the triangles run.
        internal static List<Line> BoundarySides(BrepFace f)
        {
            var count = new Dictionary<string, int>();
            var sides = new List<Line>();
            foreach (Tri t in f.Triangles)
                for (int k = 0; k < 3; k++)
                {
                    Point3d a = t[k], b = t[(k + 1) % 3];
                    string ka = Key(a), kb = Key(b), key = string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka;
                    count[key] = count.TryGetValue(key, out int c) ? c + 1 : 1;
                    sides.Add(new Line(a, b));
                }
            return sides.Where(s => { string ka = Key(s.From), kb = Key(s.To); return count[string.CompareOrdinal(ka, kb) < 0 ? ka + "|" + kb : kb + "|" + ka] == 1; }).ToList();
        }

        private List<BrepEdge> EdgeList()
        {
            if (edges != null)
                return edges;
            edges = new List<BrepEdge>();
            edgeOuter = new List<bool>();
            var sides = faces.Select(BoundarySides).ToList();
            double tol = Math.Max(joinTolerance, 1e-6);
            for (int fi = 0; fi < faces.Count; fi++)
            {
                // Adjacent face of each side (-1 when naked, -2 when naked along a split's cut, so a cut is an edge of its own).
                var cut = new HashSet<string>(faces[fi].cutPoints.Select(Key));
                var adj = sides[fi].Select(s =>
                {
                    for (int g = 0; g < faces.Count; g++)
                        if (g != fi && sides[g].Any(o => o.DistanceTo(s.From, true) <= tol && o.DistanceTo(s.To, true) <= tol))
                            return g;
                    return cut.Contains(Key(s.From)) && cut.Contains(Key(s.To)) ? -2 : -1;
                }).ToList();
                var loops = ChainLoops(sides[fi], adj);
                double biggest = loops.Count == 0 ? 0 : loops.Max(l => new BoundingBox(l.Select(x => x.Item1)).Diagonal.Length);
                foreach (var loop in loops)
                {
                    bool outer = new BoundingBox(loop.Select(x => x.Item1)).Diagonal.Length >= biggest;
                    foreach (var run in BreakRuns(loop))
                    {
                        int other = run[0].Item2;
                        if (other >= 0 && other < fi)
                            continue;
                        var e = new BrepEdge(run.Select(x => x.Item1).Concat(new[] { run[run.Count - 1].Item3 }), other < 0 ? new[] { fi } : new[] { fi, other });
                        edges.Add(e);
                        edgeOuter.Add(outer);
                    }
                }
            }
            return edges;
        }

        // Loops of sides as (start, adjacent face, end).
        private static List<List<Tuple<Point3d, int, Point3d>>> ChainLoops(List<Line> sides, List<int> adj)
        {
            var byStart = new Dictionary<string, List<int>>();
            for (int i = 0; i < sides.Count; i++)
            {
                string k = Key(sides[i].From);
                if (!byStart.ContainsKey(k)) byStart[k] = new List<int>();
                byStart[k].Add(i);
            }
            var used = new bool[sides.Count];
            var loops = new List<List<Tuple<Point3d, int, Point3d>>>();
            for (int s = 0; s < sides.Count; s++)
            {
                if (used[s])
                    continue;
                var loop = new List<Tuple<Point3d, int, Point3d>>();
                int cur = s;
                while (cur >= 0 && !used[cur])
                {
                    used[cur] = true;
                    loop.Add(Tuple.Create(sides[cur].From, adj[cur], sides[cur].To));
                    cur = byStart.TryGetValue(Key(sides[cur].To), out var next) ? next.FirstOrDefault(n => !used[n]) : -1;
                    if (cur == 0 && used[0]) cur = -1;
                }
                loops.Add(loop);
            }
            return loops;
        }

        // Splits a loop where the adjacent face changes or the boundary turns by more than 20 degrees.
        private static List<List<Tuple<Point3d, int, Point3d>>> BreakRuns(List<Tuple<Point3d, int, Point3d>> loop)
        {
            int n = loop.Count;
            Func<int, bool> isBreak = i =>
            {
                var a = loop[(i - 1 + n) % n];
                var b = loop[i];
                if (a.Item3.DistanceTo(b.Item1) > 1e-9 || a.Item2 != b.Item2)
                    return true;
                double ang = Vector3d.VectorAngle(a.Item3 - a.Item1, b.Item3 - b.Item1);
                return Point3d.IsValidDouble(ang) && ang > Math.PI / 9;
            };
            var starts = Enumerable.Range(0, n).Where(isBreak).ToList();
            var runs = new List<List<Tuple<Point3d, int, Point3d>>>();
            if (starts.Count == 0)
            {
                runs.Add(loop);
                return runs;
            }
            for (int k = 0; k < starts.Count; k++)
            {
                int from = starts[k], to = k + 1 < starts.Count ? starts[k + 1] : starts[0] + n;
                runs.Add(Enumerable.Range(from, to - from).Select(i => loop[i % n]).ToList());
            }
            return runs;
        }

        private List<BrepVertex> VertexList()
        {
            var list = new List<BrepVertex>();
            List<BrepEdge> e = EdgeList();
            double tol = Math.Max(joinTolerance, 1e-6);
            for (int i = 0; i < e.Count; i++)
                foreach (Point3d p in new[] { e[i].PointAtStart, e[i].PointAtEnd })
                {
                    BrepVertex v = list.FirstOrDefault(x => x.Location.DistanceTo(p) <= tol);
                    if (v == null)
                        list.Add(v = new BrepVertex(p));
                    if (!v.edges.Contains(i))
                        v.edges.Add(i);
                }
            return list;
        }

        // Joins breps whose boundaries touch within the tolerance into one brep each.
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var groups = brepsToJoin.Where(b => b != null).Select(b => (Brep)b.Duplicate()).ToList();
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < groups.Count && !merged; i++)
                    for (int j = i + 1; j < groups.Count && !merged; j++)
                    {
                        var ei = groups[i].EdgeList().Where(x => x.Valence == EdgeAdjacency.Naked).SelectMany(x => x.pts).ToList();
                        var ej = groups[j].EdgeList().Where(x => x.Valence == EdgeAdjacency.Naked).ToList();
                        if (ej.Any(x => ei.Count(p => x.ClosestPoint(p, out double t) && x.PointAt(t).DistanceTo(p) <= tolerance) >= 2))
                        {
                            foreach (BrepFace f in groups[j].faces)
                                groups[i].AddFace(f);
                            groups[i].joinTolerance = Math.Max(groups[i].joinTolerance, tolerance);
                            groups.RemoveAt(j);
                            merged = true;
                        }
                    }
            }
            return groups.ToArray();
        }
    }

    public enum EdgeAdjacency { Naked, Interior }

    public partial class BrepEdge : Curve
    {
        private readonly int[] faceIndices;

        internal BrepEdge(IEnumerable<Point3d> points, int[] faceIndices)
        {
            SetPoints(points);
            this.faceIndices = faceIndices;
        }

        public EdgeAdjacency Valence => faceIndices.Length == 1 ? EdgeAdjacency.Naked : EdgeAdjacency.Interior;
        internal override Curve Make(List<Point3d> points, Interval newDomain)
        {
            var c = new PolylineCurve(points);
            c.Domain = newDomain;
            return c;
        }
    }

    public partial class BrepVertex
    {
        internal List<int> edges = new List<int>();
        internal BrepVertex(Point3d location) { Location = location; }
        public Point3d Location { get; }
        public int[] EdgeIndices() => edges.ToArray();
    }
}

namespace Rhino.Geometry.Collections
{
    public partial class BrepFaceList : ReadOnlyCollection<BrepFace>
    {
        internal BrepFaceList(IList<BrepFace> items) : base(items) { }
    }

    public partial class BrepSurfaceList : ReadOnlyCollection<Surface>
    {
        internal BrepSurfaceList(IList<Surface> items) : base(items) { }
    }

    public partial class BrepVertexList : ReadOnlyCollection<BrepVertex>
    {
        internal BrepVertexList(IList<BrepVertex> items) : base(items) { }
    }

    public partial class BrepEdgeList : ReadOnlyCollection<BrepEdge>
    {
        internal BrepEdgeList(IList<BrepEdge> items) : base(items) { }
    }
}
