// Stand-in for the CAD program's geometry API (surfaces and breps), written from the plug-in's calls.
// A surface keeps a grid of points: rows along v, columns along u (u and v run over [0,1]).
// A brep face is such a surface plus the triangles of its region (the whole grid, or what a split kept).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public enum IsoStatus { South, East, North }
    public enum LoftType { Normal, Straight }

    internal struct Tri
    {
        public Point3d A, B, C;
        public Tri(Point3d a, Point3d b, Point3d c) { A = a; B = b; C = c; }
        public Vector3d Cross => Vector3d.CrossProduct(B - A, C - A);
        public double Area => 0.5 * Cross.Length;
        public Point3d Centroid => (A + B + C) / 3.0;
        public Point3d this[int i] => i == 0 ? A : i == 1 ? B : C;

        // Closest point on the triangle, with barycentric weights of B and C.
        public Point3d Closest(Point3d p, out double wb, out double wc)
        {
            Vector3d ab = B - A, ac = C - A, ap = p - A;
            double d1 = ab * ap, d2 = ac * ap;
            wb = wc = 0;
            if (d1 <= 0 && d2 <= 0) return A;
            Vector3d bp = p - B;
            double d3 = ab * bp, d4 = ac * bp;
            if (d3 >= 0 && d4 <= d3) { wb = 1; return B; }
            double vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) { wb = d1 / (d1 - d3); return A + ab * wb; }
            Vector3d cp = p - C;
            double d5 = ab * cp, d6 = ac * cp;
            if (d6 >= 0 && d5 <= d6) { wc = 1; return C; }
            double vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) { wc = d2 / (d2 - d6); return A + ac * wc; }
            double va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) { wc = (d4 - d3) / ((d4 - d3) + (d5 - d6)); wb = 1 - wc; return B + (C - B) * wc; }
            double den = 1 / (va + vb + vc);
            wb = vb * den;
            wc = vc * den;
            return A + ab * wb + ac * wc;
        }
    }

    public partial class Surface : GeometryBase
    {
        internal Point3d[,] grid = new Point3d[0, 0];

        internal Surface(Point3d[,] grid) { this.grid = grid; }

        internal int Rows => grid.GetLength(0);
        internal int Cols => grid.GetLength(1);

        protected override IEnumerable<Point3d> DefiningPoints() => grid.Cast<Point3d>();

        protected override void TransformPoints(Transform xform)
        {
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Cols; j++)
                    grid[i, j] = xform * grid[i, j];
        }

        protected override void CopyDeep() { grid = (Point3d[,])grid.Clone(); }

        public override bool IsValid => Rows >= 2 && Cols >= 2;

        public Point3d PointAt(double u, double v)
        {
            double x = Math.Max(0, Math.Min(1, u)) * (Cols - 1), y = Math.Max(0, Math.Min(1, v)) * (Rows - 1);
            int j = Math.Min((int)x, Cols - 2), i = Math.Min((int)y, Rows - 2);
            double fu = x - j, fv = y - i;
            return grid[i, j] * ((1 - fu) * (1 - fv)) + grid[i, j + 1] * (fu * (1 - fv)) + grid[i + 1, j] * ((1 - fu) * fv) + grid[i + 1, j + 1] * (fu * fv);
        }

        internal IEnumerable<Tri> GridTriangles()
        {
            for (int i = 0; i < Rows - 1; i++)
                for (int j = 0; j < Cols - 1; j++)
                {
                    Point3d a = grid[i, j], b = grid[i, j + 1], c = grid[i + 1, j + 1], d = grid[i + 1, j];
                    if (Vector3d.CrossProduct(b - a, c - a).SquareLength > 0) yield return new Tri(a, b, c);
                    if (Vector3d.CrossProduct(c - a, d - a).SquareLength > 0) yield return new Tri(a, c, d);
                }
        }

        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            u = v = 0;
            if (!IsValid)
                return false;
            double best = double.MaxValue;
            for (int i = 0; i < Rows - 1; i++)
                for (int j = 0; j < Cols - 1; j++)
                {
                    var t1 = new Tri(grid[i, j], grid[i, j + 1], grid[i + 1, j + 1]);
                    var t2 = new Tri(grid[i, j], grid[i + 1, j + 1], grid[i + 1, j]);
                    double d = t1.Closest(testPoint, out double b1, out double c1).DistanceToSquared(testPoint);
                    if (d < best) { best = d; u = (j + b1 + c1) / (Cols - 1.0); v = (i + c1) / (Rows - 1.0); }
                    d = t2.Closest(testPoint, out double b2, out double c2).DistanceToSquared(testPoint);
                    if (d < best) { best = d; u = (j + b2) / (Cols - 1.0); v = (i + b2 + c2) / (Rows - 1.0); }
                }
            return true;
        }

        public virtual Brep ToBrep()
        {
            var b = new Brep();
            b.AddFace(new BrepFace((Point3d[,])grid.Clone(), null));
            return b;
        }

        // Adds a row (North/South) or column (East) continuing the edge's direction by the length.
        // The smooth extension is approximated by the same straight continuation.
        public Surface Extend(IsoStatus edge, double extensionLength, bool smooth)
        {
            if (!IsValid || extensionLength <= 0)
                return (Surface)Duplicate();
            bool rows = edge == IsoStatus.North || edge == IsoStatus.South, atEnd = edge == IsoStatus.North || edge == IsoStatus.East;
            int r = Rows, c = Cols, nr = rows ? r + 1 : r, nc = rows ? c : c + 1;
            var g = new Point3d[nr, nc];
            int oi = rows && !atEnd ? 1 : 0, oj = !rows && !atEnd ? 1 : 0;
            for (int i = 0; i < r; i++)
                for (int j = 0; j < c; j++)
                    g[i + oi, j + oj] = grid[i, j];
            int n = rows ? c : r;
            for (int k = 0; k < n; k++)
            {
                Point3d e = rows ? grid[atEnd ? r - 1 : 0, k] : grid[k, atEnd ? c - 1 : 0];
                Point3d p = rows ? grid[atEnd ? r - 2 : 1, k] : grid[k, atEnd ? c - 2 : 1];
                Vector3d d = e - p;
                d.Unitize();
                Point3d q = e + d * extensionLength;
                if (rows) g[atEnd ? r : 0, k] = q; else g[k, atEnd ? c : 0] = q;
            }
            var s = (Surface)Duplicate();
            s.grid = g;
            return s;
        }

        public static Surface CreateExtrusion(Curve profileCurve, Vector3d direction)
        {
            if (profileCurve == null || !direction.IsValid || direction.IsZero)
                return null;
            List<Point3d> p = profileCurve.PolylinePoints;
            var g = new Point3d[2, p.Count];
            for (int j = 0; j < p.Count; j++)
            {
                g[0, j] = p[j];
                g[1, j] = p[j] + direction;
            }
            return new Surface(g);
        }

        // The profile runs along v (North/South are its ends), the apex along u.
        public static Surface CreateExtrusionToPoint(Curve profileCurve, Point3d apexPoint)
        {
            if (profileCurve == null || !apexPoint.IsValid)
                return null;
            List<Point3d> p = profileCurve.PolylinePoints;
            var g = new Point3d[p.Count, 2];
            for (int j = 0; j < p.Count; j++)
            {
                g[j, 0] = p[j];
                g[j, 1] = apexPoint;
            }
            return new Surface(g);
        }
    }

    public partial class BrepFace : Surface
    {
        internal List<Tri> region;
        internal List<Point3d> cutPoints = new List<Point3d>();   // points a split made: sides between two are cut sides

        internal BrepFace(Point3d[,] grid, List<Tri> region) : base(grid) { this.region = region; }

        internal List<Tri> Triangles => region ?? (region = GridTriangles().ToList());

        protected override IEnumerable<Point3d> DefiningPoints() => Triangles.SelectMany(t => new[] { t.A, t.B, t.C });

        protected override void TransformPoints(Transform xform)
        {
            base.TransformPoints(xform);
            if (region != null)
                region = region.Select(t => new Tri(xform * t.A, xform * t.B, xform * t.C)).ToList();
            cutPoints = cutPoints.Select(q => xform * q).ToList();
        }

        protected override void CopyDeep()
        {
            base.CopyDeep();
            region = region == null ? null : new List<Tri>(region);
            cutPoints = new List<Point3d>(cutPoints);
        }

        public override Brep ToBrep()
        {
            var b = new Brep();
            b.AddFace((BrepFace)Duplicate());
            return b;
        }

        internal Point3d ClosestOnRegion(Point3d p)
        {
            Point3d best = Point3d.Unset;
            double bd = double.MaxValue;
            foreach (Tri t in Triangles)
            {
                Point3d q = t.Closest(p, out _, out _);
                double d = q.DistanceToSquared(p);
                if (d < bd) { bd = d; best = q; }
            }
            return best;
        }
    }
}
