// Stand-in for the CAD program's geometry API (Circle), written from the plug-in's calls.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial struct Circle
    {
        public Plane Plane { get; set; }
        public double Radius { get; set; }

        public Circle(double radius) : this(Plane.WorldXY, radius) { }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Plane plane, Point3d center, double radius) : this(plane, radius) { var p = plane; p.Origin = center; Plane = p; }

        public Circle(Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, n = Vector3d.CrossProduct(ab, ac);
            double d = 2 * n.SquareLength;
            Point3d center = d == 0 ? a : a + (Vector3d.CrossProduct(n, ab) * ac.SquareLength + Vector3d.CrossProduct(ac, n) * ab.SquareLength) / d;
            Plane = new Plane(center, a - center, Vector3d.CrossProduct(n, a - center));
            Radius = center.DistanceTo(a);
        }

        public Point3d Center { get { return Plane.Origin; } set { var p = Plane; p.Origin = value; Plane = p; } }
        public Vector3d Normal => Plane.ZAxis;
        public double Diameter => 2 * Radius;
        public double Circumference => 2 * Math.PI * Radius;
        public bool IsValid => Radius > 0 && Plane.IsValid;

        public Point3d PointAt(double t) => Plane.Origin + Plane.XAxis * (Radius * Math.Cos(t)) + Plane.YAxis * (Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) => Plane.YAxis * Math.Cos(t) - Plane.XAxis * Math.Sin(t);

        public bool ClosestParameter(Point3d point, out double t)
        {
            Plane.ClosestParameter(point, out double u, out double v);
            t = Math.Atan2(v, u);
            if (t < 0)
                t += 2 * Math.PI;
            return true;
        }

        public Point3d ClosestPoint(Point3d point)
        {
            ClosestParameter(point, out double t);
            return PointAt(t);
        }

        public bool Transform(Transform xform)
        {
            Point3d c = xform * Center, r = xform * (Center + Plane.XAxis * Radius);
            var p = Plane;
            p.Transform(xform);
            Plane = p;
            Radius = c.DistanceTo(r);
            return true;
        }

        public NurbsCurve ToNurbsCurve()
        {
            int n = 360;
            var pts = new List<Point3d>(n + 1);
            for (int i = 0; i <= n; i++)
                pts.Add(i == n ? pts[0] : PointAt(2 * Math.PI * i / n));
            var c = new NurbsCurve(pts);
            c.Domain = new Interval(0, 2 * Math.PI);
            return c;
        }
    }
}
