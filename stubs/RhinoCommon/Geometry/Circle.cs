// Stand-in for the CAD program's geometry API (Circle), written from the plug-in's calls.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial struct Circle
    {
        public Plane Plane { get; set; }
        public double Radius { get; set; }

        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Plane plane, Point3d center, double radius) : this(plane, radius) { var p = plane; p.Origin = center; Plane = p; }

        public Point3d Center { get { return Plane.Origin; } set { var p = Plane; p.Origin = value; Plane = p; } }

        public Point3d PointAt(double t) => Plane.Origin + Plane.XAxis * (Radius * Math.Cos(t)) + Plane.YAxis * (Radius * Math.Sin(t));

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
